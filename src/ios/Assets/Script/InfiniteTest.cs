/*
 * Holds plain data types for objects placed along a track spline, plus a component that moves the
 * runner from one spline to the next. CSplinePoint carries where and how an object appears, and
 * the other small classes hold distance-keyed settings. InfiniteTest steps through ListSplines in
 * order, wraps to the first, and hands the chosen spline to RunnerController.
 */
using System.Collections.Generic ;
using UnityEngine;
using System;
using FluffyUnderware.Curvy ;
using FluffyUnderware.Curvy.Utils;

public class CSplinePoint {
    public int roadId;
    public int roadType;
    public float timeAppear;
    
    //Check xem di chuyển bao xa thì xuất hiện object, xài cái KM
    public float distance ;

    //Hiển thị position trên inspector thôi nè
    public Vector3 position;
    
    //Phương thức xòe tay hay không
    public bool isRightSide;
    
    //Xoay spawn theo hướng di chuyển
    public Quaternion rotation;

    /// <summary>
    /// Copied into MisteryBox.boxId; the ball classes receive their lane as a separate Init
    /// argument.
    /// </summary>
    public int line;
    public bool isFourBall = false;
    /// <summary>
    /// The ball classes read only the first entry as the ball colour, so the list needs at least
    /// one entry.
    /// </summary>
    public List<Color> listColor = new List<Color>();

    public ObstascleType obstascleType;
}

public class SwitchLineNumber
 {
     public float StartDistance;
     public int LineNumber;
 }
 public class SwitchColor {
    public float Distance;
    public List<Color> Colors = new List<Color>();
    public bool isSwitched = false ;
 }
 public class SplineSetting
{
    public float StartTime;
    public float EndTime;
    public float JumpTime;
    public float StartDistance;
    public float EndDistance;
    public float CurvationX;
    public float CurvationY;
    public float CurvationZ;
    public float CPStepSize;
    public int HeadCP;
    public int TailCP;
    public int TotalCP;
    public int Sections;
    public int SectionCPCount ;
}


public class InfiniteTest : MonoBehaviour
{
    public static InfiniteTest Instance;
    public List<CurvySpline> ListSplines;
    public CurvySpline TrackSpline;
    public RunnerController Controller;
    private void Awake() {
        // Only the first instance becomes Instance; later ones stay in the scene but are not
        // registered.
        if(Instance == null){
            Instance = this ;
        }
    }

    CurvySpline GetNextSpline(CurvySpline currSpline){
        // With three splines, index 0 gives 1 and index 2 wraps to 0. A spline not in the list
        // gives -1 and so returns the first spline.
        var currIndex = ListSplines.IndexOf(currSpline);
        if(currIndex != ListSplines.Count -1){
            Debug.Log("Case 1");
            currIndex ++ ;
        }else{
            Debug.Log("Case 2");
            currIndex = 0;
        }
        return ListSplines[currIndex];
    }

    CSplinePoint GetStartPoint (CurvySpline spline) {
        var res = new CSplinePoint();
        Vector3 pos = spline.InterpolateByDistance(0f);
        // The orientation is looked up by TF, so the position at distance 0 is converted to a TF
        // first.
        float tf = spline.GetNearestPointTF(pos) ;
        Quaternion rot = spline.GetOrientationFast(tf);
        res.position = pos ;
        res.rotation = rot ;
        res.distance = 0f ;
        return res ;
    }
    public void SwitchSpline () {
        TrackSpline = GetNextSpline(TrackSpline) ;
        var startPoint = GetStartPoint(TrackSpline);
        // Moves the runner onto the new spline through RunnerController.Instance, passing 0 for
        // both numeric arguments.
        RunnerController.Instance.SwitchTo(TrackSpline,0f,0f) ;
        Debug.Log(RunnerController.Instance.transform.position);
    }
}
