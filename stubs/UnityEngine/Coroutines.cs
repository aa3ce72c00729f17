// Stands in for Unity's coroutines and yield instructions: YieldInstruction, Coroutine, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitUntil, CustomYieldInstruction, AsyncOperation; and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Start runs a new coroutine at once up to its first yield and records it in one shared list,
    /// and each yielded IEnumerator is pushed on that coroutine's own stack, so nested routines
    /// finish before their caller goes on. The engine calls Tick once for the Update phase and once
    /// for the end-of-frame phase; each call marks coroutines whose owner is destroyed or inactive
    /// as done, resumes those whose wait is met for that phase, and then drops finished ones. When
    /// a coroutine finishes, any coroutine waiting on it goes on at once. Invokes keeps delayed
    /// calls by method name, and its Tick calls the due ones through Messages, which finds methods
    /// by reflection and caches each lookup.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal Coroutines.Phase m_WaitPhase;
        internal double m_WaitUntil;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeAsDouble + waitTime;
                if (Time.realtimeAsDouble < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>
    /// Only isDone is offered in this stub; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_IsDone;

        public bool isDone => m_IsDone;

        internal static AsyncOperation Done() => new AsyncOperation { m_IsDone = true };
    }

    internal static class Coroutines
    {
        internal enum Phase { None, Update, EndOfFrame }

        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static Phase s_Phase;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (Object.IsDead(owner)) throw new MissingReferenceException("The object of type '" + owner?.GetType().Name + "' has been destroyed but you are still trying to access it.");
            if (!owner.m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine co in s_All)
                if (co.m_Owner == (object)owner && co.m_Root == routine) co.m_Done = true;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == (object)owner) routine.m_Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_All)
                if (co.m_Owner == (object)owner) co.m_Done = true;
        }

        internal static void Clear()
        {
            s_All.Clear();
            s_Phase = Phase.None;
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    co.m_Done = true;
                    Engine.LogException(e);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        co.m_Done = true;
                        ResumeWaitersOn(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = current;
                co.m_WaitFrame = Time.frameCount;
                co.m_WaitPhase = s_Phase;
                if (current is WaitForSeconds w) co.m_WaitUntil = Time.timeAsDouble + w.m_Seconds;
                return;
            }
        }

        // A coroutine waiting on one that just finished goes on at once, as in Unity.
        static void ResumeWaitersOn(Coroutine finished)
        {
            foreach (Coroutine waiter in s_All.ToArray())
                if (!waiter.m_Done && waiter.m_Wait == (object)finished && !Object.IsDead(waiter.m_Owner) && waiter.m_Owner.m_GameObject.IsLive)
                    Advance(waiter);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame && (co.m_WaitFrame < Time.frameCount || co.m_WaitPhase != Phase.EndOfFrame);
                case Coroutine other:
                    return phase == Phase.Update && other.m_Done;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case WaitForSeconds _:
                    return phase == Phase.Update && co.m_WaitFrame < Time.frameCount && Time.timeAsDouble >= co.m_WaitUntil;
                default:
                    return phase == Phase.Update && co.m_WaitFrame < Time.frameCount;
            }
        }

        internal static void Tick(Phase phase)
        {
            s_Phase = phase;
            try
            {
                int n = s_All.Count;
                for (int i = 0; i < n; i++)
                {
                    Coroutine co = s_All[i];
                    if (co.m_Done) continue;
                    if (Object.IsDead(co.m_Owner) || !co.m_Owner.m_GameObject.IsLive)
                    {
                        co.m_Done = true;
                        continue;
                    }
                    if (Ready(co, phase)) Advance(co);
                }
                s_All.RemoveAll(c => c.m_Done);
            }
            finally
            {
                s_Phase = Phase.None;
            }
        }
    }

    // MonoBehaviour.Invoke: a method called by name after a delay of game time.
    internal static class Invokes
    {
        sealed class Entry
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal double Due;
        }

        static readonly List<Entry> s_List = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float delay)
            => s_List.Add(new Entry { Owner = owner, Method = method, Due = Time.timeAsDouble + delay });

        internal static void Cancel(MonoBehaviour owner, string method)
            => s_List.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));

        internal static void Clear() => s_List.Clear();

        internal static void Tick()
        {
            foreach (Entry e in s_List.ToArray())
            {
                if (e.Due > Time.timeAsDouble) continue;
                s_List.Remove(e);
                if (Object.IsDead(e.Owner)) continue;
                if (Messages.Find(e.Owner.GetType(), e.Method, null) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                Messages.Send(e.Owner, e.Method);
            }
        }
    }

    // Unity's messages: methods found by name on the script's class and its bases, public or not.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (s_Cache.TryGetValue(key, out MethodInfo found)) return found;
            Type[] args = argType == null ? Type.EmptyTypes : new[] { argType };
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, args, null);
                if (found != null) break;
            }
            s_Cache[key] = found;
            return found;
        }

        internal static object Send(MonoBehaviour target, string name) => Send(target, name, null, null);

        internal static object Send(MonoBehaviour target, string name, object arg, Type argType)
        {
            MethodInfo m = Find(target.GetType(), name, argType);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, argType == null ? null : new[] { arg }, null);
            }
            catch (Exception e)
            {
                Engine.LogException(e);
                return null;
            }
        }
    }
}
