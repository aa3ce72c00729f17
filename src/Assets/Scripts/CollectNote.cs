/*
 * Places a note on its spline point and puts its ball in a lane. Init must run after point is set.
 * It shows or hides the time label, reactivates the note and its shadow, hides the arrow, and then
 * tints the ball and shadow with the point's first color.
 */
using UnityEngine;
public class CollectNote : MonoBehaviour
{
	public CSplinePoint point;
	private bool isFourBall = false;
	private GameObject ball;
	private Transform arrow;
	public Transform shadow;
	private BoxCollider collider;
	public float timeAppear;
	private TextMesh lbTimer;
	public void Init(int line)
	{
		transform.position = point.position;
		transform.rotation = point.rotation;
		lbTimer = transform.Find("TimeAppear").gameObject.GetComponent<TextMesh>();
		if (GSetting.IsShowTimeInRoad)
		{
			timeAppear = point.timeAppear;
			lbTimer.gameObject.SetActive(true);
			lbTimer.text = timeAppear.ToString();
		}
		else
		{
			lbTimer.gameObject.SetActive(false);
		}
		ball = transform.Find("Note").gameObject;
		collider = ball.gameObject.GetComponent<BoxCollider>();
		ball.gameObject.SetActive(true);
		arrow = transform.Find("Arrow");
		arrow.gameObject.SetActive(false);
		shadow = transform.Find("Shadow");
		shadow.gameObject.SetActive(true);
		isFourBall = point.isFourBall;
		if (!isFourBall)
		{
			// Three lanes sit 3.5 apart around the center, while four lanes sit 2.5 apart at ±1.25
			// and ±3.75. A line outside the range leaves the ball where it was.
			switch (line)
			{
				case 0:
					ball.transform.SetLocalPosition(new Vector3(-3.5f, 1.0f, 0.0f));
					break;
				case 1:
					ball.transform.SetLocalPosition(new Vector3(0.0f, 1.0f, 0.0f));
					break;
				case 2:
					ball.transform.SetLocalPosition(new Vector3(3.5f, 1.0f, 0.0f));
					break;
			}
		}
		else
		{
			switch (line)
			{
				case 0:
					ball.transform.SetLocalPosition(new Vector3(-3.75f, 1.0f, 0.0f));
					break;
				case 1:
					ball.transform.SetLocalPosition(new Vector3(-1.25f, 1.0f, 0.0f));
					break;
				case 2:
					ball.transform.SetLocalPosition(new Vector3(1.25f, 1.0f, 0.0f));
					break;
				case 3:
					ball.transform.SetLocalPosition(new Vector3(3.75f, 1.0f, 0.0f));
					break;
			}
		}
		// The shadow and arrow follow the chosen lane's x; the shadow sits just above the road,
		// behind the ball.
		shadow.SetLocalPosition(new Vector3(ball.transform.localPosition.x, 0.12f, -1.35f));
		arrow.SetLocalPosition(ball.transform.localPosition);
		// The color must be in ListColor; otherwise IndexOf gives -1 and the lookup fails.
		int id = GSetting.ListColor.IndexOf(point.listColor[0]);
		ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].SetColor("_Color", GSetting.ListColor[id]);
		Color shadowColor = point.listColor[0];
		// The shadow uses the shared shadow alpha.
		shadowColor.a = GSetting.ShadownAlpha;
		transform.Find("Shadow").gameObject.GetComponent<SpriteRenderer>().color = shadowColor;
	}

}
