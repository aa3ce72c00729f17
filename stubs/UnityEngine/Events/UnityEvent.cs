// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, whose Invoke runs the listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) m_Listeners.Add(call); }

        // A listener added while the event runs takes effect from the next Invoke, as in Unity.
        protected Delegate[] Listeners() => m_Listeners.ToArray();

        // Listeners run on the engine's scheduler, as the game's code does, also when a test taps between frames.
        protected void Each(Action<Delegate> call) => Engine.Run(() => { foreach (Delegate d in Listeners()) call(d); });
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => Each(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) => Each(d => ((UnityAction<T0>)d)(arg0));
    }
}
