/*
 * Runs one play session of a song-driven runner. Start loads the song, theme skybox, fog and
 * mystery-box roll. PrepareGamePlayDone places the camera from remote settings and shows the play
 * button. A press then calls Play, which starts the music and the run. While isPlaying is true,
 * FixedUpdate turns horizontal drag into ball movement and LateUpdate keeps the camera trailing
 * the ball. BallController, InfiniteRun, SuperpoweredSDK and EndGame are reached through their
 * static Instance fields. A failed or finished run goes through ShowEndGame to a continue popup or
 * the end screen, limited by the number of '|'-separated entries in the remote Continues string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evvezo.Data;
using UnityEngine.SceneManagement;
using System;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this only when it is still empty, so a second controller in the scene leaves
    /// the first one as Instance.
    /// </summary>
    public static GameController Instance;
    /// <summary>
    /// Gates drag handling in FixedUpdate and camera follow and progress in LateUpdate; set true by
    /// _Play and false by pause, continue, replay and every end path.
    /// </summary>
    public bool isPlaying;
    public BallController ball;
    bool isStartMoveBall;
    /// <summary>
    /// Screen x used as the drag origin; it moves outward while the ball is held at a lane edge, so
    /// reversing the finger moves the ball again at once.
    /// </summary>
    float mouseCenterX = 0;
    /// <summary>
    /// Screen x of the press itself; unlike mouseCenterX it stays fixed for the whole drag and
    /// feeds the edge adjustment.
    /// </summary>
    float mouseCenterXOriginal = 0;
    /// <summary>
    /// Ball local x at the moment of the press; the drag destination is measured from this value.
    /// </summary>
    float centerX;
    float destination;
    /// <summary>
    /// Continues used in this run; Replay zeroes it and every limit check compares it with the
    /// number of entries in the remote Continues string.
    /// </summary>
    int continuePlayCount;

    // GUI
    public Button btnPlay;
    public Button btnNextAction;
    public GameObject endlessMode;
    Image endlessModeBg;
    Text endlessModeLb;
    public GameObject progressBar;
    Image progressBarFill;
    public Image[] stars;
    public Text scoreLb;
    public bool isWin;
    int totalScore;
    int totalGold;
    /// <summary>
    /// Kept between 0 and 20 by AddScore; ContinuePlay and Replay clear it.
    /// </summary>
    public int combo;
    int comboMax;
    int misteryCount;
    int noteCount;
    /// <summary>
    /// Counts non-miss status calls so that only every fourth one shows a label.
    /// </summary>
    int countScoreStatus;
    public Text lbScoreStatus;
    /// <summary>
    /// Local y range the status label rises through in the first phase of _ShowScoreStatus.
    /// </summary>
    const float scoreStatusMin = 500f;
    const float scoreStatusMax = 650f;
    /// <summary>
    /// Set true each time this class opens EndGame.Instance; ResetValue clears it.
    /// </summary>
    public bool isShowEndGame = false;

    public GameObject objEndGameEffect_1;
    public GameObject objEndGameEffect_2;
    /// <summary>
    /// Three flags rolled once per scene in GenerateMisteryBox; misteryBoxBackup keeps that roll so
    /// Replay restores the same set rather than rolling again.
    /// </summary>
    public bool[] misteryBox;
    public bool[] misteryBoxBackup;
    /// <summary>
    /// Two flags built by GenerateNoteEvent and handed to InfiniteRun.
    /// </summary>
    public bool[] noteEvent;

    public Transform tutorialTrans;
    public Image sprTutorialBg;
    public Image sprTutorial;
    public Button btnGo;
    /// <summary>
    /// Makes the tutorial overlay load at most once per controller; isSendStartTutorial makes the
    /// tutorial-start event fire at most once.
    /// </summary>
    bool isLoadedTutorial;
    bool isSendStartTutorial;

    // Camera
    public Camera uiCamera;
    public Camera mainCamera;
    Vector3 mainCameraPos;

    // End game
    public Transform gateEndGame;
    public ParticleSystem gateEndGameEffect;
    public Image fadeEndGameEffect;
    /// <summary>
    /// Set in PrepareGamePlayDone; CameraEndGame moves the camera from the start value to the end
    /// value, which lies 35 units further out along the same direction.
    /// </summary>
    Vector3 startCameraPos;
    Vector3 endCameraPos;

    public Transform goldBar;
    public Transform misteryBar;
    public Transform noteBar;

    /// <summary>
    /// Multiplies the per-step ball move in FixedUpdate; separate from Unity's Time.timeScale.
    /// </summary>
    public float timeScale = 1f;
    public GameObject subTutorial;

    public GameObject objPause;
    public AniFade aniPause;
    public Button btnResume;
    /// <summary>
    /// Song position saved by ReleaseTouch and sought back to by Resume.
    /// </summary>
    float musicTimer;
    bool isShowTouchTip;
    // A press on a frame that runs no fixed step, kept for the next fixed step
    bool isMouseDown;
    /// <summary>
    /// Frame count of the latest FixedUpdate; Update compares it with the current frame to know
    /// whether a fixed step has already seen this frame's press.
    /// </summary>
    int fixedFrame;

    float cameraMoveSpeed = 0.01f; // Follow player

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Setup that has to be done before PrepareGamePlayDone shows the play button. It caches UI
    /// parts by child name and index, rolls the mystery boxes, picks the theme and sets the song
    /// path and volume.
    /// </summary>
    void Start()
    {
        Application.targetFrameRate = 60;
        Input.multiTouchEnabled = false;
        Resources.UnloadUnusedAssets();

        btnPlay.gameObject.SetActive(false);
        endlessModeBg = endlessMode.GetComponent<Image>();
        endlessModeLb = endlessMode.transform.GetChild(0).gameObject.GetComponent<Text>();
        endlessMode.SetActive(false);
        // Relies on the hierarchy: with no child named "fill", Find returns null and the
        // .gameObject access throws, stopping the rest of Start.
        progressBarFill = progressBar.transform.Find("fill").gameObject.GetComponent<Image>();
        progressBarFill.fillAmount = 0;
        // Replaces any array set in the inspector. The three stars are the first three children of
        // "stars" in order, and SetStarPosition depends on this length of 3.
        stars = new Image[3];
        stars[0] = progressBar.transform.Find("stars").GetChild(0).gameObject.GetComponent<Image>();
        stars[1] = progressBar.transform.Find("stars").GetChild(1).gameObject.GetComponent<Image>();
        stars[2] = progressBar.transform.Find("stars").GetChild(2).gameObject.GetComponent<Image>();
        // btnNextAction is shown only by ShowEndGame when endless mode is allowed; its click leads
        // to _ShowEndGame.
        btnNextAction.onClick.AddListener(_ShowEndGame);
        btnNextAction.gameObject.SetActive(false);

        // Rolled once per scene load; Replay copies misteryBoxBackup back instead of calling this
        // again.
        GenerateMisteryBox();
        Debug.Log("MisteryBox 1: " + misteryBox[0]);
        Debug.Log("MisteryBox 2: " + misteryBox[1]);
        Debug.Log("MisteryBox 3: " + misteryBox[2]);

        ResetObject();
        InfiniteRun.Instance.SetRoad(PlayerData.Instance.CurrRoad);

        if (GSetting.IsForScreenRecord)
        {
            RenderSettings.skybox = GameSupport.Instance.LoadSkybox(4);
        }
        else
        {
            // For songs priced in NOTE currency, the theme can come from the remote SongEvent
            // JSON. The entry whose "path" equals the song path supplies a "background" value,
            // which is used when it contains "theme_".
            if (GSetting.ListSong[GSetting.SelectedId].PriceType == Currency.NOTE)
            {
                JSONObject jsonObj = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
                for (int i = 0; i < jsonObj.Count; ++i)
                {
                    if (jsonObj[i].GetField("path").str == GSetting.ListSong[GSetting.SelectedId].Path)
                    {
                        string bg = jsonObj[i].GetField("background").str;
                        if (bg.Contains("theme_"))
                        {
                            // Removes every "theme_" and parses the rest, so "theme_3" gives Theme
                            // 3. A non-numeric remainder makes int.Parse throw. The loop does not
                            // break, so the last matching entry wins.
                            GSetting.ListSong[GSetting.SelectedId].Theme = int.Parse(bg.Replace("theme_", string.Empty));
                        }
                    }
                }
            }
            RenderSettings.skybox = GameSupport.Instance.LoadSkybox(GSetting.ListSong[GSetting.SelectedId].Theme);
        }

        // Passes the song path without ".mp3", for example "song.mp3" becomes "song".
        SongController.Instance.OnLoadResourceDone(GSetting.ListSong[GSetting.SelectedId].Path.Replace(".mp3", string.Empty));

        // Volume 0 -> 100
        SuperpoweredSDK.Instance.songVolume = GSetting.ListSong[GSetting.SelectedId].Volume / 100f;
        Debug.Log("Volume: " + GSetting.ListSong[GSetting.SelectedId].Volume);

        // Fog end distance comes from remote config as an integer.
        RenderSettings.fogEndDistance = RemoteCfg.GetInt(RemoteKey.FogEndDistance);

        btnGo.onClick.AddListener(BtnGo_Click);

        // Removes the pause object's own Image from aniPause's list after Init, so aniPause's fade
        // skips that background; ShowBgTouchTip fades it separately to 0.8 alpha. If the Image is
        // not in the list, IndexOf returns -1 and RemoveAt throws.
        aniPause.Init();
        int index = aniPause.listImage.IndexOf(objPause.GetComponent<Image>());
        aniPause.listImage.RemoveAt(index);
    }

    void Update()
    {
        // GetMouseButtonDown is true only on the frame of the press, and a frame can run no
        // FixedUpdate at all. Unity runs fixed steps before Update, so if fixedFrame already
        // equals this frame the press was seen; otherwise it is latched for the next fixed step.
        if (Input.GetMouseButtonDown(0) && fixedFrame != Time.frameCount)
        {
            isMouseDown = true;
        }
    }

    void FixedUpdate()
    {
        fixedFrame = Time.frameCount;
        if (isPlaying)
        {
            // On a first play with the remote touch tip enabled, lifting the finger mid-run pauses
            // through ReleaseTouch. Because that sets isPlaying false, this fires once per lift.
            if (RemoteCfg.GetBool(RemoteKey.ActiveTouchTip) && !Input.GetMouseButton(0)
                && GSetting.IsFirstPlay && !objPause.activeSelf && !EndGame.Instance.window.gameObject.activeSelf)
            {
                ReleaseTouch();
            }
            else
            {
                // A new press, whether seen now or latched by Update, resets the drag origin to
                // the finger and the ball's current x.
                if (Input.GetMouseButtonDown(0) || isMouseDown)
                {
                    mouseCenterX = Input.mousePosition.x;
                    mouseCenterXOriginal = mouseCenterX;
                    centerX = ball.transform.localPosition.x;
                }
                if (Input.GetMouseButton(0))
                {
                    // Maps finger travel to lane units as travel / Screen.width * FingerSpeed.
                    // Example: width 1080, FingerSpeed 10, finger 108 px right of origin gives
                    // destination = centerX + 1.
                    destination = centerX + (Input.mousePosition.x - mouseCenterX) * RemoteCfg.GetFloat(RemoteKey.FingerSpeed) / Screen.width;
                    // Moves a fraction of the remaining gap each fixed step, so the ball eases in.
                    // With FingerSensitivity 4 and timeScale 1, a gap of 1 moves 0.25, then
                    // 0.1875, and so on.
                    float step = timeScale * (destination - BallController.Instance.transform.localPosition.x)
                        / RemoteCfg.GetFloat(RemoteKey.FingerSensitivity);
                    Vector3 pos = BallController.Instance.transform.localPosition + Vector3.right * step;
                    // Offsets the original press x by pos.x − 4.75. When the ball is clamped, this
                    // replaces mouseCenterX only if it moves the origin outward (larger on the
                    // right edge, smaller on the left), which shifts later destinations.
                    float mouseX = mouseCenterXOriginal + pos.x - 4.75f;
                    if (pos.x > 4.75f)
                    {
                        if (mouseX > mouseCenterX)
                        {
                            mouseCenterX = mouseX;
                        }
                        // The ball's local x is kept within −4.75 to 4.75.
                        pos.x = 4.75f;
                    }
                    if (pos.x < -4.75f)
                    {
                        if (mouseX < mouseCenterX)
                        {
                            mouseCenterX = mouseX;
                        }
                        pos.x = -4.75f;
                    }
                    BallController.Instance.transform.localPosition = pos;
                }
            }
        }
        else
        {
            // While paused by the touch tip, touching again resumes play and reports
            // AnalyticHelper.WrongTouchPlay.
            if (RemoteCfg.GetBool(RemoteKey.ActiveTouchTip) && Input.GetMouseButton(0)
                && GSetting.IsFirstPlay && objPause.activeSelf && !EndGame.Instance.window.gameObject.activeSelf)
            {
                Resume();
                AnalyticHelper.WrongTouchPlay();
            }

            // Before the run starts, with the play button up and the tutorial hidden, any press
            // both records the drag origin and starts play, so the ball follows that same touch.
            if (btnPlay.gameObject.activeSelf && !tutorialTrans.gameObject.activeSelf)
            {
                if (Input.GetMouseButtonDown(0) || isMouseDown)
                {
                    mouseCenterX = Input.mousePosition.x;
                    mouseCenterXOriginal = mouseCenterX;
                    centerX = ball.transform.localPosition.x;
                    BtnPlay_Click();
                }
                // Send event tutorial start
                if (GSetting.IsFirstPlay && isLoadedTutorial && !isSendStartTutorial)
                {
                    isSendStartTutorial = true;
                    AnalyticHelper.Tutorial_Start();
                }
            }
        }

        // The end screen and the pause overlay are not shown together; the pause overlay is
        // hidden.
        if (EndGame.Instance.window.gameObject.activeSelf && objPause.activeSelf)
        {
            objPause.SetActive(false);
        }
        // Cleared at the end of every fixed step, so a latched press is used by one step at most.
        isMouseDown = false;
    }

    void LateUpdate()
    {
        if (isPlaying)
        {
            UpdateProgress();

            // Camera move
            Vector3 ballPos = BallController.Instance.transform.localPosition;
            if (Mathf.Approximately(Time.timeScale, 0))
                ballPos -= 4f * Vector3.forward;

            mainCameraPos = mainCamera.transform.localPosition;
            // The camera's x closes half of CameraFollowSpeed times the gap each frame. Example:
            // ball x 2, camera x 0, speed 0.5 gives a move of 0.5.
            float pos = (ballPos.x - mainCamera.transform.localPosition.x) * RemoteCfg.GetFloat(RemoteKey.CameraFollowSpeed);
            pos /= 2;
            mainCameraPos.x += pos;
            mainCamera.transform.SetLocalPosition(mainCameraPos);
        }
    }

    #region INIT
    /// <summary>
    /// Only OneLine mode forwards the three note lists; in other modes this call does nothing.
    /// </summary>
    public void PrepareGamePlay(List<NoteData> easy, List<NoteData> normal, List<NoteData> advance)
    {
        if (GSetting.LineMode == LineMode.OneLine)
        {
            InfiniteRun.Instance.StartGamePlay(easy, normal, advance);
        }
    }

    /// <summary>
    /// Finishes loading. It places and aims the camera from remote settings, shows the play button
    /// and refreshes progress. On a first play it starts the tutorial; otherwise it shows the
    /// sub-tutorial. Each call adds one to the PLAY_COUNT achievement.
    /// </summary>
    public void PrepareGamePlayDone()
    {
        // Update main camera
        if (GSetting.IsActiveCameraRadius)
        {
            // Radius mode takes the direction from the ball toward the world origin, tilts it by
            // CameraAngle about x and scales it to CameraDistance.
            startCameraPos = Quaternion.Euler(RemoteCfg.GetFloat(RemoteKey.CameraAngle), 0, 0) * (Vector3.zero - BallController.Instance.transform.position).normalized * RemoteCfg.GetFloat(RemoteKey.CameraDistance);
        }
        else
        {
            startCameraPos = new Vector3(RemoteCfg.GetFloat(RemoteKey.CameraPosX), RemoteCfg.GetFloat(RemoteKey.CameraPosY), RemoteCfg.GetFloat(RemoteKey.CameraPosZ));
        }
        endCameraPos = startCameraPos + startCameraPos.normalized * 35f;
        mainCamera.transform.SetLocalPosition(startCameraPos);
        if (GSetting.IsActiveCameraRadius)
        {
            // In radius mode the pitch is 10 degrees less than the angle used to place the camera.
            mainCamera.transform.SetRotation(new Vector3(RemoteCfg.GetFloat(RemoteKey.CameraAngle) - 10, 0, 0), Space.Self);
        }
        else
        {
            mainCamera.transform.SetRotation(new Vector3(RemoteCfg.GetFloat(RemoteKey.CameraRotX), 0, 0), Space.Self);
        }
        mainCamera.fieldOfView = RemoteCfg.GetInt(RemoteKey.CameraViewField);
        mainCameraPos = mainCamera.transform.localPosition;

        btnPlay.gameObject.SetActive(true);
        UpdateProgress();

        UISupport.Instance.LoadLevelDone();

        // After LoadLevelDone the camera x is forced to 0, so every run starts centred whatever
        // the remote position was.
        mainCameraPos = mainCamera.transform.localPosition;
        mainCameraPos.x = 0;
        mainCamera.transform.SetLocalPosition(mainCameraPos);

        // First-play tutorial: all three tutorial images start fully transparent and ShowTutorial
        // fades them in. subTutorial stays hidden until Go is pressed.
        if (GSetting.IsFirstPlay && !isLoadedTutorial)
        {
            isLoadedTutorial = true;
            isSendStartTutorial = false;
            tutorialTrans.SetLocalPosition(Vector3.zero);
            Color color = Color.white;
            color.a = 0;
            sprTutorialBg.color = color;
            sprTutorial.color = color;
            btnGo.gameObject.GetComponent<Image>().color = color;
            tutorialTrans.gameObject.SetActive(true);
            subTutorial.SetActive(false);
            ShowTutorial();
        }
        else
        {
            tutorialTrans.gameObject.SetActive(false);
            subTutorial.SetActive(true);
        }

        // Achievement play count
        AchievementData.SetInt(AchievementType.PLAY_COUNT, AchievementData.GetInt(AchievementType.PLAY_COUNT) + 1);
        GameCam.Instance.SetUVPos(BallController.Instance.tranUVFake,BallController.Instance.transform.position);
    }

    public void SetEndGamePoint(CSplinePoint point)
    {
        gateEndGame.gameObject.SetActive(true);
        // The end gate takes the spline point's world position and rotation.
        gateEndGame.transform.position = point.position;
        gateEndGame.transform.rotation = point.rotation;
    }

    public void PlayEndGameEffect()
    {
        gateEndGameEffect.Play();
    }
    #endregion
    #region RESET VALUE GAME
    /// <summary>
    /// Zeroes score, gold, mistery and note counts and the gold and mistery labels. combo and
    /// comboMax are not touched here; Replay clears them itself.
    /// </summary>
    public void ResetValue()
    {
        SetScore(0);
        totalGold = 0;
        misteryCount = 0;
        noteCount = 0;
        goldBar.Find("Value").gameObject.GetComponent<Text>().text = "0";
        misteryBar.Find("Value").gameObject.GetComponent<Text>().text = "0";
        isWin = false;
        isShowEndGame = false;
        // In release builds, God mode, which ShowEndTryMusicEvent turns on, is switched off on
        // every reset.
        if (GSetting.IsRelease && GSetting.IsGodMode)
        {
            GSetting.IsGodMode = false;
        }
    }

    public void ResetObject()
    {
        Debug.Log("ResetObject");
        fadeEndGameEffect.gameObject.SetActive(false);

        goldBar.gameObject.SetActive(false);
        misteryBar.gameObject.SetActive(false);
        noteBar.gameObject.SetActive(false);
        objEndGameEffect_1.SetActive(false);
        objEndGameEffect_2.SetActive(false);
    }
    #endregion
    #region CAMERA
    /// <summary>
    /// Pulls the camera out from startCameraPos to endCameraPos over timer seconds. Vector3.Lerp
    /// clamps t, so a last step past 1 still ends exactly at endCameraPos. A timer of 0 or less
    /// leaves the camera where it is.
    /// </summary>
    public void CameraEndGame(float timer)
    {
        StartCoroutine(_CameraEndGame(timer));
    }

    IEnumerator _CameraEndGame(float timer)
    {
        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                // Example: timer 2 at 60 fps adds about 0.0083 per frame, so the move takes about
                // 120 frames.
                t += Time.deltaTime / timer;
                Vector3 cameraPos = Vector3.Lerp(startCameraPos, endCameraPos, t);
                mainCamera.transform.SetLocalPosition(cameraPos);
                yield return null;
            }
        }
    }
    #endregion
    #region FADE
    public void FadeEndGame(float delay, float timer)
    {
        StartCoroutine(_FadeEndGame(delay, timer));
    }

    /// <summary>
    /// After delay, fades the overlay from clear to opaque white. Only then does it stop ball, road
    /// and music, set isShowEndGame and open EndGame, so the stop happens behind a fully covered
    /// screen.
    /// </summary>
    IEnumerator _FadeEndGame(float delay, float timer)
    {
        yield return new WaitForSeconds(delay);

        Color color = Color.white;
        color.a = 0;
        fadeEndGameEffect.color = color;
        fadeEndGameEffect.gameObject.SetActive(true);

        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color.a = Mathf.Lerp(0f, 1f, t);
                fadeEndGameEffect.color = color;
                yield return null;
            }
        }
        color.a = 1;
        fadeEndGameEffect.color = color;

        isPlaying = false;
        BallController.Instance.StopRun();
        if (InfiniteRun.Instance)
        {
            InfiniteRun.Instance.StopRun();
        }
        // Smooth stop is asked for only while the song is playing and audible.
        if (SuperpoweredSDK.Instance.IsPlaying() && SuperpoweredSDK.Instance.GetVolume() != 0)
        {
            SuperpoweredSDK.Instance.SmoothStop(0.5f);
        }

        isShowEndGame = true;
        EndGame.Instance.Init();
    }
    #endregion
    #region PLAY GAME
    /// <summary>
    /// Used both for the first start and by Resume. Achievement popups are blocked before music and
    /// run begin.
    /// </summary>
    public void Play()
    {
        AchievementData.Instance.SetCanShow(false);
        StartCoroutine(_Play());
    }

    IEnumerator _Play()
    {
        float delay = 0;
        SuperpoweredSDK.Instance.SmoothPlay(0.5f);

        // Even with delay 0, WaitForSeconds yields at least one frame, so isPlaying and the run
        // start the frame after the music starts.
        yield return new WaitForSeconds(delay);
        isPlaying = true;
        if (InfiniteRun.Instance)
        {
            InfiniteRun.Instance.StartRun();
        }
        BallController.Instance.Run();
    }

    /// <summary>
    /// Returns to a fresh run: clears combos, counters and continues, rewinds the song to 0 and
    /// restores the mystery boxes from the backup taken in GenerateMisteryBox. The ads count in
    /// EndGame is reset as well.
    /// </summary>
    public void Replay()
    {
        AchievementData.Instance.SetCanShow(false);
        isPlaying = false;

        combo = 0;
        comboMax = 0;
        ResetValue();
        ResetObject();
        continuePlayCount = 0;
        SuperpoweredSDK.Instance.SetPosition(0);

        misteryBox[0] = misteryBoxBackup[0];
        misteryBox[1] = misteryBoxBackup[1];
        misteryBox[2] = misteryBoxBackup[2];

        if (InfiniteRun.Instance)
        {
            InfiniteRun.Instance.Replay();
        }

        EndGame.Instance.SetAdsCount(0);
    }

    public void ContinuePlay()
    {
        isPlaying = false;
        combo = 0;
        continuePlayCount++;
        // The limit is the number of '|'-separated parts, so "a|b" gives 2. The first continue
        // makes the count 1 < 2 and continues; the second makes it 2 and opens the end screen. An
        // empty string still splits to 1 part.
        int continueCount = RemoteCfg.GetString(RemoteKey.Continues).Split('|').Length;
        if (continuePlayCount < continueCount)
        {
            if (InfiniteRun.Instance)
            {
                InfiniteRun.Instance.ContinuePlay();
            }

            // After a continue the camera x snaps back to 0, as at the start of a run.
            mainCameraPos = mainCamera.transform.localPosition;
            mainCameraPos.x = 0;
            mainCamera.transform.SetLocalPosition(mainCameraPos);
        }
        else
        {
            isShowEndGame = true;
            EndGame.Instance.Init();
        }
    }
    #endregion
    void BtnPlayAnimation()
    {
        Color color_1 = Color.white;
        Color color_2 = GSetting.Colors[0];
        StartCoroutine(_BtnPlayAnimation(color_1, color_2, .1f));
    }

    IEnumerator _BtnPlayAnimation(Color color_1, Color color_2, float timer)
    {
        Text text = btnPlay.transform.GetChild(0).gameObject.GetComponent<Text>();
        text.color = color_1;
        yield return new WaitForSeconds(timer);
        text.color = color_2;
        yield return new WaitForSeconds(timer);
        if (btnPlay.gameObject.activeSelf)
        {
            BtnPlayAnimation();
        }
    }

    public void OnEndSong()
    {
        Debug.Log("Win");
        // Only marks the win; stopping the run is left to ShowEndGame, which reads this flag.
        isWin = true;
    }

    /** SHOW END GAME */
    #region Show End Game
    public void ShowEndGame()
    {
        // Stops ball, road and music right away, then decides. With endless mode disabled, the
        // choice between continue popup and end screen is made after a delay; otherwise
        // btnNextAction is shown and _ShowEndGame decides on click.
        isPlaying = false;
        BallController.Instance.StopRun();

        if (InfiniteRun.Instance)
        {
            InfiniteRun.Instance.StopRun();
        }

        SuperpoweredSDK.Instance.SmoothStop(0.5f);

        if (GSetting.IsDisableEndlessMode)
        {
            if (!isWin)
            {
                if (!RemoteCfg.GetBool(RemoteKey.ActiveDirectContinue))
                {
                    // A loss on spline 0 always goes straight to the end screen.
                    int splineId = InfiniteRun.Instance.GetCurrSplineId();

                    // Endless mode disable
                    if (splineId == 0)
                    {
                        StartCoroutine(_ShowEndGameDelay());
                    }
                    // Endless mode active
                    else
                    {
                        int continueCount = RemoteCfg.GetString(RemoteKey.Continues).Split('|').Length;
                        // Uses equality. With 3 Continues entries, continuePlayCount 0 or 1 shows
                        // the continue popup and 2 shows the end screen.
                        if (continuePlayCount + 1 == continueCount)
                        {
                            StartCoroutine(_ShowEndGameDelay());
                        }
                        else
                        {
                            StartCoroutine(_ShowContinueDelay());
                        }
                    }
                }
                else
                {
                    // Direct-continue mode: a run shorter than MinTimeDirectContinue seconds of
                    // road time ends without a continue offer; otherwise the count check uses >=.
                    if (InfiniteRun.Instance.GetTimer() < RemoteCfg.GetFloat(RemoteKey.MinTimeDirectContinue))
                    {
                        StartCoroutine(_ShowEndGameDelay());
                    }
                    else
                    {
                        int continueCount = RemoteCfg.GetString(RemoteKey.Continues).Split('|').Length;
                        if (continuePlayCount + 1 >= continueCount)
                        {
                            StartCoroutine(_ShowEndGameDelay());
                        }
                        else
                        {
                            StartCoroutine(_ShowContinueDelay());
                        }
                    }
                }
            }
            else
            {
                StartCoroutine(_ShowEndGameDelay());
            }
        }
        else
        {
            btnNextAction.gameObject.SetActive(true);
        }
    }

    IEnumerator _ShowEndGameDelay()
    {
        // Waits 2 seconds, or 1 second in release builds, before opening EndGame.
        float delay = 2f;
        if (GSetting.IsRelease)
            delay = 1f;
        yield return new WaitForSeconds(delay);

        isShowEndGame = true;
        EndGame.Instance.Init();
    }

    IEnumerator _ShowContinueDelay()
    {
        float delay = 2f;
        if (GSetting.IsRelease)
            delay = 1f;
        yield return new WaitForSeconds(delay);
        UISupport.Instance.ShowPopup("ContinuePlay");
    }

    /// <summary>
    /// Click handler for btnNextAction. A loss on spline 0 ends at once. In every other case, win
    /// or loss, it offers the continue popup unless continuePlayCount + 1 equals the Continues
    /// entry count.
    /// </summary>
    public void _ShowEndGame()
    {
        btnNextAction.gameObject.SetActive(false);
        int continueCount = RemoteCfg.GetString(RemoteKey.Continues).Split('|').Length;

        if (!isWin)
        {
            int splineId = InfiniteRun.Instance.GetCurrSplineId();

            // Endless mode disable
            if (splineId == 0)
            {
                isShowEndGame = true;
                EndGame.Instance.Init();
            }
            // Endless mode active
            else
            {
                if (continuePlayCount + 1 == continueCount)
                {
                    isShowEndGame = true;
                    EndGame.Instance.Init();
                }
                else
                {
                    UISupport.Instance.ShowPopup("ContinuePlay");
                }
            }
        }
        else
        {
            if (continuePlayCount + 1 == continueCount)
            {
                isShowEndGame = true;
                EndGame.Instance.Init();
            }
            else
            {
                UISupport.Instance.ShowPopup("ContinuePlay");
            }
        }
    }
    #endregion

    public void UpdateProgress()
    {
        // Called each LateUpdate while playing and once in PrepareGamePlayDone; the fill amount is
        // whatever InfiniteRun.GetProgress returns.
        progressBarFill.fillAmount = InfiniteRun.Instance.GetProgress();
    }

    public void ShowEndlessMode()
    {
        // Label reads the localized ENDLESS_MODE and ROUND strings followed by the current speed
        // step.
        endlessModeLb.text = LocalizationManager.instance.GetString("ENDLESS_MODE") + " " + LocalizationManager.instance.GetString("ROUND") + " " + InfiniteRun.Instance.GetSpeedStep().ToString();
        StartCoroutine(_ShowEndlessMode(1f));
    }

    /// <summary>
    /// Fades background and label from 0 to 0.8 alpha over timer seconds, back to 0 over the same
    /// time, then hides the banner; 1 second each way when called from ShowEndlessMode.
    /// </summary>
    IEnumerator _ShowEndlessMode(float timer)
    {
        Color color_1 = endlessModeBg.color;
        color_1.a = 0;
        endlessModeBg.color = color_1;
        Color color_2 = endlessModeLb.color;
        color_2.a = 0;
        endlessModeLb.color = color_2;

        endlessMode.SetActive(true);

        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color_1.a = Mathf.Lerp(0f, 0.8f, t);
                endlessModeBg.color = color_1;
                color_2.a = Mathf.Lerp(0f, 0.8f, t);
                endlessModeLb.color = color_2;
                yield return null;
            }

            t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color_1.a = Mathf.Lerp(0.8f, 0f, t);
                endlessModeBg.color = color_1;
                color_2.a = Mathf.Lerp(0.8f, 0f, t);
                endlessModeLb.color = color_2;
                yield return null;
            }
        }

        endlessMode.SetActive(false);
    }

    /// <summary>
    /// Ignores ids outside the three stars. percent maps linearly to local y 0 to 430 along the
    /// bar, so 0.5 gives 215.
    /// </summary>
    public void SetStarPosition(int id, float percent)
    {
        if (id >= stars.Length || id < 0)
        {
            return;
        }

        Image star = stars[id];
        Vector3 pos = new Vector3(0, percent * 430, 0);
        star.transform.SetLocalPosition(pos);
    }

    #region End Game Mysic Event
    public void ShowEndTryMusicEvent()
    {
        // God mode is turned on before the 4-second music fade and the NoteEventTry popup;
        // ResetValue clears it again in release builds.
        GSetting.IsGodMode = true;
        SuperpoweredSDK.Instance.SmoothStop(4f);
        UISupport.Instance.ShowPopup("NoteEventTry");
    }
    #endregion
    #region Score
    public void SetScore(int value)
    {
        totalScore = value;
        scoreLb.text = totalScore.ToString();
    }

    /// <summary>
    /// Each hit raises combo by 1 up to 20 and adds the combo to the score. After 25 straight hits
    /// the score is 1+2+…+20 = 210, plus 5×20, which makes 310.
    /// </summary>
    public void AddScore(int value)
    {
        combo++;
        if (combo > 20) combo = 20;
        if (combo > comboMax)
        {
            comboMax = combo;
        }
        BallController.Instance.ShowScore(combo);
        // The int overload of Random.RandomRange excludes the upper bound, so the status id is 1
        // to 12 and never the Miss id 0.
        ShowScoreStatus(UnityEngine.Random.RandomRange(1, 13));
        totalScore = totalScore + combo;
        scoreLb.text = totalScore.ToString();
    }

    public int GetScore()
    {
        return totalScore;
    }

    /// <summary>
    /// Id 0 (Miss) always shows. Ids 1 to 12 show only on every fourth call, and nothing shows
    /// while recording for screen capture. Ids above 12 match no case and show nothing.
    /// </summary>
    public void ShowScoreStatus(int textId)
    {
        if (GSetting.IsForScreenRecord)
            return;

        if (textId != 0)
        {
            // The counter runs 1, 2, 3 and returns each time; the fourth call resets it to 0 and
            // shows the label.
            this.countScoreStatus++;
            if (this.countScoreStatus != 4)
            {
                return;
            }
            this.countScoreStatus = 0;
        }
        float timer = 0.3f;
        switch (textId)
        {
            case 0:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Miss");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 1:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Good");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 2:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Awesome");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 3:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Wonderful");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 4:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Marvellous");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 5:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Perfect");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 6:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Incredible");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 7:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Fantastic");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 8:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Amazing");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 9:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Outstanding");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 10:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Excellent");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 11:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Exciting");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
            case 12:
                lbScoreStatus.text = LocalizationManager.instance.GetString("Brilliant");
                StartCoroutine(_ShowScoreStatus(timer, Color.white));
                break;
        }
    }

    /// <summary>
    /// Three phases of timer seconds each: rise from 500 to 650 while scaling 0.7 to 1, settle to
    /// 600 while scaling to 0.8, then fade out. The label is finally parked at 600 with scale 0 and
    /// alpha 0.
    /// </summary>
    IEnumerator _ShowScoreStatus(float timer, Color color)
    {
        lbScoreStatus.transform.SetLocalPosition(new Vector3(0, scoreStatusMin));
        lbScoreStatus.transform.SetScale(.7f);
        color.a = 1;
        lbScoreStatus.color = color;
        float des = 600;

        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                lbScoreStatus.transform.SetLocalPosition(new Vector3(0, Mathf.Lerp(scoreStatusMin, scoreStatusMax, t)));
                lbScoreStatus.transform.SetScale(Mathf.Lerp(.7f, 1f, t));
                yield return null;
            }
            t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                lbScoreStatus.transform.SetLocalPosition(new Vector3(0, Mathf.Lerp(scoreStatusMax, des, t)));
                lbScoreStatus.transform.SetScale(Mathf.Lerp(1f, .8f, t));
                yield return null;
            }
            t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color.a = Mathf.Lerp(1f, 0f, t);
                lbScoreStatus.color = color;
                yield return null;
            }
        }
        lbScoreStatus.transform.SetLocalPosition(new Vector3(0, des));
        lbScoreStatus.transform.SetScale(0);
        color.a = 0;
        lbScoreStatus.color = color;
    }

    public int GetComboMax()
    {
        return comboMax;
    }
    #endregion
    #region Mistery
    public void AddMistery(int value)
    {
        // The count changes by any value, negative included; the fly-to-bar effect plays only for
        // positive amounts.
        misteryCount = misteryCount + value;
        if (value > 0)
        {
            FlatEffect.Instance.AddEffectInGame(misteryBar.localPosition, mainCamera.WorldToScreenPoint(BallController.Instance.transform.position), misteryBar, FlatEffectType.INGAME_MISTERY);
        }
    }

    public void AddNote()
    {
        noteCount = noteCount + 1;
        // Each note adds one to the NOTE_EVENT achievement as well as the run's note count.
        AchievementData.SetInt(AchievementType.NOTE_EVENT, AchievementData.GetInt(AchievementType.NOTE_EVENT) + 1);
        FlatEffect.Instance.AddEffectInGame(noteBar.localPosition, mainCamera.WorldToScreenPoint(BallController.Instance.transform.position), noteBar, FlatEffectType.INGAME_NOTE);
    }

    public int GetMistery()
    {
        return misteryCount;
    }

    public int GetNote()
    {
        return noteCount;
    }

    /// <summary>
    /// With delay 0 the check is immediate; otherwise it waits delay seconds. Either way the reward
    /// opens only if misteryCount is above 0 at the time of the check.
    /// </summary>
    public void CheckMisteryReward(float delay = 0)
    {
        Debug.Log("Mistery Count: " + misteryCount);
        if (delay == 0)
        {
            if (misteryCount > 0)
                MisteryBoxReward.Instance.Init();
        }
        else
        {
            StartCoroutine(_CheckMisteryReward(delay));
        }
    }

    IEnumerator _CheckMisteryReward(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (misteryCount > 0)
            MisteryBoxReward.Instance.Init();
    }

    /// <summary>
    /// Rolls boxes in order, limited by the song's MaxBox. With MaxBox 1, a win on box 1 skips
    /// boxes 2 and 3, and a loss on box 1 lets box 2 roll. A percent of 0 skips that roll.
    /// Non-release builds or the content tool force all three true, whatever MaxBox is.
    /// </summary>
    void GenerateMisteryBox()
    {
        misteryBox = new bool[3];
        misteryBox[0] = false;
        misteryBox[1] = false;
        misteryBox[2] = false;

        int boxesLeft = GSetting.ListSong[GSetting.SelectedId].MaxBox;

        // Remote: Chance open box
        if (boxesLeft >= 1)
        {
            if (GSetting.ListSong[GSetting.SelectedId].BoxPercent1 != 0)
            {
                bool value = UISupport.Instance.RandomByPercent(GSetting.ListSong[GSetting.SelectedId].BoxPercent1);
                if (value)
                {
                    misteryBox[0] = true;
                    boxesLeft--;
                }
            }

            // Remote: Chance open second box
            if (boxesLeft >= 1)
            {
                if (GSetting.ListSong[GSetting.SelectedId].BoxPercent2 != 0)
                {
                    bool value = UISupport.Instance.RandomByPercent(GSetting.ListSong[GSetting.SelectedId].BoxPercent2);
                    if (value)
                    {
                        misteryBox[1] = true;
                        boxesLeft--;
                    }

                }

                // Remote: Chance open third box
                if (boxesLeft >= 1)
                {
                    if (GSetting.ListSong[GSetting.SelectedId].BoxPercent3 != 0)
                    {
                        bool value = UISupport.Instance.RandomByPercent(GSetting.ListSong[GSetting.SelectedId].BoxPercent3);
                        if (value)
                        {
                            misteryBox[2] = true;
                        }
                    }
                }
            }
        }
        // Debug box from Content Tool
        if (!GSetting.IsRelease || GSetting.IsUseContentTool)
        {
            misteryBox[0] = true;
            misteryBox[1] = true;
            misteryBox[2] = true;
        }

        // Backup
        misteryBoxBackup = new bool[3];
        misteryBoxBackup[0] = misteryBox[0];
        misteryBoxBackup[1] = misteryBox[1];
        misteryBoxBackup[2] = misteryBox[2];
    }
    #endregion
    #region Gold
    public void AddGold(int amount)
    {
        // As with mistery, the total changes by any amount and the effect plays only for positive
        // amounts.
        totalGold = totalGold + amount;

        if (amount > 0)
        {
            FlatEffect.Instance.AddEffectInGame(goldBar.localPosition, mainCamera.WorldToScreenPoint(BallController.Instance.transform.position), goldBar, FlatEffectType.INGAME_GOLD);
        }
    }

    /// <summary>
    /// Moves the origin to the screen centre and scales so the screen height spans 30 units. On a
    /// 1920-pixel-tall screen, the top-centre point (540, 1920) on a 1080 width maps to (0, 15).
    /// </summary>
    Vector3 WorldToAnimationPos(Vector3 screenPos)
    {
        float ratio = 30 / (float)Screen.height;
        Vector3 tempPos = screenPos - new Vector3(Screen.width / 2f, Screen.height / 2f);
        return new Vector3(tempPos.x * ratio, tempPos.y * ratio);
    }

    Vector3 UIToAnimationPos(Vector3 screenPos)
    {
        // Divides by 64, so (128, 64) becomes (2, 1).
        float ratio = 1 / 64f;
        return new Vector3(screenPos.x * ratio, screenPos.y * ratio);
    }

    public int GetGold()
    {
        return totalGold;
    }
    #endregion
    #region Star
    /// <summary>
    /// Speed step −1 gives 0 stars, and any step above 0 gives 3. At step 0 a win gives 3;
    /// otherwise the road timer decides by spline windows 1 and 2, and a time in neither window
    /// gives 0.
    /// </summary>
    public int GetStar()
    {
        int star = 0;
        int speedStep = InfiniteRun.Instance.GetSpeedStep();
        if (speedStep == -1)
        {
            star = 0;
        }
        else if (speedStep == 0)
        {
            if (isWin)
            {
                star = 3;
            }
            else
            {
                // Window 1 includes its end time, while window 2 excludes both ends. With window 1
                // at 10 to 20 and window 2 at 20 to 30: timer 20 gives 1 star, 25 gives 2 and 5
                // gives 0.
                if (InfiniteRun.Instance.GetTimer() > InfiniteRun.Instance.ListSplineSettings[1].StartTime
                    && InfiniteRun.Instance.GetTimer() <= InfiniteRun.Instance.ListSplineSettings[1].EndTime)
                {
                    star = 1;
                }
                else if (InfiniteRun.Instance.GetTimer() > InfiniteRun.Instance.ListSplineSettings[2].StartTime
                    && InfiniteRun.Instance.GetTimer() < InfiniteRun.Instance.ListSplineSettings[2].EndTime)
                {
                    star = 2;
                }
            }
        }
        else if (speedStep > 0)
        {
            star = 3;
        }
        return star;
    }
    #endregion
    #region Continue
    public int GetContinueCount()
    {
        return continuePlayCount;
    }
    #endregion
    #region Tutorial
    /// <summary>
    /// Logs the tutorial, then fades in after 0.5 seconds over 0.5 seconds. The tutorial image and
    /// the Go button go to opaque white, and the background to black at 0.6 alpha.
    /// </summary>
    void ShowTutorial()
    {
        AnalyticHelper.Tutorial();
        StartCoroutine(_ShowTutorial(.5f, .5f));
    }
    IEnumerator _ShowTutorial(float timer, float delay)
    {
        yield return new WaitForSeconds(delay);
        Color color = Color.white;

        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color = Color.white;
                color.a = Mathf.Lerp(0f, 1f, t);
                sprTutorial.color = color;
                btnGo.gameObject.GetComponent<Image>().color = color;
                color = Color.black;
                color.a = Mathf.Lerp(0f, 0.6f, t);
                sprTutorialBg.color = color;
                yield return null;
            }
        }

        color = Color.white;
        color.a = 1;
        sprTutorial.color = color;
        btnGo.gameObject.GetComponent<Image>().color = color;
        color = Color.black;
        color.a = 0.6f;
        sprTutorialBg.color = color;
    }

    /// <summary>
    /// Reverses the fade over 0.5 seconds, then deactivates tutorialTrans. Only then does
    /// FixedUpdate accept a press as the start of play.
    /// </summary>
    void HideTutorial()
    {
        StartCoroutine(_HideTutorial(.5f));
    }
    IEnumerator _HideTutorial(float timer)
    {
        Color color = Color.white;

        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color = Color.white;
                color.a = Mathf.Lerp(1f, 0f, t);
                sprTutorial.color = color;
                btnGo.gameObject.GetComponent<Image>().color = color;
                color = Color.black;
                color.a = Mathf.Lerp(0.6f, 0f, t);
                sprTutorialBg.color = color;
                yield return null;
            }
        }

        color = Color.white;
        color.a = 0;
        sprTutorial.color = color;
        btnGo.gameObject.GetComponent<Image>().color = color;
        sprTutorialBg.color = color;
        tutorialTrans.gameObject.SetActive(false);
    }

    /// <summary>
    /// subTutorial shows at once while the overlay is still fading; presses during that half second
    /// do not start play, because tutorialTrans is still active.
    /// </summary>
    void BtnGo_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        HideTutorial();
        subTutorial.SetActive(true);
    }

    IEnumerator _StartTutorial()
    {
        yield return new WaitForSeconds(1f);
        BtnPlay_Click();
    }
    #endregion
    #region Button Click
    private void BtnPlay_Click()
    {
        // The button is hidden first, so the FixedUpdate check on btnPlay cannot start play a
        // second time.
        btnPlay.gameObject.SetActive(false);
        Play();
    }

    private void BtnContinuePlay_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        ContinuePlay();
    }
    #endregion

    /// <summary>
    /// State of the running shake: its coroutine, its target and the target's rotation before
    /// shaking, so a new shake can restore it.
    /// </summary>
    Coroutine shakeCoroutine;
    Transform shakeTransform;
    Quaternion shakeRotation;
    // Shake camera when get note, mistery, star
    public void Shake(Transform transform, float timer)
    {
        // A shake already running is stopped and its target put back to its saved rotation.
        // Without this, the new shake would record a tilted rotation as its original.
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
            shakeTransform.rotation = shakeRotation;
        }
        shakeTransform = transform;
        shakeRotation = transform.rotation;
        shakeCoroutine = StartCoroutine(_Shake(transform, timer));
    }
    /// <summary>
    /// Each frame for timer seconds, sets a random roll around z relative to the starting rotation,
    /// then restores it and clears the handle.
    /// </summary>
    IEnumerator _Shake(Transform transform, float timer)
    {
        float shakeRange = 20;
        Quaternion originalRotation = transform.rotation;
        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                // Random.value is in 0 to 1, so z falls between −10 and 10 degrees.
                float z = UnityEngine.Random.value * shakeRange - shakeRange / 2;
                transform.rotation = originalRotation * Quaternion.Euler(0f, 0f, z);
                yield return null;
            }
        }
        transform.rotation = originalRotation;
        shakeCoroutine = null;
    }

    // Event note
    public void GenerateNoteEvent()
    {
        Debug.Log("GenerateNoteEvent");

        // Both flags are true at 100 percent or in non-release builds, and both false at 0 percent
        // or when the note event is off. Otherwise each flag is rolled separately at NotePercent.
        noteEvent = new bool[2];
        if (GSetting.isEventNote)
        {
            if (GSetting.ListSong[GSetting.SelectedId].NotePercent == 100 || !GSetting.IsRelease)
            {
                Debug.Log("100% Note Percent");
                noteEvent[0] = true;
                noteEvent[1] = true;
            }
            else if (GSetting.ListSong[GSetting.SelectedId].NotePercent == 0)
            {
                noteEvent[0] = false;
                noteEvent[1] = false;
            }
            else
            {
                noteEvent[0] = UISupport.Instance.RandomByPercent(GSetting.ListSong[GSetting.SelectedId].NotePercent);
                noteEvent[1] = UISupport.Instance.RandomByPercent(GSetting.ListSong[GSetting.SelectedId].NotePercent);
            }
        }
        else
        {
            noteEvent[0] = false;
            noteEvent[1] = false;
        }
        InfiniteRun.Instance.GenerateNoteEvent(noteEvent);
    }

    #region PAUSE
    /// <summary>
    /// Pauses for the touch tip. It saves the song position, stops the music with no fade and stops
    /// the road. The overlay's images fade in over 0.75 seconds alongside its background.
    /// </summary>
    void ReleaseTouch()
    {
        isPlaying = false;
        musicTimer = SuperpoweredSDK.Instance.GetPosition();
        SuperpoweredSDK.Instance.SmoothStop(0f);
        InfiniteRun.Instance.StopRun();
        objPause.SetActive(true);
        aniPause.SetAlpha(0f);
        aniPause.Fade(0f, 1f, 0.75f);
        StartCoroutine(ShowBgTouchTip(0.75f));
        isShowTouchTip = true;
    }

    IEnumerator ShowBgTouchTip(float timer)
    {
        // The background fades to black at 0.8 alpha, matching the images' 0.75-second fade.
        Image touchTipBg = this.objPause.GetComponent<Image>();
        Color color = Color.black;
        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                color.a = Mathf.Lerp(0f, 0.8f, t);
                touchTipBg.color = color;
                yield return null;
            }
        }
        color.a = 0.8f;
        touchTipBg.color = color;
    }

    /// <summary>
    /// Hides the overlay and seeks the song back to the saved position; Play then restarts music
    /// and road and sets isPlaying again.
    /// </summary>
    void Resume()
    {
        isShowTouchTip = false;
        objPause.SetActive(false);
        SuperpoweredSDK.Instance.SetPosition(musicTimer);
        Play();
    }
    #endregion
    private void OnDestroy()
    {
        // Unloads assets no longer referenced once this controller goes away, as Start does on
        // entry.
        Resources.UnloadUnusedAssets();
    }
}
