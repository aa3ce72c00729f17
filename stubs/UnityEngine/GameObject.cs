// Stands in for UnityEngine.GameObject: components, activation, tags and layers, lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_StandIn;        // made by a scene builder or by the stand-in: the data rule applies
        internal bool m_PrefabAsset;    // a prefab (Resources, data rule): in no scene, gets no messages
        internal int m_Serial;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_StandIn = Engine.s_Building || Engine.s_StandInCreation > 0;
            // Unity gives a new object a plain Transform, but this stub gives every object built
            // this way a RectTransform.
            m_Transform = new RectTransform();
            AttachComponent(m_Transform);
            Engine.Register(this);
        }

        // Used by the cloner: no Transform of its own yet.
        internal GameObject(string name, bool noTransform)
        {
            this.name = name;
            Engine.Register(this);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            if (c is Transform t)
            {
                m_Transform = t;
                m_Components.Insert(0, t);
            }
            else m_Components.Add(c);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        // Active in a scene: what messages, coroutines and physics need.
        internal bool IsLive => !m_Destroyed && activeInHierarchy && !IsInPrefabAsset;

        internal bool IsInPrefabAsset => m_Transform != null && m_Transform.root.m_GameObject.m_PrefabAsset;

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            if (value) Engine.OnHierarchyActivated(this);
            else Engine.OnHierarchyDeactivated(this);
        }

        public string tag
        {
            get => m_Tag;
            // Any string is accepted, and only null or empty becomes Untagged, whereas Unity
            // rejects a tag that is not defined in its tag list.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// There is no range check here, unlike Unity, which accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            if (type == typeof(RectTransform)) return Engine.SwapToRectTransform(this);
            Component c = FindComponent(type);
            if (c != null) return c;
            // Unity's GetComponent never adds a component, but here, on an object with m_StandIn
            // set, a missing type that StandIn.CanAutoAdd allows is added and returned.
            if (m_StandIn && !m_Destroyed && StandIn.CanAutoAdd(type)) return AddComponent(type);
            return null;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (GameObject go in Subtree(includeInactive))
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        // This object and its descendants, depth first; inactive branches skipped unless asked for.
        internal List<GameObject> Subtree(bool includeInactive)
        {
            var list = new List<GameObject>();
            void Walk(GameObject go)
            {
                if (go.m_Destroyed) return;
                if (!includeInactive && !go.m_ActiveSelf) return;
                list.Add(go);
                foreach (Transform child in go.m_Transform.m_Children) Walk(child.m_GameObject);
            }
            if (includeInactive || activeInHierarchy) Walk(this);
            return list;
        }

        // ---- static lookups ----

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    // A path: from a root object down.
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    string rootName = slash < 0 ? path : path.Substring(0, slash);
                    if (go.m_Transform.m_Parent != null || go.name != rootName) continue;
                    Transform found = slash < 0 ? go.m_Transform : go.m_Transform.FindExisting(path.Substring(slash + 1));
                    if (found != null && found.m_GameObject.activeInHierarchy) return found.m_GameObject;
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
