// The flat effects layer over the screens: currency icons that fly to the header or in-game bars and update them when they land, and the snow.
// Its local space is the "animation" space: the screen's centre at the origin, 30 units from bottom to top.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FlatEffect : MonoBehaviour
{
    public static FlatEffect Instance;

    public GameObject snowDrop;

    const float flyTime = 0.5f;
    // a UI canvas is 1920 units high, the animation space 30
    const float uiToAnimationRatio = 1 / 64f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public static Vector3 WorldToAnimationPos(Vector3 screenPos)
    {
        // Thirty units per screen height. On 1080x1920, the top-centre point (540,1920) becomes
        // (0,960) and then (0,15); z is dropped.
        float ratio = 30 / (float)Screen.height;
        Vector3 tempPos = screenPos - new Vector3(Screen.width / 2f, Screen.height / 2f);
        return new Vector3(tempPos.x * ratio, tempPos.y * ratio);
    }

    // An icon of the bar's currency flies from `from` to `to` (animation space); when it lands the header shows the new amounts.
    public void ReceiveCurrency(Vector3 to, Vector3 from, Transform bar, Currency currency)
    {
        StartCoroutine(_Fly(bar, from, to, () =>
        {
            // Cleared first: with the flag set, ShowCurrency would only reset it and skip
            // refreshing the labels.
            UISupport.Instance.isPassShowCurrency = false;
            UISupport.Instance.ShowCurrency();
        }));
    }

    // An icon flies from the ball (screen position) to an in-game bar, which then shows itself with the game's count.
    public void AddEffectInGame(Vector3 barLocalPos, Vector3 screenPos, Transform bar, FlatEffectType type)
    {
        // Canvas positions shrink by 1/64: 1920 canvas units become the 30-unit animation height.
        StartCoroutine(_Fly(bar, WorldToAnimationPos(screenPos), barLocalPos * uiToAnimationRatio, () =>
        {
            bar.gameObject.SetActive(true);
            Transform value = bar.Find("Value");
            if (value != null && GameController.Instance)
            {
                Text lbValue = value.gameObject.GetComponent<Text>();
                switch (type)
                {
                    case FlatEffectType.INGAME_GOLD:
                        lbValue.text = GameController.Instance.GetGold().ToString();
                        break;
                    case FlatEffectType.INGAME_MISTERY:
                        lbValue.text = GameController.Instance.GetMistery().ToString();
                        break;
                    case FlatEffectType.INGAME_NOTE:
                        lbValue.text = GameController.Instance.GetNote().ToString();
                        break;
                }
            }
        }));
    }

    IEnumerator _Fly(Transform bar, Vector3 from, Vector3 to, System.Action onLanded)
    {
        // the flying icon is a copy of the bar's own icon
        GameObject icon = null;
        Transform barIcon = bar.Find("Icon");
        // With no "Icon" child nothing flies, but onLanded still runs after the flight time.
        if (barIcon != null)
        {
            icon = Instantiate(barIcon.gameObject, from, Quaternion.identity);
            icon.transform.SetParent(transform);
            icon.transform.SetScale(uiToAnimationRatio);
            icon.SetActive(true);
        }

        float t = 0;
        while (t < 1)
        {
            // Scaled deltaTime: at timeScale 0 the icon never lands. t may pass 1; Lerp clamps, so
            // the last frame sits on `to`.
            t += Time.deltaTime / flyTime;
            if (icon)
                icon.transform.SetLocalPosition(Vector3.Lerp(from, to, t));
            yield return null;
        }

        if (icon)
            Destroy(icon);
        onLanded();
    }
}
