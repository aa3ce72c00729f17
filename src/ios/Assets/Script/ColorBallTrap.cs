// A row of three or four balls across the road; only the one in the point's lane has the ball's colour (point.listColor[0]).
// BallController knows them by their tag "ColorBall" and their root, named "N-colorball", two levels up.
using System.Collections.Generic;
using UnityEngine;

public class ColorBallTrap : MonoBehaviour
{
    public CSplinePoint point;
    List<GameObject> balls;
    Transform arrow;
    int ballCount;
    int line;

    public void Init()
    {
        transform.position = point.position;
        transform.rotation = point.rotation;

        // The four balls are made on the first Init only; later calls reuse them and just show,
        // hide and place them.
        if (balls == null)
        {
            Transform group = transform.Find("Balls");
            balls = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                GameObject ball = Instantiate(PrefabSupport.Instance.ballPrefabs[0], Vector3.zero, Quaternion.identity);
                ball.name = "Ball";
                ball.tag = "ColorBall";
                ball.transform.SetParent(group);
                ball.transform.SetRotation(new Vector3(0, 90, 0), Space.Self);
                BoxCollider collider = ball.GetComponent<BoxCollider>();
                collider.isTrigger = true;
                collider.size = new Vector3(2.5f, 1.4f, 1.4f);
                balls.Add(ball);
            }
        }

        ballCount = point.isFourBall ? 4 : 3;
        for (int i = 0; i < balls.Count; i++)
        {
            // In a three-ball row the fourth ball stays hidden.
            balls[i].SetActive(i < ballCount);
            balls[i].transform.SetLocalPosition(LinePosition(i, point.isFourBall));
        }

        // Stops an arrow animation left running from an earlier EnableArrow.
        StopAllCoroutines();
        arrow = transform.Find("Arrow");
        arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Three balls sit at x = -3.5, 0, 3.5; four at -3.75, -1.25, 1.25, 3.75, all at height 1.
    /// </summary>
    static Vector3 LinePosition(int line, bool isFourBall)
    {
        if (isFourBall)
            return new Vector3(-3.75f + 2.5f * line, 1f, 0);
        return new Vector3(-3.5f + 3.5f * line, 1f, 0);
    }

    public void SetLineColor(int line)
    {
        this.line = line;
        Color color = point.listColor[0];

        List<Color> others = new List<Color>();
        for (int i = 0; i < point.listColor.Count; i++)
        {
            if (point.listColor[i] != color && !others.Contains(point.listColor[i]))
                others.Add(point.listColor[i]);
        }
        for (int i = 0; i < GSetting.ListColor.Count; i++)
        {
            if (GSetting.ListColor[i] != color && !others.Contains(GSetting.ListColor[i]))
                others.Add(GSetting.ListColor[i]);
        }

        int other = 0;
        for (int i = 0; i < ballCount; i++)
        {
            Color ballColor = i == line ? color : others[other++ % others.Count];
            // ballTextures is read in the same order as GSetting.ListColor.
            int index = GSetting.ListColor.IndexOf(ballColor);
            balls[i].transform.GetChild(0).GetComponent<Renderer>().materials[0].SetTexture("_MainTex", PrefabSupport.Instance.ballTextures[index]);
        }
    }

    public void EnableArrow()
    {
        StopAllCoroutines();
        arrow.gameObject.SetActive(true);
        // Uses the lane stored by SetLineColor, so that call must come first or the arrow sits
        // over ball 0.
        StartCoroutine(GoldItem.ArrowAnimation(arrow, balls[line].transform.localPosition, 0.5f));
    }
}
