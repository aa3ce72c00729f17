/*
 * Shows and hides a popup whose panel is the child named "Window", by sliding, by fading, or both.
 * SettingWindow must run first: it finds the window and uses its Image as background, can size
 * that background to the screen, places the window at its start edge, adds an AniFade for fading,
 * and wires the close button. ShowUI then brings the window to local position zero, and HideUI,
 * reached through BtnClose_Click or Close, reverses this and deactivates it. Slides and background
 * fades are coroutines that move a 0–1 factor over moveTime seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SettingUI : MonoBehaviour
{
    [HideInInspector] public Image background;
    [HideInInspector] public Transform window;
    /// <summary>
    /// Duration in seconds of every slide and fade; at 0 or less the coroutines jump straight to
    /// their end values.
    /// </summary>
    public float moveTime = 0.2f;
    public WAnimation windowAnimation;
    public WStartPos windowStartPos;
    public bool hasBtnClose;
    public bool needSetAnchor;
    Vector3 startPos;
    Vector3 endPos;
    [HideInInspector] public Button btnClose;
    [HideInInspector] public Button btnCloseGround;
    public bool isLoaded;
    [HideInInspector] public AniFade aniFade;

    public void SettingWindow()
    {
        window = transform.Find("Window");
        background = window.gameObject.GetComponent<Image>();
        if (needSetAnchor)
        {
            Debug.Log("ScreenRatio: " + GSetting.ScreenRatio);
            if (background.type == Image.Type.Simple)
            {
                // 16/9 is about 1.778. Below that ratio the background stretches horizontally with
                // height WidthRatio * ScreenHeight; at or above it, it stretches vertically with
                // width ScreenWidth / WidthRatio. Sliced images take the full screen width and
                // height on their current anchors.
                if (GSetting.ScreenRatio < 16f / 9)
                {
                    background.rectTransform.SetAnchor(AnchorPresets.HorStretchMiddle, 0, 0);
                    background.rectTransform.sizeDelta = new Vector2(0, GSetting.WidthRatio * GSetting.ScreenHeight);
                }
                else
                {
                    background.rectTransform.SetAnchor(AnchorPresets.VertStretchCenter, 0, 0);
                    background.rectTransform.sizeDelta = new Vector2((1f / GSetting.WidthRatio * GSetting.ScreenWidth), 0);
                }
            }
            else if (background.type == Image.Type.Sliced)
            {
                Debug.Log("W: " + GSetting.ScreenWidth);
                Debug.Log("H: " + GSetting.ScreenHeight);
                background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GSetting.ScreenWidth);
                background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GSetting.ScreenHeight);
            }
        }

        // The window starts at one edge, and startPos records that edge so _MoveOut slides it back
        // there.
        switch (windowStartPos)
        {
            case WStartPos.TOP:
                window.localPosition = GSetting.TopPos;
                startPos = GSetting.TopPos;
                endPos = GSetting.BottomPos;
                break;
            case WStartPos.BOTTOM:
                window.localPosition = GSetting.BottomPos;
                startPos = GSetting.BottomPos;
                endPos = GSetting.TopPos;
                break;
            case WStartPos.LEFT:
                window.localPosition = GSetting.LeftPos;
                startPos = GSetting.LeftPos;
                endPos = GSetting.RightPos;
                break;
            case WStartPos.RIGHT:
                window.localPosition = GSetting.RightPos;
                startPos = GSetting.RightPos;
                endPos = GSetting.LeftPos;
                break;
        }

        // The null check keeps a second AniFade from being added when SettingWindow runs again.
        if (windowAnimation == WAnimation.FADE && aniFade == null)
            aniFade = window.gameObject.AddComponent<AniFade>().Init();

        if (hasBtnClose)
        {
            // With hasBtnClose set, the window must have a child named "0.BtnClose" holding a
            // Button.
            btnClose = window.Find("0.BtnClose").gameObject.GetComponent<Button>();
            btnClose.onClick.AddListener(this.BtnClose_Click);
        }
    }

    public void BtnClose_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        HideUI();
    }

    public void Close()
    {
        HideUI();
    }

    public void ShowUI()
    {
        // The window is activated first so the animation is visible; a WAnimation value with no
        // case here just shows the window where it stands.
        window.gameObject.SetActive(true);
        switch (windowAnimation)
        {
            case WAnimation.MOVE:
                StartCoroutine(_MoveIn(moveTime));
                break;
            case WAnimation.FADE_MOVE:
                StartCoroutine(_MoveIn(moveTime));
                // Background alpha is forced to 0 so the fade-in always starts from transparent,
                // whatever the last hide left.
                Color color = background.color;
                color.a = 0;
                background.color = color;
                StartCoroutine(_FadeIn(moveTime));
                break;
            case WAnimation.FADE:
                FadeInAll();
                break;
        }

    }

    private void HideUI()
    {
        // For FADE_MOVE both coroutines deactivate the window when they finish; MOVE relies on
        // _MoveOut alone.
        switch (windowAnimation)
        {
            case WAnimation.MOVE:
                StartCoroutine(_MoveOut(moveTime));
                break;
            case WAnimation.FADE_MOVE:
                StartCoroutine(_MoveOut(moveTime));
                StartCoroutine(_FadeOut(moveTime));
                break;
            case WAnimation.FADE:
                FadeOutAll();
                break;
        }
    }

    void FadeInAll()
    {
        aniFade.SetAlpha(0);
        // Fade mode shows the window centred with no motion, its AniFade alpha rising from 0 to 1.
        window.SetLocalPosition(Vector3.zero);
        aniFade.Fade(0, 1, moveTime, ActionAfterFade.NONE, Vector3.zero);
    }

    void FadeOutAll()
    {
        // Fades from 1 to 0 and asks AniFade to disable the object afterwards, passing
        // GSetting.RightPos as the last argument.
        aniFade.Fade(1, 0, moveTime, ActionAfterFade.DISABLE_OBJECT, GSetting.RightPos);
    }

    private IEnumerator _MoveIn(float timer)
    {
        Vector3 currPos = window.transform.localPosition;
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                // Example: with timer 0.2 at 60 fps, t grows by about 0.083 a frame and reaches 1
                // in about 12 frames; Lerp clamps any overshoot past 1.
                t += Time.deltaTime / timer;
                window.transform.localPosition = Vector3.Lerp(currPos, Vector3.zero, t);

                yield return null;
            }
        }

        // The final assignment puts the window exactly at the centre, including when timer is 0 or
        // less and the loop is skipped.
        window.transform.localPosition = Vector3.zero;
    }

    private IEnumerator _MoveOut(float timer)
    {
        Vector3 currPos = window.transform.localPosition;
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / timer;
                window.transform.localPosition = Vector3.Lerp(currPos, startPos, t);

                yield return null;
            }
        }

        window.transform.localPosition = startPos;
        // The window is deactivated only after reaching startPos, so the next ShowUI slides in
        // from the edge.
        window.gameObject.SetActive(false);
    }

    private IEnumerator _FadeIn(float timer)
    {
        Color currColor = background.color;
        // The fade starts from the current alpha, so a fade that follows an interrupted one picks
        // up where it stopped.
        float currApha = background.color.a;
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / timer;
                float alpha = Mathf.Lerp(currApha, 1, t);
                currColor.a = alpha;
                background.color = currColor;

                yield return null;
            }
        }
        currColor.a = 1;
        background.color = currColor;
    }

    private IEnumerator _FadeOut(float timer)
    {
        Color currColor = background.color;
        float currApha = background.color.a;
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / timer;
                float alpha = Mathf.Lerp(currApha, 0, t);
                currColor.a = alpha;
                background.color = currColor;

                yield return null;
            }
        }
        currColor.a = 0;
        background.color = currColor;
        // Deactivates the window, as _MoveOut also does; running both is harmless.
        window.gameObject.SetActive(false);
    }
}
