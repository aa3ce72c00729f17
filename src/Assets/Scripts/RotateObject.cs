// Spins its object every frame about one of its own axes (the rolling ball, the ball previews).
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public AxisType axisType;
    public RotateType rotateType;
    public float rotateSpeed;

    void Update()
    {
        float angle = rotateSpeed * Time.deltaTime;
        if (rotateType == RotateType.RIGHT)
            angle = -angle;

        Vector3 euler = Vector3.zero;
        switch (axisType)
        {
            case AxisType.X:
                euler.x = angle;
                break;
            case AxisType.Y:
                euler.y = angle;
                break;
            case AxisType.Z:
                euler.z = angle;
                break;
        }
        transform.localRotation = transform.localRotation * Quaternion.Euler(euler);
    }
}
