// A gold coin on the road, in its point's lane. The ball picks it up through the "Gold" collider under it (BallController.OnTriggerEnter).
using System.Collections;
using UnityEngine;

public class GoldItem : MonoBehaviour
{
    public CSplinePoint customTrans;
    Transform gold;
    Transform arrow;
    /// <summary>
    /// Heights the arrow bobs between, in the item's local units.
    /// </summary>
    const float maxArrowHeight = 6f;
    const float minArrowHeight = 4f;

    public void Init()
    {
        transform.position = customTrans.position;
        transform.rotation = customTrans.rotation;

        gold = transform.Find("Gold");
        gold.gameObject.tag = "Gold";
        // Set active on every Init, whatever state the coin was left in.
        gold.gameObject.SetActive(true);
        gold.SetLocalPosition(LinePosition(customTrans.line, customTrans.isFourBall));
        BoxCollider collider = gold.gameObject.GetComponent<BoxCollider>();
        collider.isTrigger = true;
        collider.size = new Vector3(1.4f, 1.4f, 1.4f);

        StopAllCoroutines();
        arrow = transform.Find("Arrow");
        arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same lane layout as ColorBallTrap: lane 1 is at x = 0 with three lanes, x = -1.25 with four.
    /// </summary>
    static Vector3 LinePosition(int line, bool isFourBall)
    {
        if (isFourBall)
            return new Vector3(-3.75f + 2.5f * line, 1f, 0);
        return new Vector3(-3.5f + 3.5f * line, 1f, 0);
    }

    public void EnableArrow()
    {
        StopAllCoroutines();
        arrow.gameObject.SetActive(true);
        StartCoroutine(ArrowAnimation(arrow, gold.localPosition, 0.5f));
    }

    // The arrow over a road object bobs between its two heights, the way StaticBall's does.
    public static IEnumerator ArrowAnimation(Transform arrow, Vector3 pos, float timer)
    {
        // Runs until stopped: up from 4 to 6, then back down, each half taking about timer
        // seconds, so 0.5 gives roughly one second per bob. pos is a copied Vector3, so x and z
        // stay as passed in.
        while (true)
        {
            float t = 0;
            // t can pass 1 on the last frame; Lerp clamps it, so each half ends exactly at its
            // target height.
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
    }
}
