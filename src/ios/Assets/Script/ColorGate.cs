// A gate across the road in the colour the ball turns to as it passes (BallController takes point.listColor[0]).
// A troll gate shows another colour: its point brings no colour switch, so the ball keeps its own.
using UnityEngine;

public class ColorGate : MonoBehaviour
{
    public CSplinePoint point;

    public void Init(bool isTrollGate, float currPosition)
    {
        transform.position = point.position;
        transform.rotation = point.rotation;

        // the whole width of the road, at the ball's height
        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        collider.isTrigger = true;
        collider.center = new Vector3(0, 1f, 0);
        collider.size = new Vector3(12f, 4f, 1f);

        Color color = point.listColor[0];
        if (isTrollGate)
        {
            for (int i = 0; i < GSetting.ListColor.Count; i++)
            {
                if (GSetting.ListColor[i] != color)
                {
                    color = GSetting.ListColor[i];
                    break;
                }
            }
        }
        transform.Find("Body").gameObject.GetComponent<Renderer>().materials[0].SetColor("_Color", color);
    }
}
