// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour (coroutines, Invoke, messages).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Forwards lookups and tag to the owning GameObject, tells the engine when enabled changes,
    /// and hands coroutine and Invoke calls to the static Coroutines and Invokes registries.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal int m_Serial;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.IsLive;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_EnableState;   // OnEnable sent and no OnDisable since
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);

        public void CancelInvoke() => Invokes.Cancel(this, null);

        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
    }
}
