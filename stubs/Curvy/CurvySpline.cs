// Stands in for FluffyUnderware Curvy's CurvySpline (Curvy Splines 2.x): an open spline through its control points
// (child objects holding a CurvySplineSegment each), interpolated as a uniform Catmull-Rom curve that passes through
// every point, its ends continued by mirrored neighbours. The curve is sampled into a cache (distance, TF and
// orientation per sample) that is rebuilt when a point changes or Refresh() is called.
// TF is the relative position 0..1, each segment taking an equal share; distances are world units from the start.
// Orientation looks along the curve, its up vector carried along from the first control point's up without twist.
using System.Collections.Generic;
using FluffyUnderware.Curvy.Utils;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        const float SampleSpacing = 2f;
        const int MaxSamplesPerSegment = 64;

        readonly List<CurvySplineSegment> controlPoints = new List<CurvySplineSegment>();
        bool dirty = true;
        Vector3[] points = new Vector3[0];
        float[] pointDistances = new float[0];
        float[] sampleTF = new float[0];
        float[] sampleDistance = new float[0];
        Vector3[] samplePosition = new Vector3[0];
        Quaternion[] sampleOrientation = new Quaternion[0];
        float length;

        public List<CurvySplineSegment> ControlPoints => controlPoints;

        public int ControlPointCount => controlPoints.Count;

        /// <summary>Length of the curve in world units.</summary>
        public float Length
        {
            get { Prepare(); return length; }
        }

        /// <summary>Adds a control point at the end.</summary>
        public CurvySplineSegment Add()
        {
            return InsertAfter(null);
        }

        /// <summary>Adds a control point after `controlPoint`, or at the end when it is null.</summary>
        public CurvySplineSegment InsertAfter(CurvySplineSegment controlPoint)
        {
            var go = new GameObject("CP" + controlPoints.Count.ToString("D4"));
            go.transform.SetParent(transform, false);
            var cp = go.AddComponent<CurvySplineSegment>();
            cp.Bind(this);
            int index = controlPoint == null ? controlPoints.Count : controlPoints.IndexOf(controlPoint) + 1;
            controlPoints.Insert(index, cp);
            dirty = true;
            return cp;
        }

        /// <summary>Rebuilds the cache from the control points' current places.</summary>
        public void Refresh()
        {
            dirty = true;
            Prepare();
        }

        /// <summary>World position at relative position tf (0..1).</summary>
        public Vector3 Interpolate(float tf)
        {
            Prepare();
            int n = points.Length;
            if (n == 0)
                return transform.position;
            if (n == 1)
                return points[0];
            int segments = n - 1;
            float f = Mathf.Clamp01(tf) * segments;
            int segment = Mathf.Min((int)f, segments - 1);
            return CurvyUtility.CatmullRom(Neighbour(segment - 1), points[segment], points[segment + 1], Neighbour(segment + 2), f - segment);
        }

        /// <summary>World position at `distance` world units from the start.</summary>
        public Vector3 InterpolateByDistance(float distance)
        {
            return Interpolate(DistanceToTF(distance));
        }

        public float DistanceToTF(float distance)
        {
            Prepare();
            return Lookup(sampleDistance, sampleTF, distance);
        }

        public float TFToDistance(float tf)
        {
            Prepare();
            return Lookup(sampleTF, sampleDistance, tf);
        }

        /// <summary>TF of the point of the curve nearest to a world position.</summary>
        public float GetNearestPointTF(Vector3 worldPosition)
        {
            Prepare();
            if (sampleTF.Length < 2)
                return 0f;
            float bestTF = 0f;
            float bestSqr = float.MaxValue;
            for (int i = 1; i < sampleTF.Length; i++)
            {
                Vector3 a = samplePosition[i - 1];
                Vector3 ab = samplePosition[i] - a;
                float sqrLength = ab.sqrMagnitude;
                float u = sqrLength > 0f ? Mathf.Clamp01(Vector3.Dot(worldPosition - a, ab) / sqrLength) : 0f;
                float sqr = (a + ab * u - worldPosition).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    bestTF = Mathf.Lerp(sampleTF[i - 1], sampleTF[i], u);
                }
            }
            return bestTF;
        }

        /// <summary>Orientation at tf (forward along the curve), interpolated between cached samples.</summary>
        public Quaternion GetOrientationFast(float tf)
        {
            Prepare();
            if (sampleTF.Length == 0)
                return transform.rotation;
            if (sampleTF.Length == 1)
                return sampleOrientation[0];
            int i = Segment(sampleTF, tf);
            float span = sampleTF[i + 1] - sampleTF[i];
            float u = span > 0f ? Mathf.Clamp01((tf - sampleTF[i]) / span) : 0f;
            return Quaternion.Slerp(sampleOrientation[i], sampleOrientation[i + 1], u);
        }

        internal void SetDirty()
        {
            dirty = true;
        }

        internal void Remove(CurvySplineSegment controlPoint)
        {
            controlPoints.Remove(controlPoint);
            dirty = true;
        }

        internal float DistanceOf(CurvySplineSegment controlPoint)
        {
            Prepare();
            int index = controlPoints.IndexOf(controlPoint);
            return index < 0 ? 0f : pointDistances[index];
        }

        internal float LengthOf(CurvySplineSegment controlPoint)
        {
            Prepare();
            int index = controlPoints.IndexOf(controlPoint);
            return index < 0 || index + 1 >= pointDistances.Length ? 0f : pointDistances[index + 1] - pointDistances[index];
        }

        // The points before the first and after the last are mirrored, so the curve runs through both ends.
        Vector3 Neighbour(int index)
        {
            int n = points.Length;
            if (index < 0)
                return 2f * points[0] - points[1];
            if (index >= n)
                return 2f * points[n - 1] - points[n - 2];
            return points[index];
        }

        Vector3 Tangent(int segment, float t)
        {
            return CurvyUtility.CatmullRomTangent(Neighbour(segment - 1), points[segment], points[segment + 1], Neighbour(segment + 2), t);
        }

        void Prepare()
        {
            if (!dirty)
                return;
            dirty = false;
            int n = controlPoints.Count;
            points = new Vector3[n];
            for (int i = 0; i < n; i++)
                points[i] = controlPoints[i].transform.position;
            pointDistances = new float[n];
            length = 0f;
            if (n < 2)
            {
                sampleTF = new float[n];
                sampleDistance = new float[n];
                samplePosition = (Vector3[])points.Clone();
                sampleOrientation = new Quaternion[n];
                if (n == 1)
                    sampleOrientation[0] = controlPoints[0].transform.rotation;
                return;
            }

            var tfs = new List<float>();
            var distances = new List<float>();
            var positions = new List<Vector3>();
            var orientations = new List<Quaternion>();
            int segments = n - 1;
            Vector3 up = controlPoints[0].transform.rotation * Vector3.up;
            Vector3 forward = (points[1] - points[0]).normalized;
            Vector3 previous = points[0];
            for (int s = 0; s < segments; s++)
            {
                pointDistances[s] = length;
                int steps = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(points[s], points[s + 1]) / SampleSpacing), 1, MaxSamplesPerSegment);
                for (int k = s == 0 ? 0 : 1; k <= steps; k++)
                {
                    float t = (float)k / steps;
                    Vector3 p = CurvyUtility.CatmullRom(Neighbour(s - 1), points[s], points[s + 1], Neighbour(s + 2), t);
                    length += Vector3.Distance(previous, p);
                    previous = p;
                    Vector3 tangent = Tangent(s, t);
                    if (tangent.sqrMagnitude > 1e-10f)
                        forward = tangent.normalized;
                    Vector3 transported = up - Vector3.Dot(up, forward) * forward;
                    if (transported.sqrMagnitude > 1e-10f)
                        up = transported.normalized;
                    tfs.Add((s + t) / segments);
                    distances.Add(length);
                    positions.Add(p);
                    orientations.Add(Quaternion.LookRotation(forward, up));
                }
            }
            pointDistances[n - 1] = length;
            sampleTF = tfs.ToArray();
            sampleDistance = distances.ToArray();
            samplePosition = positions.ToArray();
            sampleOrientation = orientations.ToArray();
        }

        // Maps a value of the ascending table `from` to the matching value of `to`, linearly between samples.
        static float Lookup(float[] from, float[] to, float value)
        {
            if (from.Length == 0)
                return 0f;
            if (from.Length == 1)
                return to[0];
            int i = Segment(from, value);
            float span = from[i + 1] - from[i];
            float u = span > 0f ? Mathf.Clamp01((value - from[i]) / span) : 0f;
            return Mathf.Lerp(to[i], to[i + 1], u);
        }

        // Index i of the ascending table with table[i] <= value <= table[i + 1] (clamped to the ends).
        static int Segment(float[] table, float value)
        {
            int lo = 0;
            int hi = table.Length - 2;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (table[mid] <= value)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lo;
        }
    }
}
