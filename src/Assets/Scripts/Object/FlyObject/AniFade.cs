// Fades a window in or out: every Image and Text under it together, over time, then does what ActionAfterFade asks.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AniFade : MonoBehaviour
{
    public List<Image> listImage = new List<Image>();
    public List<Text> listText = new List<Text>();

    /// <summary>
    /// Collects every Image and Text under this object, inactive ones included, and replaces both
    /// lists. It returns this so calls can be chained.
    /// </summary>
    public AniFade Init()
    {
        listImage = new List<Image>(GetComponentsInChildren<Image>(true));
        listText = new List<Text>(GetComponentsInChildren<Text>(true));
        return this;
    }

    public void SetAlpha(float alpha)
    {
        for (int i = 0; i < listImage.Count; i++)
        {
            // Skips entries destroyed since Init; only the alpha of each colour changes.
            if (listImage[i])
            {
                Color color = listImage[i].color;
                color.a = alpha;
                listImage[i].color = color;
            }
        }
        for (int i = 0; i < listText.Count; i++)
        {
            if (listText[i])
            {
                Color color = listText[i].color;
                color.a = alpha;
                listText[i].color = color;
            }
        }
    }

    public void Fade(float from, float to, float time, ActionAfterFade action = ActionAfterFade.NONE, Vector3 pos = default(Vector3))
    {
        // Stops any fade still running so two fades never fight over the alpha. The stopped fade
        // never reaches its after-fade action.
        StopAllCoroutines();
        StartCoroutine(_Fade(from, to, time, action, pos));
    }

    IEnumerator _Fade(float from, float to, float time, ActionAfterFade action, Vector3 pos)
    {
        // With time zero or less the loop is skipped and the alpha jumps straight to the end
        // value. Example: time 0.5 at 60 fps steps t by about 0.033 per frame, so the fade takes
        // about 30 frames.
        if (time > 0)
        {
            float t = 0;
            while (t < 1)
            {
                SetAlpha(Mathf.Lerp(from, to, t));
                t += Time.deltaTime / time;
                yield return null;
            }
        }
        // Sets the exact end value, because t usually overshoots 1 and the loop's last alpha falls
        // short of it.
        SetAlpha(to);

        switch (action)
        {
            case ActionAfterFade.REMOVE_COMPONENT:
                Destroy(this);
                break;
            case ActionAfterFade.DISABLE_OBJECT:
                transform.localPosition = pos;
                gameObject.SetActive(false);
                break;
            case ActionAfterFade.REMOVE_OBJECT:
                Destroy(gameObject);
                break;
            case ActionAfterFade.SET_POSITION:
                transform.localPosition = pos;
                break;
            case ActionAfterFade.REMOVE_PARENT:
                transform.SetParent(null);
                break;
        }
    }
}
