// The in-game camera's helper: keeps the ball's fake UV glow (BallController's "UVFake") on the ball, turned to face the camera.
using UnityEngine;

public class GameCam : MonoBehaviour
{
    public static GameCam Instance;

    void Awake()
    {
        Instance = this;
    }

    public void SetUVPos(Transform uvFake, Vector3 worldPos)
    {
        uvFake.position = worldPos;
        uvFake.rotation = transform.rotation;
    }
}
