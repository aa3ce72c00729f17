/*
 * Animates a popup window in and out and then removes it. SettingWindow must run first: it finds
 * the "Window" child and its background Image, wires the optional close button, and for FADEIN
 * adds the AniFade component that the fade paths use. ShowPopup and the three close methods then
 * branch on animate. They either slide the window between GSetting.TopPos and the centre while
 * fading the background, or fade everything through AniFade. Each close path waits moveTime and
 * then destroys or deactivates the popup, depending on destroyOnClose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI ;

public class PopupUI : MonoBehaviour
{
    public PopUpAnimate animate ;
    public bool hasBtnClose = true;
    /// <summary>
    /// When false, closing only deactivates the object, so the same popup can be shown again.
    /// </summary>
    public bool destroyOnClose = true; 
    [HideInInspector]
    public Transform window;
    [HideInInspector]
    public Image background;
    [HideInInspector]
    public Button btnClose;

    [HideInInspector]
    public AniFade aniFade;
    
    public float moveTime = 0.3f;
    private float moveY = 820;
    public void SettingWindow () {
        window = transform.Find("Window");
        background = window.gameObject.GetComponent<Image>();
        // Needs a child named "0.BtnClose" under Window that carries a Button; clicking it runs
        // Close.
        if(hasBtnClose){
            btnClose =  window.Find("0.BtnClose").gameObject.GetComponent<Button>();
            btnClose.onClick.AddListener(Close);
        }

        if(animate == PopUpAnimate.FADEIN){
            aniFade = window.gameObject.AddComponent<AniFade>().Init();
        }
        
    }
     public void ShowPopup()
    {
        switch (animate)
        {
            // Animate values other than these two get no position and no animation; only the scale
            // is reset.
            case PopUpAnimate.SLIDEDOWN:
                window.SetLocalPosition(GSetting.TopPos);
                break;
            case PopUpAnimate.FADEIN:
                window.SetLocalPosition(Vector3.zero);
                break;
        }
        transform.SetScale(1f);
        switch (animate)
        {
            case PopUpAnimate.SLIDEDOWN:
                // The background fade and the window slide run as parallel coroutines of the same
                // length, so both finish together after moveTime.
                StartCoroutine(Fade(background, 0f, 1f, moveTime));
                StartCoroutine(Move(window, GSetting.TopPos, Vector3.zero, moveTime));
                break;
            case PopUpAnimate.FADEIN:
                FadeInAll();
                break;
        }
    }
    void FadeInAll()
    {
        // Background fade in
        // Window fade in
        aniFade.SetAlpha(0f);
        aniFade.Fade(0f, 1f, moveTime);
    }
    void FadeOutAll()
    {
        // Background fade out
        // Window fade out
        aniFade.Fade(1f, 0f, moveTime);
        
    }


    public void BtnClose_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        switch(animate)
        {
            case PopUpAnimate.SLIDEDOWN:
                // Fading from the current alpha rather than from 1 means a close during the
                // opening fade continues from where the fade is, without a jump.
                StartCoroutine(Fade(background, background.color.a, 0, moveTime));
                StartCoroutine(Move(window, Vector3.zero, GSetting.TopPos, moveTime));
                break;
            case PopUpAnimate.FADEIN:
                FadeOutAll();
                break;
        }

        // The wait matches moveTime, so the popup is removed as the close animation ends.
        StartCoroutine(CheckDestroy(moveTime));
    }
     public void Close()
    {
        switch (animate)
        {
            case PopUpAnimate.SLIDEDOWN:
                StartCoroutine(Fade(background, background.color.a, 0f, moveTime));
                StartCoroutine(Move(window, Vector3.zero, GSetting.TopPos, moveTime));
                break;
            case PopUpAnimate.FADEIN:
                FadeOutAll();
                break;
        }

        StartCoroutine(CheckDestroy(moveTime));
    }
    /// <summary>
    /// Runs the same steps as Close.
    /// </summary>
    public void CloseWithoutDisableBackground ()
       {
        switch (animate)
        {
            case PopUpAnimate.SLIDEDOWN:
                StartCoroutine(Fade(background, background.color.a, 0f, moveTime));
                StartCoroutine(Move(window, Vector3.zero, GSetting.TopPos, moveTime));
                break;
            case PopUpAnimate.FADEIN:
                FadeOutAll();
                break;
        }

        StartCoroutine(CheckDestroy(moveTime));
    }

    /// <summary>
    /// Destroy removes the popup; the inactive path keeps the object and its cached references for
    /// a later ShowPopup.
    /// </summary>
    IEnumerator CheckDestroy(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (destroyOnClose)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    IEnumerator Fade(Image image, float startAlpha, float endAlpha, float timer)
    {
        var color = image.color;
        color.a = startAlpha;
        image.color = color;

        // t advances by each frame's share of timer; for example, a timer of 0.3 with 0.02 s
        // frames takes 15 steps. A timer of 0 or less skips straight to endAlpha.
        if (timer > 0)
        {
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                color.a = Mathf.Lerp(startAlpha, endAlpha, t);
                image.color = color;
                yield return null;
            }
        }
        // Setting endAlpha after the loop pins the exact final value, whatever the last frame's
        // step was.
        color.a = endAlpha;
        image.color = color;
    }

    /// <summary>
    /// Uses the same timing as Fade, and the final assignment leaves the transform exactly at
    /// endPos.
    /// </summary>
    IEnumerator Move(Transform transform, Vector3 startPos, Vector3 endPos, float timer)
    {
        transform.SetLocalPosition(startPos);

        if (timer > 0)
        {
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                transform.SetLocalPosition(Vector3.Lerp(startPos, endPos, t));
                yield return null;
            }
        }
        transform.SetLocalPosition(endPos);
    }
}
