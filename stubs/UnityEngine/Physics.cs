// Stands in for Unity's physics, only as far as the game needs it: Collider, BoxCollider, Rigidbody,
// and trigger contacts (OnTriggerEnter) between overlapping world boxes at each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger { get; set; }

        // The collider's box in its own transform's space.
        internal virtual void LocalBox(out Vector3 center, out Vector3 half)
        {
            center = new Vector3(0f, 0f, 0f);
            half = new Vector3(0f, 0f, 0f);
        }

        internal void WorldBox(out Vector3 min, out Vector3 max)
        {
            LocalBox(out Vector3 c, out Vector3 h);
            Transform t = transform;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(c.x + ((i & 1) == 0 ? -h.x : h.x), c.y + ((i & 2) == 0 ? -h.y : h.y), c.z + ((i & 4) == 0 ? -h.z : h.z));
                Vector3 w = t.TransformPoint(corner);
                min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0f, 0f, 0f);

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override void LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            half = new Vector3(Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f, Math.Abs(size.z) / 2f);
        }
    }

    /// <summary>
    /// This Rigidbody is empty in this stub: it gives no motion, mass or gravity. Step also sends
    /// trigger messages whether or not either object has a Rigidbody, while Unity needs a Rigidbody
    /// (or a character controller) on at least one of the two.
    /// </summary>
    public class Rigidbody : Component
    {
    }

    public static class Physics
    {
        static HashSet<(int, int)> s_Touching = new HashSet<(int, int)>();

        internal static void Clear() => s_Touching.Clear();

        struct Entry
        {
            internal Collider Collider;
            internal Vector3 Min, Max;
        }

        // One fixed step: pairs of enabled colliders on active objects whose world boxes overlap, one a trigger,
        // get OnTriggerEnter once as they start to overlap.
        internal static void Step()
        {
            var entries = new List<Entry>();
            foreach (Component c in Engine.s_Components.ToArray())
            {
                if (!(c is Collider col) || col.m_Destroyed || !col.enabled || !col.m_GameObject.IsLive) continue;
                col.WorldBox(out Vector3 min, out Vector3 max);
                entries.Add(new Entry { Collider = col, Min = min, Max = max });
            }
            entries.Sort((a, b) => a.Min.x != b.Min.x ? a.Min.x.CompareTo(b.Min.x) : a.Collider.m_Serial.CompareTo(b.Collider.m_Serial));

            var touching = new HashSet<(int, int)>();
            var started = new List<(Collider, Collider)>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count && entries[j].Min.x <= a.Max.x; j++)
                {
                    Entry b = entries[j];
                    if (!a.Collider.isTrigger && !b.Collider.isTrigger) continue;
                    if (a.Collider.m_GameObject == (object)b.Collider.m_GameObject) continue;
                    if (b.Min.y > a.Max.y || a.Min.y > b.Max.y || b.Min.z > a.Max.z || a.Min.z > b.Max.z) continue;
                    Collider first = a.Collider.m_Serial < b.Collider.m_Serial ? a.Collider : b.Collider;
                    Collider second = first == (object)a.Collider ? b.Collider : a.Collider;
                    var key = (first.m_Serial, second.m_Serial);
                    touching.Add(key);
                    // Only the start of an overlap is sent, and pairs where neither collider is a
                    // trigger are skipped. Unity also sends OnTriggerStay while a pair overlaps,
                    // OnTriggerExit when it parts, and collision messages between two non-trigger
                    // colliders.
                    if (!s_Touching.Contains(key)) started.Add((first, second));
                }
            }
            s_Touching = touching;

            started.Sort((x, y) => x.Item1.m_Serial != y.Item1.m_Serial ? x.Item1.m_Serial.CompareTo(y.Item1.m_Serial) : x.Item2.m_Serial.CompareTo(y.Item2.m_Serial));
            foreach (var (a, b) in started)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        static void SendTrigger(Collider self, Collider other)
        {
            if (self.m_Destroyed || other.m_Destroyed || !self.m_GameObject.IsLive) return;
            foreach (Component c in self.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                    Messages.Send(mb, "OnTriggerEnter", other, typeof(Collider));
        }
    }
}
