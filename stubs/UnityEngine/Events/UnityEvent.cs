// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, whose Invoke runs the listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) m_Listeners.Add(call); }
        protected void Remove(Delegate call) { m_Listeners.Remove(call); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }

        // A listener added or removed while the event runs takes effect from the next Invoke, as in Unity.
        protected Delegate[] Listeners() => m_Listeners.ToArray();

        // Listeners run on the engine's scheduler, as the game's code does, also when a test taps between frames.
        protected void Each(Action<Delegate> call) => Engine.Run(() => { foreach (Delegate d in Listeners()) call(d); });
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Each(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Each(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Each(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Each(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Each(d => ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3));
    }
}
