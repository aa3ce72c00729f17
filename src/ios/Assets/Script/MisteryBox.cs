/*
 * Places a box object at its given point, shows that point's time label when
 * GSetting.IsShowTimeInRoad is set, and bobs the Box child up and down without end. Init can be
 * called again on the same object; it stops the running bob before it starts a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
public class MisteryBox : MonoBehaviour
{
     public CSplinePoint customTrans;
     public Transform boxTrans ;
     public int boxId; 
     public float timeAppear ;
     TextMesh lbTimer; 
     public ParticleSystem explore ;
     const float maxBoxHeight = 3f ;
     const float minBoxHeight = 1f ;
    public void Init () {
        boxId = customTrans.line ;
        transform.position = customTrans.position;
        transform.rotation = customTrans.rotation;

        // show time 
        explore = transform.Find("Explore").gameObject.GetComponent<ParticleSystem>();
        lbTimer = transform.Find("TimeAppear").gameObject.GetComponent<TextMesh>();
        if (GSetting.IsShowTimeInRoad) {
            timeAppear = customTrans.timeAppear;
            lbTimer.gameObject.SetActive(true);
            lbTimer.text = timeAppear.ToString();
        }
        else {
            lbTimer.gameObject.SetActive(false);
        }
        // show time 
        boxTrans = transform.Find("Box");
        boxTrans.gameObject.SetActive(true);
        // Stopping first keeps repeated Init calls from stacking several bob loops.
        StopAllCoroutines();
        StartCoroutine(_BoxAnimation(0.5f));

    }
   

    /// <summary>
    /// Each cycle rises from height 1 to 3 and falls back, each leg lasting timer seconds, then
    /// starts itself again as a new coroutine. The box keeps its starting local x and z.
    /// </summary>
    private IEnumerator _BoxAnimation(float timer)
    {
        Vector3 pos = boxTrans.localPosition;
        pos.y = minBoxHeight;
        boxTrans.SetLocalPosition(pos);
        if (timer > 0)
        {
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                pos.y = Mathf.Lerp(minBoxHeight, maxBoxHeight, t);
                boxTrans.SetLocalPosition(pos);
                yield return null;
            }
            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                pos.y = Mathf.Lerp(maxBoxHeight, minBoxHeight, t);
                boxTrans.SetLocalPosition(pos);
                yield return null;
            }
        }

        StartCoroutine(_BoxAnimation(timer));
    }

    
}
