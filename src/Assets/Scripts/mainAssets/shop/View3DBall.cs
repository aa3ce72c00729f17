// The 3D preview of a ball over the ball shop and the reward popup: its own camera, which draws the spinning ball and the circle under it.
using System.Collections;
using UnityEngine;

public class View3DBall : MonoBehaviour
{
    public static View3DBall Instance;

    public Camera camera;
    public GameObject circleAnimation;

    Transform stage;
    GameObject ball;

    void Awake()
    {
        Instance = this;
        stage = new GameObject("Stage").transform;
        stage.SetParent(transform);
        stage.SetLocalPosition(Vector3.zero);
        stage.gameObject.SetActive(false);
        camera.enabled = false;
    }

    // ballId counts from 1, as the shop items do
    public void LoadBall(int ballId)
    {
        if (ball != null)
        {
            Destroy(ball);
        }

        ball = Instantiate(PrefabSupport.Instance.ballPrefabs[ballId - 1], Vector3.zero, Quaternion.identity);
        ball.transform.SetParent(stage);
        ball.transform.SetRotation(new Vector3(30, 55, 0), Space.Self);
        ball.transform.SetLocalPosition(Vector3.zero);

        RotateObject rotateObject = ball.AddComponent<RotateObject>();
        rotateObject.rotateSpeed = 300;
        rotateObject.axisType = AxisType.X;
        rotateObject.rotateType = RotateType.LEFT;
    }

    public void Show3DBall(float delay = 0)
    {
        StopAllCoroutines();
        StartCoroutine(_Show3DBall(delay));
    }

    IEnumerator _Show3DBall(float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        stage.gameObject.SetActive(true);
        camera.enabled = true;
    }

    public void Hide3DBall()
    {
        StopAllCoroutines();
        stage.gameObject.SetActive(false);
        camera.enabled = false;
    }
}
