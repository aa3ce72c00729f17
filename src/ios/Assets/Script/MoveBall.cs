/*
 * Sets up a moving colour ball at a track point and then slides it from side to side each frame.
 * Init places the object and shows or hides the time label. On the first call only, it creates the
 * ball from the first prefab. It then sets the lane position and picks either the point's colour
 * or, for a fake ball, another colour, and copies that colour with GSetting.ShadownAlpha onto the
 * shadow. Update moves the ball and its shadow across x between -4 and 4. EnableArrow starts an
 * arrow that bobs above the ball and follows its x.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
public class MoveBall : MonoBehaviour
{
     public CSplinePoint point;
     bool isLoaded = false;

     int currBall;
     GameObject ball;
     public SpriteRenderer shadow;
     Vector3 shadowPos;
     RotateObject rotateObj;
     public Color currColor ;
     public bool isFakeBall ;
     public bool isEarn ;
     bool isFourBall;
     private Transform arrow;
     private BoxCollider collider;

     bool isMoveRight = true ;
     public float timeAppear;
     TextMesh lbTimer;

    const float maxArrowHeight = 6f ;
    const float minArrowHeight = 4f ;
    void Start()
    {
        
    }
    public void Init(int line, bool fakeBall){
        transform.position = point.position;
        transform.rotation = point.rotation;
        lbTimer = transform.Find("TimeAppear").gameObject.GetComponent<TextMesh>();
        // show time 
        if (GSetting.IsShowTimeInRoad){
            timeAppear = point.timeAppear ;
            lbTimer.gameObject.SetActive(true);
            lbTimer.text = timeAppear.ToString();
            
        }
        else {
            lbTimer.gameObject.SetActive(false);
        }

        // The ball is kept across repeated Init calls; it is rebuilt only when currBall is not 1.
        if(!isLoaded){
             isLoaded = true;
             currBall = 1;
             CreateBall();
        }
        else if(currBall != 1){
            //Check to Load new Ball : 
            Destroy(ball.gameObject);
            currBall = 1;
            CreateBall();
        }
        


        ball.gameObject.tag = "ColorBall";
        ball.gameObject.name = "Ball";
        // The ball becomes a child of this object, so the lane offsets below are local to it.
        ball.transform.SetParent(transform);
        ball.transform.SetRotation(Vector3.zero,Space.Self);
        collider.isTrigger = true ;
        // The trigger box is measured in the ball's local axes and is longest along z.
        collider.size = new Vector3(1.4f,1.4f,2.5f);
        ball.gameObject.SetActive(true);

        shadow = transform.Find("Shadow").gameObject.GetComponent<SpriteRenderer>();
        shadow.gameObject.SetActive(true);
        shadowPos = shadow.transform.localPosition;
        isFakeBall = fakeBall;
        isEarn = false ;



        /// ARROW 

         arrow = transform.Find("Arrow");
        arrow.gameObject.SetActive(false);
        isFourBall =  point.isFourBall ;
        // Three lanes sit 3.5 apart, at -3.5, 0 and 3.5; four lanes sit 2.5 apart, at -3.75,
        // -1.25, 1.25 and 3.75. A line value with no case leaves the ball where it is.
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
          if(isFakeBall){
                 List<Color> otherColors = new List<Color>();
              otherColors.Add(GSetting.Colors[0]);
              otherColors.Add(GSetting.Colors[1]);
              otherColors.Add(GSetting.Colors[2]);
              otherColors.Add(GSetting.Colors[3]);
               // Removing the point's colour leaves the other colours, and index 0 then takes the
               // first of them. If the point uses Colors[0], the fake ball gets Colors[1];
               // otherwise it gets Colors[0].
               otherColors.Remove(point.listColor[0]);

              int randomIndex = 0 ;

              // The colour's position in GSetting.ListColor selects the matching texture from
              // ballTextures.
              int index = GSetting.ListColor.IndexOf(otherColors[randomIndex]); 
                ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].SetTexture("_MainTex",PrefabSupport.Instance.ballTextures[index]);
                currColor = otherColors[randomIndex];
                var tempColor = otherColors[randomIndex];
                tempColor.a = GSetting.ShadownAlpha;
            shadow.color = tempColor;
            
          }
          else{
              int index = GSetting.ListColor.IndexOf(point.listColor[0]); 
                ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].SetTexture("_MainTex",PrefabSupport.Instance.ballTextures[index]);
                currColor = point.listColor[0];
                var tempColor = point.listColor[0];
                tempColor.a = GSetting.ShadownAlpha;
            shadow.color = tempColor ;
          }
        
    }
    void CreateBall () {
        // currBall is 1-based, so 1 selects element 0 of ballPrefabs. Only balls not listed in
        // GSetting.SpecialBalls get a RotateObject.
        ball = GameObject.Instantiate(PrefabSupport.Instance.ballPrefabs[currBall-1],Vector3.zero,Quaternion.identity);
        collider = ball.gameObject.GetComponent<BoxCollider>();
        if (!GSetting.SpecialBalls.Contains(currBall)){
            rotateObj = ball.gameObject.AddComponent<RotateObject>();
            rotateObj.rotateSpeed = 200f ;
        }
    }

    void Update()
    {
       // At a speed of 5 and a 0.02 s frame, the ball moves 0.1 along x; the shadow copies that x
       // and keeps its own y and z.
       Vector3 pos = ball.transform.localPosition;
        if (isMoveRight){
            pos.x += GSetting.RunColorTrapSpeed * Time.deltaTime;
        }
        else {
            pos.x -= GSetting.RunColorTrapSpeed * Time.deltaTime;
        }
        ball.transform.SetLocalPosition(pos);
        shadowPos.x = pos.x ;
        shadow.transform.SetLocalPosition(shadowPos);
        //Xét hướng xuống để quay trái hay phải 
        if(isMoveRight){
            if(pos.x >= 4f){
                isMoveRight = false ;
                ball.transform.SetRotation(new Vector3(0f,0f,0f),Space.Self);
             
                // rotateObj exists only for non-special balls, so the same SpecialBalls test
                // guards each use of it.
                if (!GSetting.SpecialBalls.Contains(currBall)){
                  rotateObj.rotateType = RotateType.LEFT ; 
                }
            }
        }
        else {
            if(pos.x <= -4f){
                isMoveRight = true ;
                if (!GSetting.SpecialBalls.Contains(currBall)){
                  rotateObj.rotateType = RotateType.RIGHT ;
                }
            }
        }
    }

    public void EnableArrow () {
        // Stopping first ensures that only one arrow loop runs.
        StopAllCoroutines();
        arrow.gameObject.SetActive(true);
        StartCoroutine(_ArrowAnimation(0.5f));
    }
     /// <summary>
     /// The arrow rises from 4 to 6 and falls back, half a second each way with 0.5, then restarts
     /// itself. It reads the ball's x every frame so it stays above the moving ball.
     /// </summary>
     private IEnumerator _ArrowAnimation(float timer)
    {
        Vector3 pos = ball.transform.localPosition;
        pos.y = minArrowHeight;
        arrow.SetLocalPosition(pos);
        if (timer > 0)
        {
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                pos.x = ball.transform.localPosition.x;
                pos.y = Mathf.Lerp(minArrowHeight, maxArrowHeight, t);
                arrow.SetLocalPosition(pos);
                yield return null;
            }
            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                pos.x = ball.transform.localPosition.x;
                pos.y = Mathf.Lerp(maxArrowHeight, minArrowHeight, t);
                arrow.SetLocalPosition(pos);
                yield return null;
            }
        }

        StartCoroutine(_ArrowAnimation(timer));
    }
}
