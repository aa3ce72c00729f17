using FluffyUnderware.Curvy ;
using UnityEngine;

/// <summary>
/// Contains a spline reference
/// 
/// </summary>
public class SplineRefMetadata : MonoBehaviour, ICurvyMetadata {
    /// <summary>
    /// As ICurvyMetadata this is attached to a Curvy control point and holds a spline reference.
    /// </summary>
    public CurvySpline Spline;
    public CurvySplineSegment CP;
    public string Options;
 
}
