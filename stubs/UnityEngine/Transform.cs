// Stands in for UnityEngine.Transform and Space: the hierarchy, local and world position/rotation/scale.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    /// <summary>
    /// Unlike Unity's Transform, this class does not implement IEnumerable, so a foreach over a
    /// transform's children does not compile here; childCount and GetChild must be used instead.
    /// </summary>
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        // ---- hierarchy ----

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            for (Transform p = parent; p != null; p = p.m_Parent)
                if (ReferenceEquals(p, this)) { Debug.LogError("Cannot make a transform the child of itself."); return; }

            Vector3 pos = default, scale = default;
            Quaternion rot = default;
            if (worldPositionStays) { pos = position; rot = rotation; scale = lossyScale; }

            bool wasActive = m_GameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);

            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }

            bool isActive = m_GameObject.activeInHierarchy;
            if (!wasActive && isActive) Engine.OnHierarchyActivated(m_GameObject);
            else if (wasActive && !isActive) Engine.OnHierarchyDeactivated(m_GameObject);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Transform Find(string n)
        {
            Transform found = FindExisting(n);
            // If no match is found and the game object has m_StandIn set and is not destroyed,
            // each missing path segment is created as a new child, so this returns a Transform
            // where Unity's Find returns null.
            if (found != null || !m_GameObject.m_StandIn || m_GameObject.m_Destroyed) return found;
            // Stand-in data rule: a path the scene data would have had is made on demand.
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = t.FindChild(part);
                if (next == null)
                {
                    var go = StandIn.NewObject(part, t.m_GameObject);
                    go.m_Transform.SetParent(t, false);
                    next = go.m_Transform;
                }
                t = next;
            }
            return t;
        }

        internal Transform FindExisting(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.FindChild(part);
                if (t == null) return null;
            }
            return t;
        }

        Transform FindChild(string childName)
        {
            foreach (Transform c in m_Children)
                if (!c.m_Destroyed && c.m_GameObject.name == childName) return c;
            return null;
        }

        // ---- local values ----

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = TMath.Normalize(value);
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        // ---- world values ----

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : TMath.Mul(m_Parent.rotation, m_LocalRotation);
            set => m_LocalRotation = TMath.Normalize(m_Parent == null ? value : TMath.Mul(TMath.Inverse(m_Parent.rotation), value));
        }

        public Vector3 eulerAngles
        {
            get => TMath.ToEuler(rotation);
            set => rotation = TMath.FromEuler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                // Scales are multiplied axis by axis and the parents' rotations are ignored, so
                // under a rotated parent with non-uniform scale the result differs from Unity's
                // lossyScale, which takes rotation into account.
                for (Transform p = m_Parent; p != null; p = p.m_Parent)
                    s = new Vector3(s.x * p.m_LocalScale.x, s.y * p.m_LocalScale.y, s.z * p.m_LocalScale.z);
                return s;
            }
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 scaled = new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            Vector3 v = TMath.Add(m_LocalPosition, TMath.Rotate(m_LocalRotation, scaled));
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            Vector3 v = TMath.Rotate(TMath.Inverse(m_LocalRotation), TMath.Sub(local, m_LocalPosition));
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
    }

    // Quaternion and vector arithmetic on the plain fields, so the hierarchy does not lean on the math types' extras.
    internal static class TMath
    {
        const double Deg = 180.0 / Math.PI;

        internal static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        internal static Vector3 Sub(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        internal static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f) return new Quaternion(0f, 0f, 0f, 1f);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        internal static Quaternion Normalize(Quaternion q)
        {
            double n = Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (n < 1e-12) return new Quaternion(0f, 0f, 0f, 1f);
            return new Quaternion((float)(q.x / n), (float)(q.y / n), (float)(q.z / n), (float)(q.w / n));
        }

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            // v' = v + 2w(u x v) + 2 u x (u x v), u = (x, y, z)
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        // Unity's order: about z, then x, then y.
        internal static Quaternion FromEuler(Vector3 e)
        {
            double hx = e.x / Deg / 2, hy = e.y / Deg / 2, hz = e.z / Deg / 2;
            var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return Mul(Mul(qy, qx), qz);
        }

        internal static Vector3 ToEuler(Quaternion q)
        {
            q = Normalize(q);
            double x = q.x, y = q.y, z = q.z, w = q.w;
            double sx = 2 * (w * x - y * z);
            double ex, ey, ez;
            if (Math.Abs(sx) < 0.999999)
            {
                ex = Math.Asin(sx);
                ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
            }
            else
            {
                ex = Math.PI / 2 * Math.Sign(sx);
                ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                ez = 0;
            }
            return new Vector3(Wrap(ex * Deg), Wrap(ey * Deg), Wrap(ez * Deg));
        }

        static float Wrap(double a)
        {
            a %= 360.0;
            if (a < 0) a += 360.0;
            if (a >= 359.99995) a = 0;
            return (float)a;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
