/*
 * Places a gate at its track point, shows or hides its time label, and finds the Body renderer.
 */
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
public class WhiteGate : MonoBehaviour
{
     public CSplinePoint point;
    public Color gateColor ; 
    Transform body;
    Renderer gateRender ;
    public BoxCollider gateCollider ;
    Color mainColor ;
    public float timeAppear ;
    TextMesh lbTimer ;
    public void Init () {
        transform.position = point.position;
        transform.rotation = point.rotation;
        gateCollider = gameObject.GetComponent<BoxCollider>();
        // The trigger centre moves back along local z in proportion to the runner's speed; a speed
        // of 40 puts it at z = -2.
        gateCollider.center = 
        new Vector3(0,0,-0.05f * InfiniteRun.Instance.Controller.Speed);
         lbTimer = transform.Find("TimeAppear").gameObject.GetComponent<TextMesh>();
        if (GSetting.IsShowTimeInRoad){
            timeAppear = point.timeAppear ;
            lbTimer.gameObject.SetActive(true);
            lbTimer.text = timeAppear.ToString();
        }
        else {
            lbTimer.gameObject.SetActive(false);
        }
        gateRender = transform.Find("Body").gameObject.GetComponent<Renderer>();
    }
    void SetColor ( Color color ){
    }
}
