/*
 * Sets up a stationary colour ball at a track point, with an arrow that can bob above it. Init
 * places the object and shows or hides the time label. On the first call only, it creates the ball
 * from the first prefab. It then puts the ball in its lane with its shadow beneath it. It colours
 * the ball with the point's colour or, for a fake ball, another colour, and copies that colour
 * with GSetting.ShadownAlpha onto the shadow sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
public class StaticBall : MonoBehaviour
{
     public CSplinePoint point;
     bool isLoaded = false;
    GameObject ball;
    int currBall;
    public Color currColor ;
     public bool isFakeBall ;
     public bool isEarn ;
     bool isFourBall;
      const float maxArrowHeight = 6f ;
    const float minArrowHeight = 4f ;
    Transform arrow;
    public Transform shadow ;
    BoxCollider collider ;
     public float timeAppear;
    TextMesh lbTimer;
    public void Init(int line, bool fakeBall){
        transform.position = point.position;
        transform.rotation = point.rotation;

        // show time
        lbTimer = transform.Find("TimeAppear").gameObject.GetComponent<TextMesh>();
        if (GSetting.IsShowTimeInRoad){
            timeAppear = point.timeAppear ;
            lbTimer.gameObject.SetActive(true);
            lbTimer.text = timeAppear.ToString();
        }
        else {
            lbTimer.gameObject.SetActive(false);
        }
        // show time
        if(!isLoaded){
             isLoaded = true;
             currBall = 1;
            ball = GameObject.Instantiate(PrefabSupport.Instance.ballPrefabs[currBall-1],Vector3.zero,Quaternion.identity);
            collider = ball.gameObject.GetComponent<BoxCollider>();
        }
        else if(currBall != 1){
            //Check to Load new Ball : 
            Destroy(ball.gameObject);
            currBall = 1;
             ball = GameObject.Instantiate(PrefabSupport.Instance.ballPrefabs[currBall-1],Vector3.zero,Quaternion.identity);
            collider = ball.gameObject.GetComponent<BoxCollider>();
        }
        


        ball.gameObject.tag = "ColorBall";
        ball.gameObject.name = "Ball";
        ball.transform.SetParent(transform);
        // With the ball turned 90 degrees about y, its local x runs along the parent's z. The
        // collider size (2.5, 1.4, 1.4) is therefore long along the same parent axis as MoveBall's
        // unturned (1.4, 1.4, 2.5).
        ball.transform.SetRotation(new Vector3(0,90,0),Space.Self);
        collider.isTrigger = true ;
        collider.size = new Vector3(2.5f,1.4f,1.4f);
        isFakeBall = fakeBall;
        isEarn = false ;
        ball.gameObject.SetActive(true);

        arrow = transform.Find("Arrow");
        arrow.gameObject.SetActive(false);


        shadow = transform.Find("Shadow");
        shadow.gameObject.SetActive(true);
        isFourBall =  point.isFourBall ;
        // Lanes match MoveBall: -3.5, 0 and 3.5 for three lanes, or -3.75, -1.25, 1.25 and 3.75
        // for four. Other line values leave the ball unmoved.
        if(!isFourBall){
            switch(line){
                case 0:
                    ball.transform.SetLocalPosition(new Vector3(-3.5f,1f,0));
                    break ;
                case 1:
                    ball.transform.SetLocalPosition(new Vector3(0f,1f,0));
                    break ;
                case 2:
                    ball.transform.SetLocalPosition(new Vector3(3.5f,1f,0));
                    break ;
            }
        }
        else {
             switch(line){
                case 0:
                    ball.transform.SetLocalPosition(new Vector3(-3.75f,1f,0));
                    break ;
                case 1:
                    ball.transform.SetLocalPosition(new Vector3(-1.25f,1f,0));
                    break ;
                case 2:
                    ball.transform.SetLocalPosition(new Vector3(1.25f,1f,0));
                    break ;
                case 3:
                    ball.transform.SetLocalPosition(new Vector3(3.75f,1f,0));
                    break ;
             }
        }
        // The shadow follows the lane x at a fixed height of 0.12 and depth of -1.35. The arrow
        // starts at the ball's position and keeps its x and z while animating.
        shadow.SetLocalPosition(new Vector3(ball.transform.localPosition.x, 0.12f,-1.35f));
        arrow.SetLocalPosition(ball.transform.localPosition);
        if(fakeBall){
              List<Color> otherColors = new List<Color>();
              otherColors.Add(GSetting.Colors[0]);
              otherColors.Add(GSetting.Colors[1]);
              otherColors.Add(GSetting.Colors[2]);
              otherColors.Add(GSetting.Colors[3]);
               // After the point's colour is removed, index 0 picks the first remaining colour: a
               // point using Colors[0] gives Colors[1], and any other gives Colors[0]. A colour
               // missing from Colors removes nothing.
               otherColors.Remove(point.listColor[0]);

              int randomIndex = 0 ;

              int index = GSetting.ListColor.IndexOf(otherColors[randomIndex]); 
                ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].SetTexture("_MainTex",PrefabSupport.Instance.ballTextures[index]);
                currColor = otherColors[randomIndex];
                var tempColor = otherColors[randomIndex];
                tempColor.a = GSetting.ShadownAlpha;
            shadow.gameObject.GetComponent<SpriteRenderer>().color = tempColor;
            
        }
        else{
            int index = GSetting.ListColor.IndexOf(point.listColor[0]); 
            ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].SetTexture("_MainTex",PrefabSupport.Instance.ballTextures[index]);
            currColor = point.listColor[0];
        // Doi lại màu 
        var tempColor = point.listColor[0];
        tempColor.a = GSetting.ShadownAlpha;
        shadow.gameObject.GetComponent<SpriteRenderer>().color = tempColor;
        }
        
    }
      public void EnableArrow () {
        // Stopping first keeps a second call from running two arrow loops.
        StopAllCoroutines();
        arrow.gameObject.SetActive(true);
        StartCoroutine(_ArrowAnimation(0.5f));
    }
     /// <summary>
     /// Bobs from height 4 to 6 and back, timer seconds per leg, then starts itself again. It runs
     /// until StopAllCoroutines is called or the object is deactivated.
     /// </summary>
     private IEnumerator _ArrowAnimation(float timer)
    {
        Vector3 pos = arrow.localPosition;
        pos.y = minArrowHeight;
        arrow.SetLocalPosition(pos);
        if (timer > 0)
        {
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                pos.y = Mathf.Lerp(minArrowHeight, maxArrowHeight, t);
                arrow.SetLocalPosition(pos);
                 yield return null;
            }
            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                pos.y = Mathf.Lerp(maxArrowHeight, minArrowHeight, t);
                arrow.SetLocalPosition(pos);
               yield return null;
            }
        }

        StartCoroutine(_ArrowAnimation(timer));
    }
}
