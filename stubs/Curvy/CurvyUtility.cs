// Stands in for FluffyUnderware.Curvy.Utils (Curvy Splines): the curve formula the spline stand-in evaluates,
// a uniform Catmull-Rom segment and its derivative.
using UnityEngine;

namespace FluffyUnderware.Curvy.Utils
{
    public static class CurvyUtility
    {
        /// <summary>Point at t (0..1) of the Catmull-Rom segment from p1 to p2, p0 and p3 being its neighbours.</summary>
        public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1
                + (p2 - p0) * t
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        /// <summary>Derivative (direction of travel) of the same segment at t.</summary>
        public static Vector3 CatmullRomTangent(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            return 0.5f * ((p2 - p0)
                + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t
                + 3f * (3f * p1 - p0 - 3f * p2 + p3) * t2);
        }
    }
}
