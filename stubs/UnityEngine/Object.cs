// Stands in for UnityEngine.Object: names, Unity's fake null, Destroy, DontDestroyOnLoad, Instantiate.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId;

        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        string m_Name;
        internal int m_InstanceId;

        public string name
        {
            get
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) return c.m_GameObject.name;
                return m_Name ?? "";
            }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.name = value;
                else m_Name = value;
            }
        }

        /// <summary>
        /// In this stub an object gets its ID on the first call, counting up from 1, so the IDs
        /// follow the order of calls; Unity fixes the ID when the object is created.
        /// </summary>
        public int GetInstanceID()
        {
            if (m_InstanceId == 0) m_InstanceId = ++s_NextInstanceId;
            return m_InstanceId;
        }

        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool IsDead(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static implicit operator bool(Object exists) => !IsDead(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsDead(x), yNull = IsDead(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_Destroyed;
        }

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // ---- destroying ----

        public static void Destroy(Object obj) => Engine.RequestDestroy(obj);

        public static void Destroy(Object obj, float t)
        {
            if (t <= 0f) Engine.RequestDestroy(obj);
            else Engine.DelayDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (IsDead(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // ---- instantiating ----

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Clone(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, true, position, rotation);
    }
}
