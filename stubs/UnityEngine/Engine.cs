// Stands in for Unity's player loop: the frame loop, object registry, messages, destroys and scene loads.
// Not a Unity type: this is the stand-in's handle for the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        // ---- settings and state the host and tests use ----

        /// <summary>Length of one frame in seconds of game time (1/60 unless set).</summary>
        public static float FrameLength { get; set; } = 1f / 60f;

        /// <summary>Folder behind Application.persistentDataPath (PlayerPrefs file, saved files);
        /// null: environment variable GAME_DATA_PATH, else a folder under the temp folder.</summary>
        public static string DataFolder { get; set; }

        /// <summary>Set by Application.Quit(): the host's loop ends.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Frames wait, before they start, for WWW requests in flight (so a request is answered
        /// by the next frame and runs repeat), each request for at most this many real seconds; 0: frames do not wait.</summary>
        public static float RequestWait { get; set; } = 10f;

        /// <summary>Exceptions the game threw in messages, coroutines and callbacks (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Every line logged through Debug, with its type.</summary>
        public static event Action<LogType, string> Logged;

        internal static void RaiseLogged(LogType type, string message) => Logged?.Invoke(type, message);

        // ---- internal state ----

        internal static bool s_Building;          // a scene builder is running: Awake/OnEnable wait until it returns
        internal static int s_StandInCreation;    // > 0: objects made now are stand-in data (the data rule applies)
        static bool s_InFrame;
        static bool s_Loading;
        static int s_EngineDepth;
        static Thread s_Thread;
        static int s_Serial;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<(Object obj, double time)> s_DelayedDestroy = new List<(Object, double)>();
        static string s_PendingScene;
        internal static string s_ActiveScene = "";
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();

        static readonly EngineScheduler s_Scheduler = new EngineScheduler();
        static readonly EngineSyncContext s_SyncContext = new EngineSyncContext();
        internal static TaskScheduler Scheduler => s_Scheduler;

        // ---- stepping ----

        /// <summary>Steps one frame.</summary>
        public static void Step()
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            Run(Frame);
        }

        /// <summary>Steps the given number of frames.</summary>
        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps frames until the condition holds (checked before each frame); false when maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Runs code the way the engine runs the game's: on the engine's task scheduler and synchronization context.</summary>
        public static void Run(Action body)
        {
            if (s_EngineDepth > 0 && Thread.CurrentThread == s_Thread)
            {
                body();
                return;
            }
            SynchronizationContext previous = SynchronizationContext.Current;
            s_Thread = Thread.CurrentThread;
            var task = new Task(() =>
            {
                SynchronizationContext.SetSynchronizationContext(s_SyncContext);
                s_EngineDepth++;
                try { body(); }
                finally { s_EngineDepth--; }
            });
            try
            {
                task.Start(s_Scheduler);
                s_Scheduler.Execute(task);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
        }

        /// <summary>Sends OnApplicationPause(paused) to the active scripts, as a phone does on leaving and returning to the app.</summary>
        public static void Pause(bool paused) => Run(() => Broadcast("OnApplicationPause", paused, typeof(bool), false));

        /// <summary>Sends OnApplicationQuit to the active scripts, as Unity does when the player ends.</summary>
        public static void Quit() => Run(() => Broadcast("OnApplicationQuit", null, null, false));

        /// <summary>A new start of the app: ends every object (OnDisable/OnDestroy), clears time, input, coroutines,
        /// loaded resources, cached prefs, sceneLoaded and Logged handlers and the SDK stand-ins' in-memory state. Registered scene
        /// builders and folder settings are kept.</summary>
        public static void Reset()
        {
            Run(() =>
            {
                // What OnDestroy handlers make meanwhile is ended too; anything left is marked destroyed.
                for (int pass = 0; pass < 3; pass++)
                    foreach (GameObject go in s_Objects.ToArray())
                        if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
                foreach (GameObject go in s_Objects)
                {
                    go.m_Destroyed = true;
                    foreach (Component c in go.m_Components) c.m_Destroyed = true;
                }
            });
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Components.Clear();
            s_PendingDestroy.Clear();
            s_DelayedDestroy.Clear();
            s_PendingScene = null;
            s_ActiveScene = "";
            s_Building = false;
            s_StandInCreation = 0;
            s_InFrame = false;
            s_Loading = false;
            Coroutines.Clear();
            Invokes.Clear();
            Physics.Clear();
            s_Scheduler.Clear();
            Time.Reset();
            Input.Reset();
            Resources.Clear();
            PlayerPrefs.Forget();
            Application.ResetState();
            Random.InitState(0);
            Exceptions.Clear();
            FrameLength = 1f / 60f;
            StandIns.SdkStandIns.Restart();
            SceneManagement.SceneManager.ClearHandlers();
            Logged = null;
        }

        static void Frame()
        {
            Fetch.WaitForRequests(RequestWait);
            s_InFrame = true;
            try
            {
                Time.BeginFrame(FrameLength);
                RunStarts();
                while (Time.NextFixedStep())
                {
                    Broadcast("FixedUpdate", null, null, true);
                    Physics.Step();
                }
                Time.EndFixedSteps();
                RunStarts();
                Broadcast("Update", null, null, true);
                s_Scheduler.Pump();
                Invokes.Tick();
                Coroutines.Tick(Coroutines.Phase.Update);
                AudioSource.Advance(Time.unscaledDeltaTime);
                Broadcast("LateUpdate", null, null, true);
                Coroutines.Tick(Coroutines.Phase.EndOfFrame);
                for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
                    if (s_DelayedDestroy[i].time <= Time.timeAsDouble)
                    {
                        RequestDestroy(s_DelayedDestroy[i].obj);
                        s_DelayedDestroy.RemoveAt(i);
                    }
                ProcessDestroys();
                if (s_PendingScene != null)
                {
                    // A load asked for while this one runs waits for the next frame's end, as in Unity.
                    string scene = s_PendingScene;
                    s_PendingScene = null;
                    DoLoadScene(scene);
                }
                Input.EndFrame();
                Compact();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            go.m_Serial = ++s_Serial;
            s_Objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && !go.IsInPrefabAsset) yield return go;
        }

        static void Compact()
        {
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
        }

        // ---- components ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsDead(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(RectTransform).IsAssignableFrom(type)) return SwapToRectTransform(go);
            if (type == typeof(Transform)) return go.m_Transform;
            if (type.Namespace != null && type.Namespace.StartsWith("UnityEngine.UI", StringComparison.Ordinal)) SwapToRectTransform(go);

            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
            go.AttachComponent(c);
            RegisterComponent(c);
            StandIn.Fill(c);
            if (!s_Building && c is MonoBehaviour mb && go.IsLive) Activate(mb);
            return c;
        }

        internal static void RegisterComponent(Component c)
        {
            c.m_Serial = ++s_Serial;
            s_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        // Unity UI objects carry a RectTransform in place of the Transform. Here every object's Transform is made as a
        // RectTransform and becomes one in earnest (its rectangle counts for its children) once asked for as one, so
        // references taken to the Transform before stay good.
        internal static RectTransform SwapToRectTransform(GameObject go)
        {
            var rt = (RectTransform)go.m_Transform;
            rt.m_IsRect = true;
            return rt;
        }

        // ---- messages and activation ----

        internal static void Activate(MonoBehaviour mb)
        {
            if (s_Building || mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Send(mb, "Awake");
                if (mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            }
            if (mb.m_Enabled && !mb.m_EnableState)
            {
                mb.m_EnableState = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        static void ActivateAll()
        {
            for (int i = 0; i < s_Behaviours.Count; i++) Activate(s_Behaviours[i]);
        }

        internal static void OnHierarchyActivated(GameObject go)
        {
            if (s_Building || !go.IsLive) return;
            foreach (GameObject g in go.Subtree(false))
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Activate(mb);
        }

        internal static void OnHierarchyDeactivated(GameObject go)
        {
            foreach (GameObject g in go.Subtree(true))
            {
                bool live = g.IsLive;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (!live) Coroutines.StopAll(mb);
                    if (mb.m_EnableState && !mb.isActiveAndEnabled)
                    {
                        mb.m_EnableState = false;
                        Messages.Send(mb, "OnDisable");
                    }
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (mb.m_Enabled) Activate(mb);
            else if (mb.m_EnableState)
            {
                mb.m_EnableState = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        static void RunStarts()
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                if (Messages.Send(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled)
                    Coroutines.Start(mb, routine);
            }
        }

        // Sends a message to every active, enabled script (only started ones for the per-frame messages).
        internal static void Broadcast(string message, object arg, Type argType, bool startedOnly)
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (mb.m_Destroyed || (startedOnly && !mb.m_Started) || !mb.m_Awoken) continue;
                if (Messages.Find(mb.GetType(), message, argType) == null || !mb.isActiveAndEnabled) continue;
                if (argType == null) Messages.Send(mb, message);
                else Messages.Send(mb, message, arg, argType);
            }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- destroying ----

        // Destroy: at the end of the current frame (of the next one when called between frames, as by a test's tap).
        internal static void RequestDestroy(Object obj)
        {
            if (Object.IsDead(obj) || obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        internal static void DelayDestroy(Object obj, float t)
        {
            if (!Object.IsDead(obj)) s_DelayedDestroy.Add((obj, Time.timeAsDouble + t));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_PendingDestroy.Count; i++) DestroyNow(s_PendingDestroy[i]);
            s_PendingDestroy.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsDead(obj)) return;
            if (obj is GameObject go)
            {
                List<GameObject> sub = go.Subtree(true);
                foreach (GameObject g in sub)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_EnableState && !mb.m_Destroyed)
                        {
                            mb.m_EnableState = false;
                            Messages.Send(mb, "OnDisable");
                        }
                foreach (GameObject g in sub)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                            Messages.Send(mb, "OnDestroy");
                foreach (GameObject g in sub)
                {
                    foreach (Component c in g.m_Components)
                    {
                        if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                }
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.m_EnableState)
                    {
                        mb.m_EnableState = false;
                        Messages.Send(mb, "OnDisable");
                    }
                    if (mb.m_Awoken && !mb.m_Destroyed) Messages.Send(mb, "OnDestroy");
                    Coroutines.StopAll(mb);
                    Invokes.Cancel(mb, null);
                }
                comp.m_Destroyed = true;
                comp.m_GameObject?.m_Components.Remove(comp);
            }
            else obj.m_Destroyed = true;
        }

        // ---- scenes ----

        internal static void LoadScene(string name)
        {
            if (name == null || !s_Scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered (SceneManager.RegisterScene).");
                return;
            }
            if (s_InFrame || s_Loading)
            {
                s_PendingScene = name;
                return;
            }
            Run(() => DoLoadScene(name));
        }

        static void DoLoadScene(string name)
        {
            s_Loading = true;
            try
            {
                ProcessDestroys();
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && !go.m_PrefabAsset)
                        DestroyNow(go);
                Compact();
                s_ActiveScene = name;
                s_Building = true;
                try { s_Scenes[name](); }
                catch (Exception e) { LogException(e); }
                finally
                {
                    StandIn.DropReplaced();
                    s_Building = false;
                }
                ActivateAll();
                ProcessDestroys();
                SceneManagement.SceneManager.RaiseSceneLoaded();
            }
            finally
            {
                s_Loading = false;
            }
        }

        // ---- the engine's thread: tasks and posted callbacks run there, once per frame ----

        internal static void Post(SendOrPostCallback callback, object state) => s_Scheduler.Post(callback, state);

        sealed class EngineScheduler : TaskScheduler
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<object> m_Queue = new System.Collections.Concurrent.ConcurrentQueue<object>();

            protected override void QueueTask(Task task) => m_Queue.Enqueue(task);

            internal void Post(SendOrPostCallback callback, object state) => m_Queue.Enqueue((callback, state));

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
                => s_EngineDepth > 0 && Thread.CurrentThread == s_Thread && TryExecuteTask(task);

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                var list = new List<Task>();
                foreach (object o in m_Queue.ToArray())
                    if (o is Task t) list.Add(t);
                return list;
            }

            internal void Execute(Task task) => TryExecuteTask(task);

            // Runs what was queued before this call; what those queue runs at the next pump.
            internal void Pump()
            {
                int n = m_Queue.Count;
                for (int i = 0; i < n && m_Queue.TryDequeue(out object item); i++)
                {
                    if (item is Task t)
                    {
                        if (!t.IsCompleted) TryExecuteTask(t);
                    }
                    else
                    {
                        var (callback, state) = ((SendOrPostCallback, object))item;
                        try { callback(state); }
                        catch (Exception e) { LogException(e); }
                    }
                }
            }

            internal void Clear()
            {
                while (m_Queue.TryDequeue(out _)) { }
            }
        }

        sealed class EngineSyncContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => s_Scheduler.Post(d, state);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (s_EngineDepth > 0 && Thread.CurrentThread == s_Thread) d(state);
                else s_Scheduler.Post(d, state);
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
