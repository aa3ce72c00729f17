using System.Collections;
using UnityEngine;

// Shares a capture of the screen: the picture is written to the data folder and the share is counted through
// UISupport.OnShareScreenDone (the SHARE_SONG achievement).
public class ScreenShot : MonoBehaviour
{
    public static ScreenShot Instance;

    const string FileName = "screenshot.png";

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void ShareScreenshot(string subject, string text)
    {
        StartCoroutine(_ShareScreenshot(subject, text));
    }

    IEnumerator _ShareScreenshot(string subject, string text)
    {
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(FileName);
        Debug.Log("Share screenshot " + UISupport.GetPersistentPath() + FileName + ": " + subject + " - " + text);
        UISupport.Instance.OnShareScreenDone();
    }
}
