// Stands in for FluffyUnderware Curvy's CurvySplineSegment: one control point of a CurvySpline, on its own child
// object. Moving it through these members marks its spline for a rebuild.
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySplineSegment : MonoBehaviour
    {
        CurvySpline spline;

        /// <summary>Marks a point whose rotation steers the road's orientation in Curvy; held here, the stand-in's
        /// orientation is carried along the curve from the first point.</summary>
        public bool OrientationAnchor { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; Changed(); }
        }

        public Vector3 localPosition
        {
            get { return transform.localPosition; }
            set { transform.localPosition = value; Changed(); }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; Changed(); }
        }

        /// <summary>Distance of this point from the spline's start, in world units.</summary>
        public float Distance => spline != null ? spline.DistanceOf(this) : 0f;

        /// <summary>Length of the curve from this point to the next (0 for the last).</summary>
        public float Length => spline != null ? spline.LengthOf(this) : 0f;

        /// <summary>Removes this point from its spline and destroys its object.</summary>
        public void Delete()
        {
            if (spline != null)
                spline.Remove(this);
            spline = null;
            Destroy(gameObject);
        }

        internal void Bind(CurvySpline owner)
        {
            spline = owner;
        }

        void Changed()
        {
            if (spline != null)
                spline.SetDirty();
        }
    }
}
