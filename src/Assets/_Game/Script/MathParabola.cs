// A point along a jump: a straight line from start to end, lifted by a parabola that peaks at height halfway.
using UnityEngine;

public static class MathParabola
{
    public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        Vector3 pos = Vector3.Lerp(start, end, t);
        pos.y += 4 * height * t * (1 - t);
        return pos;
    }
}
