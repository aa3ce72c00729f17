// Stand-in for UnityEngine.Bounds: an axis-aligned box given by its centre and size.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds : IEquatable<Bounds>
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents
        {
            get => size * 0.5f;
            set => size = value * 2f;
        }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.size == b.size;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);

        public bool Equals(Bounds other) => center.Equals(other.center) && size.Equals(other.size);
        public override bool Equals(object obj) => obj is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(center, size);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", center, extents);
    }
}
