// Stands in for what Unity deserializes from scene and prefab files (which are not written here):
// on objects a scene builder or the stand-in makes, serialized fields still null get stand-in values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class StandIn
    {
        const int MaxDepth = 4;
        static int s_Depth;

        internal static bool IsEngineType(Type t)
        {
            string ns = t.Namespace;
            return ns != null && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal));
        }

        // A component the stand-in may add on its own: a concrete one, not one of the base classes.
        internal static bool CanAutoAdd(Type t)
            => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t != typeof(Transform)
               && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Collider);

        // A field Unity would serialize: public or [SerializeField], not static, const, readonly or [NonSerialized].
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        // The serialized fields of a game class and its game base classes.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                    if (IsSerialized(f)) yield return f;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // A plain [Serializable] class of the game's, which Unity creates in place of null.
        internal static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !t.IsArray && t != typeof(string)
               && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
               && !IsEngineType(t) && t.Assembly != typeof(object).Assembly;

        internal static GameObject NewObject(string name, GameObject owner)
        {
            Engine.s_StandInCreation++;
            try
            {
                var go = new GameObject(name);
                go.m_StandIn = true;
                return go;
            }
            finally
            {
                Engine.s_StandInCreation--;
            }
        }

        // Unity never leaves a serialized string, array, list or [Serializable] class null; on stand-in objects
        // (owner given) fields of Object types get stand-in objects too.
        internal static void Fill(Component c)
        {
            Type type = c.GetType();
            if (IsEngineType(type)) return;
            s_Depth++;
            try
            {
                FillFields(c, type, c.m_GameObject.m_StandIn ? c.m_GameObject : null);
            }
            finally
            {
                s_Depth--;
            }
        }

        static void FillFields(object target, Type type, GameObject owner)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(target);
                if (v != null) continue;
                if (ft == typeof(string)) f.SetValue(target, "");
                else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                else if (IsList(ft)) f.SetValue(target, Activator.CreateInstance(ft));
                else if (typeof(Object).IsAssignableFrom(ft))
                {
                    // A field hidden from the Inspector was never wired by hand: the scene data holds null for it.
                    if (owner == null || s_Depth > MaxDepth || f.IsDefined(typeof(HideInInspector), false)) continue;
                    Object made = Make(ft, f.Name, owner);
                    f.SetValue(target, made);
                    GameObject madeObject = made as GameObject ?? (made as Component)?.m_GameObject;
                    if (Engine.s_Building && madeObject != null) s_Made.Add((target, f, made, madeObject, owner));
                }
                else if (IsSerializableClass(ft) && s_Depth <= MaxDepth && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Nested [Serializable] classes are created here at most four levels below the
                    // component (MaxDepth), and deeper fields stay null. Unity creates them down
                    // to its serialization depth limit of 10.
                    object inner = Activator.CreateInstance(ft);
                    s_Depth++;
                    try { FillFields(inner, ft, null); }
                    finally { s_Depth--; }
                    f.SetValue(target, inner);
                }
            }
        }

        // Objects made for fields while a builder runs; those the builder replaced are dropped when it returns.
        static readonly List<(object target, FieldInfo field, Object made, GameObject madeObject, GameObject owner)> s_Made
            = new List<(object, FieldInfo, Object, GameObject, GameObject)>();

        internal static void DropReplaced()
        {
            foreach (var m in s_Made)
            {
                if (Object.IsDead(m.madeObject) || Object.IsDead(m.owner)) continue;
                bool stillUsed = ReferenceEquals(m.field.GetValue(m.target), m.made);
                bool moved = m.madeObject.m_PrefabAsset ? false : !ReferenceEquals(m.madeObject.m_Transform.m_Parent, m.owner.m_Transform);
                if (!stillUsed && !moved) Engine.DestroyNow(m.madeObject);
            }
            s_Made.Clear();
        }

        // A field named like a prefab gets a prefab: an object outside the scenes that gets no messages and whose
        // copies are active. Other fields get a child object of the owner.
        static Object Make(Type type, string fieldName, GameObject owner)
        {
            bool template = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.IsInterface) return null;
                GameObject go = NewObject(fieldName, owner);
                if (template) go.m_PrefabAsset = true;
                else go.m_Transform.SetParent(owner.m_Transform, false);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform)) return go.m_Transform;
                if (typeof(RectTransform).IsAssignableFrom(type)) return Engine.SwapToRectTransform(go);
                return go.AddComponent(type);
            }
            if (type == typeof(Object)) return null;
            return Placeholder(type, fieldName);
        }

        // A blank asset (sprite, texture, material, clip...) named as asked.
        internal static Object Placeholder(Type type, string name)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            Object o;
            try
            {
                o = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            }
            o.name = name;
            return o;
        }
    }

    // Object.Instantiate: copies a GameObject hierarchy with its components and their field values;
    // references that point inside the original point inside the copy.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneStructure(source, map);
            root.name = source.name + "(Clone)";
            Transform rt = root.m_Transform;
            if (position.HasValue)
            {
                if (parent != null) rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation ?? new Quaternion(0f, 0f, 0f, 1f);
            }
            else if (parent != null)
            {
                if (worldSpace)
                {
                    rt.m_LocalPosition = source.m_Transform.position;
                    rt.m_LocalRotation = source.m_Transform.rotation;
                    rt.m_LocalScale = source.m_Transform.lossyScale;
                    rt.SetParent(parent, true);
                }
                else rt.SetParent(parent, false);
            }

            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);

            if (!Engine.s_Building) Engine.OnHierarchyActivated(root);
            return original is GameObject ? root : (Object)map[original];
        }

        // An asset (material, texture...) is copied through its copy constructor where it has one, else field by field.
        static Object CloneAsset(Object original)
        {
            Type t = original.GetType();
            ConstructorInfo copyCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { t }, null);
            // Without a copy constructor, MemberwiseClone makes a shallow copy, so arrays and
            // other reference fields stay shared between the asset and its copy. Unity's copy of
            // an asset has its own data.
            var copy = copyCtor != null
                ? (Object)copyCtor.Invoke(new object[] { original })
                : (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.m_InstanceId = 0;
            copy.m_DestroyPending = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneStructure(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true)
            {
                m_StandIn = src.m_StandIn,
                m_ActiveSelf = src.m_ActiveSelf,
                tag = src.tag,
                layer = src.layer,
                isStatic = src.isStatic,
            };
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component copy;
                if (c is RectTransform srt)
                {
                    var r = new RectTransform();
                    r.m_IsRect = srt.m_IsRect;
                    r.m_AnchorMin = srt.m_AnchorMin;
                    r.m_AnchorMax = srt.m_AnchorMax;
                    r.m_Pivot = srt.m_Pivot;
                    r.m_SizeDelta = srt.m_SizeDelta;
                    copy = r;
                }
                else if (c is Transform) copy = new Transform();
                else copy = (Component)New(c.GetType());
                if (copy is Transform t)
                {
                    t.m_LocalPosition = src.m_Transform.m_LocalPosition;
                    t.m_LocalRotation = src.m_Transform.m_LocalRotation;
                    t.m_LocalScale = src.m_Transform.m_LocalScale;
                }
                if (copy is Behaviour b) b.m_Enabled = ((Behaviour)c).m_Enabled;
                go.AttachComponent(copy);
                Engine.RegisterComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cc = CloneStructure(child.m_GameObject, map);
                cc.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static object New(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = StandIn.IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsLiteral) continue;
                    if (!engine && (!StandIn.IsSerialized(f) || !UnitySerializable(f.FieldType))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, engine, 0));
                }
            }
        }

        static bool UnitySerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t) || IsUnityEvent(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && UnitySerializable(t.GetElementType());
            if (StandIn.IsList(t)) return UnitySerializable(t.GetGenericArguments()[0]);
            return StandIn.IsSerializableClass(t);
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.Events") return true;
            return false;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate) return v;
            // The copy gets a new, empty event, so listeners set on the original are lost. Unity
            // carries an event's persistent listeners, the ones set in the Inspector, over to the
            // copy.
            if (IsUnityEvent(t)) return New(t);
            if (v is Array arr)
            {
                if (arr.Rank != 1) return arr.Clone();
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, engine, depth + 1), i);
                return copy;
            }
            if (StandIn.IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) list.Add(CopyValue(item, map, engine, depth + 1));
                return list;
            }
            // Past ten levels of nesting the instance itself is returned, so the original and the
            // copy share it. Unity's copy would not share it with the original.
            if (!engine && StandIn.IsSerializableClass(t) && depth < 10)
            {
                object copy = New(t);
                foreach (FieldInfo f in StandIn.SerializedFields(t))
                    if (UnitySerializable(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(v), map, false, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
