/*
 * Builds a music-driven runner road and spawns its obstacles as the song plays. StartGamePlay
 * groups the note lists of three difficulties into timed lines, takes the song length and end
 * distance from them, and cuts the song into up to three spline settings. SetupSpline then builds
 * ListSplines[0..2] one after another with their mesh generators. After the last one it creates
 * the obstacle points, colour palettes and start pose. FixedUpdate derives currPosition from a
 * timer and jumps between splines. LateUpdate spawns obstacles that come within range and ends the
 * song or starts a faster round. Most methods share currPosition, positionTimer, currSpeedStep,
 * loadedObstascleId and listObstasclePos.
 */
using Evvezo.Data;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy.Shapes;
using FluffyUnderware.DevTools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public partial class InfiniteRun : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only while still null, so the first instance to wake keeps the slot.
    /// </summary>
    public static InfiniteRun Instance;
    /// <summary>
    /// Indexed in step with ListSplineSettings: entry i is built from setting i. SetupSpline and
    /// GenerateNoteEvent index entries 0 to 2.
    /// </summary>
    public List<CurvySpline> ListSplines;
    /// <summary>
    /// Rebuilt by StartGamePlay. Start and end distances are global road distances, the same units
    /// as currPosition and the obstacle distances.
    /// </summary>
    public List<SplineSetting> ListSplineSettings;

    /// <summary>
    /// The spline that SetupSpline, addTrackCP, buildGenerator and advanceTrack are currently
    /// working on. It is set back to ListSplines[0] once all three are built.
    /// </summary>
    public CurvySpline TrackSpline;
    /// <summary>
    /// The spline the runner is on. SwitchSpline moves it forward, and PrepareData and
    /// InitNextRound reset it to ListSplines[0].
    /// </summary>
    public CurvySpline CurrSpline;
    public RunnerController Controller;

    /// <summary>
    /// Chosen by SetRoad and read by buildGenerator, so a road picked after the generators are
    /// built does not reach their meshes.
    /// </summary>
    Material RoadMaterial;
    #region Curvy path
    /// <summary>
    /// Largest random angle, in degrees, per added control point. addTrackCP feeds CurvationX into
    /// the yaw (y) rotation and CurvationY into the pitch (x) rotation. SetupSpline overwrites all
    /// three from the current setting.
    /// </summary>
    public float CurvationX = 10;
    public float CurvationY = 10;
    public float CurvationZ = 10;
    [Positive]
    public float CPStepSize = 20;
    [Positive]
    public int HeadCP = 3;
    [Positive]
    public int TailCP = 2;
    [Min(3)]
    public int Sections = 6;
    [Min(1)]
    [HideInInspector]
    public int SectionCPCount = 2;

    /// <summary>
    /// Timer wrapped around the control-point rework in advanceTrack.
    /// </summary>
    TimeMeasure timeSpline = new TimeMeasure(30);
    TimeMeasure timeCG = new TimeMeasure(1);
    /// <summary>
    /// StartGamePlay starts building splines only while this is 0.
    /// </summary>
    int mInitState = 0;
    /// <summary>
    /// Generators of the spline built most recently. Each SetupSpline call replaces the array, and
    /// advanceSections walks it round-robin through mCurrentGen.
    /// </summary>
    CurvyGenerator[] mGenerators;
    int mCurrentGen;
    float lastSectionEndV;
    /// <summary>
    /// Current heading of the track. Each added control point rotates it and steps CPStepSize along
    /// it.
    /// </summary>
    Vector3 mDir;
    #endregion
    #region Note and Ball management
    /// <summary>
    /// Raw notes for the easy chart. They supply the split markers, the song length and the easy
    /// obstacle lines.
    /// </summary>
    List<NoteData> dataNoteEasy;
    List<NoteData> dataNoteNormal;
    List<NoteData> dataNoteAdvance;

    /// <summary>
    /// Points where the lane count switches between 3 and 4, sorted by StartDistance.
    /// GenerateColorTrap uses them to set isFourBall on each obstacle.
    /// </summary>
    public List<SwitchLineNumber> listSwitchLineNumber;
    /// <summary>
    /// Colour palettes by stretch of road. Entry 0 starts at distance 0 and each COLOR_GATE adds
    /// one; a stretch runs from its Distance to the next entry's Distance.
    /// </summary>
    List<SwitchColor> listSwitchColor;
    /// <summary>
    /// Index in listObstasclePos of the last obstacle spawned; -1 means none yet. LoadColorTrap
    /// resumes at the next index, and continue logic rewinds it.
    /// </summary>
    int loadedObstascleId = -1;
    #endregion

    #region Game play
    /// <summary>
    /// Road units per second at speed step 0. Every note time becomes a distance as initPosition +
    /// time * speedDefault.
    /// </summary>
    public float speedDefault;
    const float viewDistance = 200f;
    /// <summary>
    /// Seconds of play in the current round. Time 0 of the song is placed at road distance
    /// initPosition.
    /// </summary>
    float positionTimer;
    /// <summary>
    /// Road distance that song time 0 maps to. With speedDefault 20, a note at 10 s sits at 50 +
    /// 200 = 250.
    /// </summary>
    const float initPosition = 50;
    /// <summary>
    /// Road distance of the latest grouped note line over all three difficulties. LateUpdate ends
    /// the song once currPosition reaches it.
    /// </summary>
    float endPosition = 0f;
    /// <summary>
    /// Global distance of the runner, computed from the timer rather than read from
    /// Controller.Position, which is local to the current spline.
    /// </summary>
    public float currPosition;
    const float bonusTimer = 7f;
    Transform obstascleParent;
    public GoldItem goldItemPrefab;
    public ColorGate colorGatePrefab;
    public WhiteGate whiteGatePrefab;
    public ColorBallTrap colorTrapPrefab;
    public StaticBall staticBallTrapPrefab;
    public MoveBall moveBallTrapPrefab;
    public MisteryBox misteryBoxPrefab;
    public BallExplore ballExplorePrefab;
    public List<GoldItem> allGoldItems;
    public List<ColorGate> allColorGates;
    public List<WhiteGate> allWhiteGates;
    public List<ColorBallTrap> allColorTraps;
    public List<StaticBall> allStaticBallTraps;
    public List<MoveBall> allMoveBallTraps;
    public List<MisteryBox> allMisteryBoxs;
    public List<BallExplore> allBallExplores;
    /// <summary>
    /// Round counter for endless mode. The speed and audio-rate multiplier is 1 + currSpeedStep *
    /// speedIncrease, so step 2 gives 1.4.
    /// </summary>
    int currSpeedStep = 0;
    public const float speedIncrease = 0.2f;
    
    int colorIndex;
    int generatorCount;
    List<CSplinePoint> listDiamondPos = new List<CSplinePoint>();

    /// <summary>
    /// Every obstacle point of the song, sorted by ascending distance once GenerateColorTrap has
    /// run.
    /// </summary>
    List<CSplinePoint> listObstasclePos = new List<CSplinePoint>();
    /// <summary>
    /// GSetting.Colors in random order. Entry 0 is the ball's colour at the start of each run.
    /// </summary>
    List<Color> listStartColor;
    List<Color> listCurrColor;
    float controllerSpeed;
    int totalCP;
    /// <summary>
    /// Head start, in road units, given after a continue back to the start of spline 1 or 2.
    /// </summary>
    const float continueBonusDistance = 15f;
    bool isCanGenerateNextSpeedStep = true;
    float pitchRate = 1f;
    public Material[] mats;
    public float colorSpeed = 2f;
    [SerializeField]
    Material[] roadMaterials;
    /// <summary>
    /// Full-screen image faded to black and back while InitNextRound resets the road between
    /// rounds.
    /// </summary>
    public Image roundSupport;
    /// <summary>
    /// Stops LateUpdate from starting NextRound again while a round change is under way.
    /// InitNextRound clears it as its last step.
    /// </summary>
    bool isPrepareRound;
    /// <summary>
    /// Score at the moment the runner left spline 0 (slot 0) and spline 1 (slot 1). ContinuePlay
    /// restores it when restarting from the next spline.
    /// </summary>
    int[] roadScores;
    /// <summary>
    /// Makes each spline switch happen once per round. InitNextRound and PrepareData clear both
    /// flags.
    /// </summary>
    bool[] isSetRoadScores;
    /// <summary>
    /// One string per distinct note time, in the form "time|index|index...", built by
    /// PrepareNoteData for each difficulty.
    /// </summary>
    List<string> dataTrapEasy;
    List<string> dataTrapNormal;
    List<string> dataTrapAdvance;
    #endregion

    #region Event
    List<GameObject> listNoteEvent = new List<GameObject>();
    public GameObject notePrefab;
    [HideInInspector]
    public List<GameObject> allNotes;
    /// <summary>
    /// Set before CheckMusicEventTry is called so the check does not repeat on later fixed steps.
    /// </summary>
    bool isCheckNoteEventTryDone;
    #endregion

    /// <summary>
    /// Creates the object pools and empty tracking lists that later spawns and Clear depend on, so
    /// it has to run before any gameplay call.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        // Every spawned obstacle and note object is parented under this child.
        obstascleParent = transform.Find("Obstascle");

        // Initial pool sizes per prefab. Spawn draws from these pools.
        goldItemPrefab.CreatePool(10);
        colorGatePrefab.CreatePool(3);
        whiteGatePrefab.CreatePool(3);
        colorTrapPrefab.CreatePool(5);
        staticBallTrapPrefab.CreatePool(5);
        moveBallTrapPrefab.CreatePool(5);
        misteryBoxPrefab.CreatePool(3);
        ballExplorePrefab.CreatePool(5);
        allGoldItems = new List<GoldItem>();
        allColorGates = new List<ColorGate>();
        allWhiteGates = new List<WhiteGate>();
        allColorTraps = new List<ColorBallTrap>();
        allStaticBallTraps = new List<StaticBall>();
        allMoveBallTraps = new List<MoveBall>();
        allMisteryBoxs = new List<MisteryBox>();
        allBallExplores = new List<BallExplore>();
        listObstasclePos = new List<CSplinePoint>();
        allNotes = new List<GameObject>();

        // Two slots: one per spline switch, 0 to 1 and 1 to 2.
        roadScores = new int[2];
        isSetRoadScores = new bool[2];
        isSetRoadScores[0] = false;
        isSetRoadScores[1] = false;
    }

    /// <summary>
    /// Position is driven by time: currPosition = initPosition + Speed * positionTimer. At Speed 20
    /// after 3 s that is 50 + 60 = 110.
    /// </summary>
    private void FixedUpdate()
    {
        if (GameController.Instance && GameController.Instance.isPlaying)
        {
            positionTimer += Time.fixedDeltaTime;
            currPosition = initPosition + Controller.Speed * positionTimer;

            // Crossing the end of setting 0 and then of setting 1 triggers the two jumps. The
            // else-if allows at most one switch per fixed step, and the flags keep each switch to
            // once per round.
            if (currPosition > ListSplineSettings[0].EndDistance && !isSetRoadScores[0])
            {

                isSetRoadScores[0] = true;
                roadScores[0] = GameController.Instance.GetScore();
                SwitchSpline();
            }
            else if (currPosition > ListSplineSettings[1].EndDistance && !isSetRoadScores[1])
            {
                isSetRoadScores[1] = true;
                roadScores[1] = GameController.Instance.GetScore();
                SwitchSpline();
            }
            // Event-note check fires once the runner is within one second of travel at default
            // speed (speedDefault * 1) before the end of the first spline.
            if(GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3 && !isCheckNoteEventTryDone)
            {
                
                if (currPosition >= ListSplineSettings[0].EndDistance - speedDefault * 1)
                {
                    isCheckNoteEventTryDone = true;
                    CheckMusicEventTry();
                }
                
            }
        }
    }

    /// <summary>
    /// Ends the song once currPosition reaches endPosition. Otherwise it spawns obstacles that have
    /// come within render distance.
    /// </summary>
    private void LateUpdate()
    {
        if (GameController.Instance && GameController.Instance.isPlaying)
        {
            if (currPosition >= endPosition && !isPrepareRound)
            {
                GameController.Instance.OnEndSong();
                // When endless mode is off the runner slows to a stop. When it is on,
                // isPrepareRound is set before NextRound so the round change starts only once.
                if (GSetting.IsDisableEndlessMode)
                {
                    EndRoad();
                }
                else
                {
                    isPrepareRound = true;
                    NextRound();
                }
            }
            else
            {
                LoadColorTrap();
            }
            // The tutorial counts as finished once the runner passes the end of the first spline,
            // and the flag is cleared so this reports once.
            if (GSetting.IsFirstPlay && currPosition > ListSplineSettings[0].EndDistance)
            {
                AnalyticHelper.Tutorial_Finish();//record Tutorial Finish event
                GSetting.IsFirstPlay = false;
            }
        }
    }

    void EndRoad()
    {
        StartCoroutine(_EndRoad());
    }

    /// <summary>
    /// Fades the audio over 2.5 s and moves the camera over 2.75 s. It then eases Controller.Speed
    /// linearly to 0 over 4 s, raising t by deltaTime / 4 each frame.
    /// </summary>
    IEnumerator _EndRoad()
    {
        SuperpoweredSDK.Instance.SmoothStop(2.5f);
        GameController.Instance.CameraEndGame(2.75f);
        float startSpeed = Controller.Speed;
        float endSpeed = 0f;
        float timer = 4f;
        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                Controller.Speed = Mathf.Lerp(startSpeed, endSpeed, t);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Needs the three note lists in time order. ResetValue and PrepareNoteData must run first
    /// because the song length and end distance come from the grouped lines they build.
    /// </summary>
    public void StartGamePlay(List<NoteData> easy, List<NoteData> normal, List<NoteData> advance)
    {
        this.dataNoteEasy = easy;
        this.dataNoteNormal = normal;
        this.dataNoteAdvance = advance;
        ResetValue();
        PrepareNoteData();
        // Field 0 of each grouped line is the time, written by PrepareNoteData with the same
        // float-to-string conversion that float.Parse reads back. The last easy line gives the
        // first estimate of song length.
        GSetting.SongLength = float.Parse(dataTrapEasy[dataTrapEasy.Count - 1].Split('|')[0]);
        // Example: SongLength 120 and speedDefault 20 give endPosition 120 * 20 + 50 = 2450.
        endPosition = GSetting.SongLength * speedDefault + initPosition;

        // Normal and advance may extend the song when their last note is later. Only these two
        // lookups sit in try blocks, so an empty normal or advance list is logged and skipped.
        try
        {
            float lastTimeNormal = float.Parse(dataTrapNormal[dataTrapNormal.Count - 1].Split('|')[0]);
            float endpositiontemp = lastTimeNormal * speedDefault + initPosition;
            if (endpositiontemp > endPosition)
            {
                GSetting.SongLength = lastTimeNormal;
                endPosition = endpositiontemp;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
        try
        {
            float lastTimeAdvance = float.Parse(dataTrapAdvance[dataTrapAdvance.Count - 1].Split('|')[0]);
            float endpositiontemp = lastTimeAdvance * speedDefault + initPosition;
            if (endpositiontemp > endPosition)
            {
                GSetting.SongLength = lastTimeAdvance;
                endPosition = endpositiontemp;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }


        ListSplineSettings = new List<SplineSetting>();
        // A split marker is an easy note with stringIndex 4 that comes first at its time. The
        // first marker ends setting 0; the second ends setting 1 and opens setting 2, and later
        // markers change nothing. With markers at 30 s and 70 s and a 120 s song, the settings are
        // [0, 29.5], [30.5, 69.5] and [70.5, 127]. The 1 s around each marker is the jump.
        int lastValueIndex = 0;
        for (int i = 0; i < dataNoteEasy.Count; i++)
        {
            if (dataNoteEasy[i].stringIndex == 4 && (i == 0 || !Mathf.Approximately(dataNoteEasy[i].timeAppear, dataNoteEasy[i - 1].timeAppear)))
            {
                if (ListSplineSettings.Count == 0)
                {
                    lastValueIndex = i;
                    CreateSplineSetting(0f, dataNoteEasy[i].timeAppear - 0.5f, speedDefault, 1f);
                    // Star markers on the progress bar sit at each marker's share of the song,
                    // with the last star at the end.
                    GameController.Instance.SetStarPosition(0, dataNoteEasy[i].timeAppear / GSetting.SongLength);
                }
                else if (ListSplineSettings.Count == 1)
                {
                    CreateSplineSetting(dataNoteEasy[lastValueIndex].timeAppear + 0.5f, dataNoteEasy[i].timeAppear - 0.5f, speedDefault, 1f);
                    CreateSplineSetting(dataNoteEasy[i].timeAppear + 0.5f, GSetting.SongLength + 7f, speedDefault, 0);
                    GameController.Instance.SetStarPosition(1, dataNoteEasy[i].timeAppear / GSetting.SongLength);
                    GameController.Instance.SetStarPosition(2, 1f);
                }
            }
        }

        Debug.Log("Setting Count: " + ListSplineSettings.Count);
        // Builds spline 0. SetupSpline then chains to splines 1 and 2 and finishes by generating
        // obstacles and the start pose.
        if (mInitState == 0)
        {
            StartCoroutine(SetupSpline(ListSplines[0]));
        }
    }

    #region Sefup spline
    /// <summary>
    /// Turns a time range into road geometry. Example at speed 20 for [0, 29.5]: length 590 + 50 =
    /// 640, 640 / 250 = 2, + 1 = 3, raised to the minimum of 7 control points. That gives a step of
    /// about 91.4, curvations scaled by 91.4 / 250 ≈ 0.366, TotalCP 8, and SectionCPCount round(7)
    /// / 3 + 1 = 3.
    /// </summary>
    void CreateSplineSetting(float startTime, float endTime, float speed, float jumpTime)
    {
        // songTime is road length for the range, not seconds. Only the first range adds the
        // initPosition lead-in.
        float songTime = (endTime - startTime) * speed;
        if (Mathf.Approximately(startTime, 0f))
        {
            songTime += initPosition;
        }
        int totalCP = (int)(songTime / 250f) + 1;
        if (totalCP < 7)
        {
            totalCP = 7;
        }
        SplineSetting setting = new SplineSetting();
        setting.StartTime = startTime;
        setting.EndTime = endTime;
        setting.JumpTime = jumpTime;

        // Spline 0 starts at global distance 0, so global distances map onto it directly. Later
        // settings start at their converted start time, for example 30.5 * 20 + 50 = 660.
        if (Mathf.Approximately(startTime, 0f))
        {
            setting.StartDistance = 0;
        }
        else
        {
            setting.StartDistance = startTime * speed + initPosition;
        }
        setting.EndDistance = endTime * speed + initPosition;
        // Curvation is scaled by step length over 250, so a shorter step bends the track
        // proportionally less per control point.
        setting.CPStepSize = songTime / totalCP;
        if (GSetting.IsActiveCurvyRemote)
        {
            setting.CurvationX = RemoteCfg.GetFloat(RemoteKey.CurvationX) * (setting.CPStepSize / 250f);
            setting.CurvationY = RemoteCfg.GetFloat(RemoteKey.CurvationY) * (setting.CPStepSize / 250f);
            setting.CurvationZ = RemoteCfg.GetFloat(RemoteKey.CurvationZ) * (setting.CPStepSize / 250f);
        }
        else
        {
            setting.CurvationX = 10 * (setting.CPStepSize / 250f);
            setting.CurvationY = 30 * (setting.CPStepSize / 250f);
            setting.CurvationZ = 10 * (setting.CPStepSize / 250f);
        }

        // No head or tail padding and three generator sections per spline. TotalCP is one more
        // than the computed count.
        setting.HeadCP = 0;
        setting.TailCP = 0;
        setting.TotalCP = totalCP + 1;
        setting.Sections = 3;
        setting.SectionCPCount = Mathf.RoundToInt(songTime / setting.CPStepSize) / setting.Sections + 1;
        ListSplineSettings.Add(setting);
    }
    #endregion

    #region Replay and Continue
    /// <summary>
    /// Restarts from the top using the splines and obstacle list already built. Clear recycles
    /// spawned objects, ResetValue resets timer and speed, and PrepareData puts the runner back at
    /// initPosition.
    /// </summary>
    public void Replay()
    {

        Clear();
        ResetValue();
        BallController.Instance.Revive(false);
        PrepareData();
    }

    /// <summary>
    /// Two resume modes chosen by remote config. The default restarts from the start of the current
    /// spline with a small head start; ActiveDirectContinue resumes half a second before where the
    /// run stopped.
    /// </summary>
    public void ContinuePlay()
    {
        BallController.Instance.Revive(true);
        BallController.Instance.transform.SetLocalPosition(new Vector3(0, 1, 0));
        // Taken before anything moves, because CurrSpline decides which setting and spline are
        // used below.
        int currentId = ListSplines.IndexOf(CurrSpline);
        // Keeps the note-event objects; only pooled obstacles are recycled.
        Clear(false);
        if (!RemoteCfg.GetBool(RemoteKey.ActiveDirectContinue))
        {
            // Clearing the switched flags lets the colour loop below pick the palette again from
            // scratch.
            for (int i = 0; i < listSwitchColor.Count; i++)
            {
                listSwitchColor[i].isSwitched = false;
            }
            // On the first spline the continue is a full restart at initPosition with song time 0
            // and the starting colour.
            if (currentId == 0)
            {
                positionTimer = 0;
                currPosition = initPosition;
                loadedObstascleId = -1;
                Controller.Position = initPosition;
                CSplinePoint startPointPos = GetCSplinePoint(false, currPosition, 0);
                Controller.transform.position = startPointPos.position;
                Controller.transform.rotation = startPointPos.rotation;
                SuperpoweredSDK.Instance.SetPosition(0, false);
                BallController.Instance.SetColor(listStartColor[0]);
            }
            else
            {

                // Head start as time. Example: 15 / 24 = 0.625 s at Speed 24.
                float bonusTime = continueBonusDistance / Controller.Speed;
                // StartTime is song seconds, and dividing by the speed multiplier gives round
                // seconds because the road and audio both run faster. With StartTime 30.5 at step
                // 1: 30.5 / 1.2 + 0.625. Multiplied back by Speed (speedDefault * 1.2) this puts
                // currPosition at the setting's start distance plus 15.
                positionTimer = ListSplineSettings[currentId].StartTime / (1 + speedIncrease * currSpeedStep) + bonusTime;
                currPosition = initPosition + Controller.Speed * positionTimer;
                for (int i = 0; i < listObstasclePos.Count; i++)
                {
                    // Finds the obstacle pair that straddles the spline start and marks the
                    // earlier one as loaded, so spawning resumes with the first obstacle on this
                    // spline. If no pair straddles it, loadedObstascleId keeps its previous value.
                    if (i < listObstasclePos.Count - 1 && listObstasclePos[i].distance <= ListSplineSettings[currentId].StartDistance && listObstasclePos[i + 1].distance >= ListSplineSettings[currentId].StartDistance)
                    {
                        loadedObstascleId = i;
                        break;
                    }
                }

                // Controller.Position is local to the current spline, which starts at distance 0,
                // so only the head start is used here.
                Controller.Position = bonusTime * Controller.Speed;
                Vector3 point = ListSplines[currentId].InterpolateByDistance(Controller.Position);
                float tf = ListSplines[currentId].GetNearestPointTF(point);
                Quaternion rotation = ListSplines[currentId].GetOrientationFast(tf);
                Controller.transform.position = point;
                Controller.transform.rotation = rotation;

                // Round time times the multiplier is song time, so the audio lines up with
                // currPosition.
                SuperpoweredSDK.Instance.SetPosition(positionTimer * (1 + speedIncrease * currSpeedStep), false);

                // Entry 0 is the start palette, so the search begins at 1. The ball takes
                // Colors[0] of the palette whose stretch contains currPosition; if no later
                // stretch matches, the ball keeps its current colour.
                if (listSwitchColor.Count >= 1)
                {
                    for (int i = 1; i < listSwitchColor.Count; i++)
                    {
                        if (!listSwitchColor[i].isSwitched)
                        {
                            if (i != listSwitchColor.Count - 1)
                            {
                                if (currPosition >= listSwitchColor[i].Distance && currPosition < listSwitchColor[i + 1].Distance)
                                {
                                    if (BallController.Instance.currColor != listSwitchColor[i].Colors[0])
                                    {
                                        listSwitchColor[i].isSwitched = true;
                                        BallController.Instance.SetColor(listSwitchColor[i].Colors[0]);
                                    }

                                }
                            }
                            else
                            {
                                if (currPosition >= listSwitchColor[i].Distance)
                                {
                                    if (BallController.Instance.currColor != listSwitchColor[i].Colors[0])
                                    {
                                        listSwitchColor[i].isSwitched = true;
                                        BallController.Instance.SetColor(listSwitchColor[i].Colors[0]);
                                    }
                                }
                            }
                        }
                    }
                }
                // Restores the score held when the runner first left the previous spline: spline 1
                // takes roadScores[0] and spline 2 takes roadScores[1].
                if (currentId == 1)
                {
                    Debug.Log("Set Score " + roadScores[0]);
                    GameController.Instance.SetScore(roadScores[0]);
                }
                else if (currentId == 2)
                {
                    Debug.Log("Set Score " + roadScores[1]);
                    GameController.Instance.SetScore(roadScores[1]);
                }
            }
            // Spawns from the restored index onward, within render distance of the new
            // currPosition.
            LoadColorTrap();
        }
        else
        {
            // Global distance where the run stopped, as local spline distance plus the spline's
            // start. Backing off 0.5 * speedDefault is half a second at default speed. Example:
            // local 300 on a spline starting at 660 with speedDefault 20 gives currPos 960 and
            // currPosition 950.
            float currPos = Controller.Position + ListSplineSettings[currentId].StartDistance;
            currPosition = currPos - 0.5f * speedDefault;
            // Within half a second of the start of spline 1 or 2, the back-off shrinks to
            // speedIncrease * speedDefault (4 units at speed 20).
            if(currPosition >= ListSplineSettings[1].StartDistance - 0.5f * speedDefault && currPosition <= ListSplineSettings[1].StartDistance + 0.5f * speedDefault)
            {
                currPosition = currPos - speedIncrease * speedDefault;
            }
            else if (currPosition >= ListSplineSettings[2].StartDistance - 0.5f * speedDefault && currPosition <= ListSplineSettings[2].StartDistance + 0.5f * speedDefault)
            {
                currPosition = currPos - speedIncrease * speedDefault;
            }
            
            Controller.Position = currPosition - ListSplineSettings[currentId].StartDistance;
            Vector3 point = ListSplines[currentId].InterpolateByDistance(Controller.Position);
            float tf = ListSplines[currentId].GetNearestPointTF(point);
            Quaternion rotation = ListSplines[currentId].GetOrientationFast(tf);
            Controller.transform.position = point;
            Controller.transform.rotation = rotation;
            // Inverts currPosition = initPosition + Speed * positionTimer, where Speed is
            // speedDefault times the multiplier. Example: (950 - 50) / 20 / 1.2 = 37.5 s of round
            // time, and audio is set to 37.5 * 1.2 = 45 s.
            positionTimer = (currPosition - initPosition) / speedDefault / (1 + speedIncrease * currSpeedStep);
            SuperpoweredSDK.Instance.SetPosition(positionTimer * (1 + speedIncrease * currSpeedStep), false);

            float tempPos = currPosition;
            // The first obstacle within 5 units of where the run stopped becomes the next to
            // spawn, so it is placed again. If none is that close, the loaded index is left as it
            // was.
            for (int i = 0; i < listObstasclePos.Count; i++)
            {
                if (listObstasclePos[i].distance >= currPos - 5f && listObstasclePos[i].distance <= currPos + 5f)
                {
                    loadedObstascleId = i - 1;
                    break;
                }
            }
            LoadColorTrap();
            currPosition = tempPos;
        }

        // Refreshes the progress display, then signals that gameplay is ready.
        GameController.Instance.UpdateProgress();
        GameController.Instance.PrepareGamePlayDone();
    }

    public int GetSpeedStep()
    {
        return currSpeedStep;
    }
    #endregion

    #region Infinite Mode
    /// <summary>
    /// Stops play and the runner before the round-change coroutine takes over the screen.
    /// </summary>
    void NextRound()
    {
        GameController.Instance.isPlaying = false;
        StopRun();
        StartCoroutine(InitNextRound());
    }

    /// <summary>
    /// Fades to black over 0.5 s, raises the speed step and resets the road while the screen is
    /// black. It then holds for 2 s, fades back over 0.5 s, and restarts audio at the matching
    /// rate. The obstacle list is reused: its distances were computed at speedDefault, but road
    /// speed and audio rate rise by the same factor, so notes and obstacles stay in sync.
    /// </summary>
    IEnumerator InitNextRound()
    {
        isSetRoadScores[0] = false;
        isSetRoadScores[1] = false;
        float timer = .5f;
        roundSupport.gameObject.SetActive(true);
        currSpeedStep++;
        // Example: step 1 gives speedDefault * 1.2.
        Controller.Speed = speedDefault * (1 + currSpeedStep * speedIncrease);
        float t = 0;
        Color tempColor = Color.black;
        tempColor.a = 0;
        roundSupport.color = tempColor;
        while (t < 1.0f)
        {
            t += Time.deltaTime / timer;
            tempColor.a = Mathf.Lerp(0, 1, t);
            roundSupport.color = tempColor;
            yield return null;
        }
        // Reset happens under full black so the jump back to spline 0 is hidden.
        GameController.Instance.ResetObject();
        GameController.Instance.ShowEndlessMode();
        Clear();
        for (int i = 0; i < listSwitchColor.Count; i++)
        {
            listSwitchColor[i].isSwitched = false;
        }
        currPosition = initPosition;
        positionTimer = 0;
        loadedObstascleId = -1;
        CurrSpline = ListSplines[0];
        Controller.Spline = CurrSpline;
        Controller.Position = initPosition;
        CSplinePoint initPos = GetCSplinePoint(false, initPosition, 0);
        Controller.transform.position = initPos.position;
        Controller.transform.rotation = initPos.rotation;
        BallController.Instance.transform.SetLocalPosition(new Vector3(0, 1, 0));
        BallController.Instance.SetColor(listStartColor[0]);
        LoadColorTrap();
        yield return new WaitForSeconds(2f);
        t = 0;
        while (t < 1.0f)
        {
            t += Time.deltaTime / timer;
            tempColor.a = Mathf.Lerp(1, 0, t);
            roundSupport.color = tempColor;
            yield return null;
        }
        roundSupport.gameObject.SetActive(false);
        // Audio rate uses the same multiplier as the road speed, and playback restarts from song
        // time 0 to match positionTimer 0.
        SuperpoweredSDK.Instance.SetSpeed(1 + currSpeedStep * speedIncrease);
        SuperpoweredSDK.Instance.SetPosition(0, true);
        GameController.Instance.Play();
        // Cleared last so LateUpdate cannot start another round change before this one finishes.
        isPrepareRound = false;
    }

    #endregion

    #region Prepare Data
    /// <summary>
    /// Back to round 0: timer 0, nothing spawned, default speed and normal audio rate. currPosition
    /// is set later by PrepareData.
    /// </summary>
    void ResetValue()
    {
        positionTimer = 0;
        loadedObstascleId = -1;
        Controller.Speed = speedDefault;
        currSpeedStep = 0;
        SuperpoweredSDK.Instance.SetSpeed(1);
    }

    /// <summary>
    /// Hands every tracked pooled obstacle back through Recycle and empties each list. Note objects
    /// are destroyed instead, and only when isClearNote is true, because they were created with
    /// Instantiate.
    /// </summary>
    public void Clear(bool isClearNote = true)
    {
        for (int i = 0; i < allColorGates.Count; i++)
        {
            allColorGates[i].Recycle();
        }
        allColorGates.Clear();

        for (int i = 0; i < allColorTraps.Count; i++)
        {
            allColorTraps[i].Recycle();
        }
        allColorTraps.Clear();
        for (int i = 0; i < allStaticBallTraps.Count; i++)
        {
            allStaticBallTraps[i].Recycle();
        }
        allStaticBallTraps.Clear();
        for (int i = 0; i < allMoveBallTraps.Count; i++)
        {
            allMoveBallTraps[i].Recycle();
        }
        allMoveBallTraps.Clear();
        for (int i = 0; i < allGoldItems.Count; i++)
        {
            allGoldItems[i].Recycle();
        }
        allGoldItems.Clear();
        for (int i = 0; i < allMisteryBoxs.Count; i++)
        {
            allMisteryBoxs[i].Recycle();
        }
        allMisteryBoxs.Clear();
        for (int i = 0; i < allBallExplores.Count; i++)
        {
            allBallExplores[i].Recycle();
        }
        allBallExplores.Clear();
        for (int i = 0; i < allWhiteGates.Count; i++)
        {
            allWhiteGates[i].Recycle();
        }
        allWhiteGates.Clear();
        if (isClearNote)
        {
            for (int i = 0; i < allNotes.Count; i++)
            {
                Destroy(allNotes[i]);
            }
            allNotes.Clear();
        }
    }
    #endregion

    #region Run
    public void StartRun()
    {
        Controller.Play();
    }

    public void StopRun()
    {
        Controller.Stop();
    }
    #endregion

    #region Get Set

    /// <summary>
    /// Before any endless round the value is round time times the multiplier (1 at step 0) over
    /// SongLength, for example 30 / 120 = 0.25. From the first extra round on it is fixed at 1.
    /// </summary>
    public float GetProgress()
    {
        float progress = 0;
        if (currSpeedStep > 0)
        {
            progress = 1;
        }
        else
        {
            progress = positionTimer / GSetting.SongLength * (1 + currSpeedStep * speedIncrease);
        }
        return progress;
    }

    /// <summary>
    /// roadId is 1-based and clamped into 1..Count, so 0 or less picks the first material and
    /// anything over Count picks the last.
    /// </summary>
    public void SetRoad(int roadId)
    {
        if (roadId > PrefabSupport.Instance.roadMaterials.Count)
        {
            roadId = PrefabSupport.Instance.roadMaterials.Count;
        }
        if (roadId <= 0)
        {
            roadId = 1;
        }
        RoadMaterial = PrefabSupport.Instance.roadMaterials[roadId - 1];
    }
    #endregion

    #region Obstascle
    /// <summary>
    /// Sets the start state on spline 0 at initPosition with the first start colour and spawns the
    /// first obstacles; loadedObstascleId must already be -1. It ends by placing note events and
    /// signalling ready, and does nothing without a GameController.
    /// </summary>
    void PrepareData()
    {

        if (GameController.Instance)
        {
            Debug.Log("initPos: " + initPosition);
            currPosition = initPosition;
            CurrSpline = ListSplines[0];
            Controller.Spline = CurrSpline;
            Controller.Position = initPosition;
            CSplinePoint startPointPos = GetCSplinePoint(false, initPosition, 0);
            Controller.transform.position = startPointPos.position;
            Controller.transform.rotation = startPointPos.rotation;
            BallController.Instance.transform.SetLocalPosition(new Vector3(0, 1, 0));
            BallController.Instance.SetColor(listStartColor[0]);
            LoadColorTrap();
            isSetRoadScores[0] = false;
            isSetRoadScores[1] = false;

            for (int i = 0; i < listSwitchColor.Count; i++)
            {
                listSwitchColor[i].isSwitched = false;
            }

            GameController.Instance.GenerateNoteEvent();
            GameController.Instance.PrepareGamePlayDone();
        }
    }

    /// <summary>
    /// Restarts the audio from song time 0 at the current step's rate with a 0.5 s smooth start.
    /// </summary>
    void NextStep()
    {
        SuperpoweredSDK.Instance.SetSpeed(1 + currSpeedStep * speedIncrease);
        SuperpoweredSDK.Instance.SetPosition(0, true);
        SuperpoweredSDK.Instance.SmoothPlay(.5f);
    }

    /// <summary>
    /// Resets to speed step 0 and builds the obstacle list. SetupSpline calls it once all splines
    /// exist.
    /// </summary>
    void GenerateSpeedStep()
    {
        Debug.Log("GenerateSpeedStep");
        currSpeedStep = 0;
        GenerateColorTrap();
    }
    #endregion

    #region Colorful things
    public float GetTimer()
    {
        return positionTimer;
    }

    /// <summary>
    /// Groups consecutive notes with about the same timeAppear into one line, "time|index|index".
    /// Example: (10, 0), (10, 4), (12.5, 2) becomes "10|0|4" and "12.5|2". Indices keep their
    /// note-list order, which GenerateColorTrap depends on.
    /// </summary>
    private void PrepareNoteData()
    {
        // Emptied here because GenerateColorTrap only appends to it.
        listObstasclePos.Clear();
        string lineContent = string.Empty;
        float timerRecord = 0;
        dataTrapEasy = new List<string>();
        for (int i = 0; i < dataNoteEasy.Count; i++)
        {
            if (i == 0)
            {
                lineContent = dataNoteEasy[i].timeAppear + "|";
                lineContent += dataNoteEasy[i].stringIndex.ToString();
                timerRecord = dataNoteEasy[i].timeAppear;
            }
            else
            {
                // Equality is tested against the first note of the current group, so only
                // consecutive notes at the same time share a line.
                if (Mathf.Approximately(dataNoteEasy[i].timeAppear, timerRecord))
                {
                    lineContent += "|" + dataNoteEasy[i].stringIndex.ToString();
                }
                else
                {
                    dataTrapEasy.Add(lineContent);
                    lineContent = dataNoteEasy[i].timeAppear + "|";
                    lineContent += dataNoteEasy[i].stringIndex.ToString();
                    timerRecord = dataNoteEasy[i].timeAppear;
                }
                // The last line is flushed here; without this the final group would never be
                // added.
                if (i == dataNoteEasy.Count - 1)
                {
                    dataTrapEasy.Add(lineContent);
                }
            }
        }

        dataTrapNormal = new List<string>();
        for (int i = 0; i < dataNoteNormal.Count; i++)
        {
            if (i == 0)
            {
                lineContent = dataNoteNormal[i].timeAppear + "|";
                lineContent += dataNoteNormal[i].stringIndex.ToString();
                timerRecord = dataNoteNormal[i].timeAppear;
            }
            else
            {
                if (Mathf.Approximately(dataNoteNormal[i].timeAppear, timerRecord))
                {
                    lineContent += "|" + dataNoteNormal[i].stringIndex.ToString();
                }
                else
                {
                    dataTrapNormal.Add(lineContent);
                    lineContent = dataNoteNormal[i].timeAppear + "|";
                    lineContent += dataNoteNormal[i].stringIndex.ToString();
                    timerRecord = dataNoteNormal[i].timeAppear;
                }
                if (i == dataNoteNormal.Count - 1)
                {
                    dataTrapNormal.Add(lineContent);
                }
            }
        }

        dataTrapAdvance = new List<string>();
        for (int i = 0; i < dataNoteAdvance.Count; i++)
        {
            if (i == 0)
            {
                lineContent = dataNoteAdvance[i].timeAppear + "|";
                lineContent += dataNoteAdvance[i].stringIndex.ToString();
                timerRecord = dataNoteAdvance[i].timeAppear;
            }
            else
            {
                if (Mathf.Approximately(dataNoteAdvance[i].timeAppear, timerRecord))
                {
                    lineContent += "|" + dataNoteAdvance[i].stringIndex.ToString();
                }
                else
                {
                    dataTrapAdvance.Add(lineContent);
                    lineContent = dataNoteAdvance[i].timeAppear + "|";
                    lineContent += dataNoteAdvance[i].stringIndex.ToString();
                    timerRecord = dataNoteAdvance[i].timeAppear;
                }
                if (i == dataNoteAdvance.Count - 1)
                {
                    dataTrapAdvance.Add(lineContent);
                }
            }
        }
    }

    /// <summary>
    /// Reads each grouped line by how many indices it holds. Easy: one lane 0-3 is THREE_BALL, lane
    /// plus 4 is GOLD, 0,1,2 is a white or colour gate, 0,1,2,3 is TROLL_GATE. Normal gives fake
    /// balls. Advance gives real balls, mystery boxes and lane-count switches. Lines matching none
    /// of these add nothing, including the lone 4 split markers.
    /// </summary>
    private void GenerateColorTrap()
    {
        //Easy create trap
        for (int j = 0; j < dataTrapEasy.Count; j++)
        {
            string[] line = dataTrapEasy[j].Split('|');
            float timeAppear = float.Parse(line[0]);
            CSplinePoint point = new CSplinePoint();
            // Distance uses speedDefault whatever the round's speed, so one list serves every
            // round.
            point.distance = initPosition + timeAppear * speedDefault;
            point.timeAppear = timeAppear;
            if (line.Length == 2)
            {
                int value = int.Parse(line[1]);
                point.line = value;
                if (value == 0 || value == 1 || value == 2 || value == 3)
                {
                    point.obstascleType = ObstascleType.THREE_BALL;
                    listObstasclePos.Add(point);
                }
            }
            else if (line.Length == 3)
            {
                int value = int.Parse(line[1]);
                int value2 = int.Parse(line[2]);
                if (value == 0 || value == 1 || value == 2 || value == 3)
                {
                    if (value2 == 4)
                    {
                        point.line = value;
                        point.obstascleType = ObstascleType.GOLD;
                        listObstasclePos.Add(point);
                    }
                }
            }
            else if (line.Length == 4)
            {
                int value = int.Parse(line[1]);
                int value2 = int.Parse(line[2]);
                int value3 = int.Parse(line[3]);
                if (value == 0 && value2 == 1 && value3 == 2)
                {
                    point.line = 0;
                    // A remote flag chooses whether a 0,1,2 line becomes a white gate or a colour
                    // gate.
                    if (RemoteCfg.GetBool(RemoteKey.ActiveWhiteGate))
                    {
                        point.obstascleType = ObstascleType.WHITE_GATE;
                    }
                    else
                    {
                        point.obstascleType = ObstascleType.COLOR_GATE;
                    }
                    listObstasclePos.Add(point);
                }
            }
            else if (line.Length == 5)
            {
                int value = int.Parse(line[1]);
                int value2 = int.Parse(line[2]);
                int value3 = int.Parse(line[3]);
                int value4 = int.Parse(line[4]);
                if (value == 0 && value2 == 1 && value3 == 2 && value4 == 3)
                {
                    point.line = 0;
                    point.obstascleType = ObstascleType.TROLL_GATE;
                    listObstasclePos.Add(point);
                }
            }
        }
        //Normal create trap
        for (int k = 0; k < dataTrapNormal.Count; k++)
        {
            string[] line = dataTrapNormal[k].Split('|');
            float timeAppear = float.Parse(line[0]);
            CSplinePoint point = new CSplinePoint();
            point.distance = initPosition + timeAppear * speedDefault;
            point.timeAppear = timeAppear;
            if (line.Length == 2)
            {
                int value = int.Parse(line[1]);
                if (value == 0 || value == 1 || value == 2 || value == 3)
                {
                    point.line = value;
                    point.obstascleType = ObstascleType.STATIC_FAKE_BALL;
                    listObstasclePos.Add(point);
                }
            }
            else if (line.Length == 3)
            {
                int value = int.Parse(line[1]);
                int value2 = int.Parse(line[2]);
                if (value == 0 || value == 1 || value == 2 || value == 3)
                {
                    if (value2 == 4)
                    {
                        point.line = value;
                        point.obstascleType = ObstascleType.MOVE_FAKE_BALL;
                        listObstasclePos.Add(point);
                    }
                }
            }
        }
        //Advance create trap
        listSwitchLineNumber = new List<SwitchLineNumber>();
        for (int k = 0; k < dataTrapAdvance.Count; k++)
        {
            string[] line = dataTrapAdvance[k].Split('|');
            float timeAppear = float.Parse(line[0]);
            CSplinePoint point = new CSplinePoint();
            point.distance = initPosition + timeAppear * speedDefault;
            point.timeAppear = timeAppear;
            if (line.Length == 2)
            {
                int value = int.Parse(line[1]);
                if (value == 0 || value == 1 || value == 2 || value == 3)
                {
                    point.line = value;
                    point.obstascleType = ObstascleType.STATIC_REAL_BALL;
                    listObstasclePos.Add(point);
                }
                else if (value == 4)
                {
                    //MisteryBox
                    for (int i = 0; i < ListSplineSettings.Count; i++)
                    {
                        // A lone 4 in the advance chart becomes a mystery box only inside a
                        // setting's range whose misteryBox flag is on. Its line is set to that
                        // setting index. The ranges are separated by the jump gaps, so one setting
                        // at most matches.
                        if (point.distance > ListSplineSettings[i].StartDistance && point.distance < ListSplineSettings[i].EndDistance && GameController.Instance.misteryBox[i])
                        {
                            point.obstascleType = ObstascleType.MISTERY_BOX;
                            point.line = i;
                            listObstasclePos.Add(point);
                        }
                    }
                }
            }
            else if (line.Length == 3)
            {
                int value = int.Parse(line[1]);
                int value2 = int.Parse(line[2]);
                // 0,1 switches to 3 lanes and 0,2 to 4 lanes from this distance. Any other lane
                // paired with 4 is a moving real ball.
                if (value == 0 && value2 == 1)
                {
                    SwitchLineNumber newSwitch = new SwitchLineNumber();
                    newSwitch.StartDistance = initPosition + timeAppear * speedDefault;
                    newSwitch.LineNumber = 3;
                    listSwitchLineNumber.Add(newSwitch);
                }
                else if (value == 0 && value2 == 2)
                {
                    SwitchLineNumber newSwitch = new SwitchLineNumber();
                    newSwitch.StartDistance = initPosition + timeAppear * speedDefault;
                    newSwitch.LineNumber = 4;
                    listSwitchLineNumber.Add(newSwitch);
                }
                else
                    if (value == 0 || value == 1 || value == 2 || value == 3)
                {
                    if (value2 == 4)
                    {
                        point.line = value;
                        point.obstascleType = ObstascleType.MOVE_REAL_BALL;
                        listObstasclePos.Add(point);
                    }
                }
            }
        }
        Debug.Log("listSwitchLineNumber count " + listSwitchLineNumber.Count);
        listSwitchLineNumber.Sort((x, y) => x.StartDistance.CompareTo(y.StartDistance));
        // Adds a switch at initPosition with the opposite lane count so the road before the first
        // switch has a count. Example: a first switch at 500 to 3 lanes adds {50, 4}. The list is
        // sorted again so the added entry comes first.
        if (listSwitchLineNumber.Count > 0)
        {
            if (listSwitchLineNumber[0].LineNumber == 3)
            {
                SwitchLineNumber newSwitch = new SwitchLineNumber();
                newSwitch.StartDistance = initPosition;
                newSwitch.LineNumber = 4;
                listSwitchLineNumber.Add(newSwitch);
            }
            else if (listSwitchLineNumber[0].LineNumber == 4)
            {
                SwitchLineNumber newSwitch = new SwitchLineNumber();
                newSwitch.StartDistance = initPosition;
                newSwitch.LineNumber = 3;
                listSwitchLineNumber.Add(newSwitch);
            }
            listSwitchLineNumber.Sort((x, y) => x.StartDistance.CompareTo(y.StartDistance));
        }
        // Ascending distance is what loadedObstascleId relies on: every obstacle up to that index
        // has been spawned.
        listObstasclePos.Sort(SortByDistance);//sort list

        // Set their road positions
        for (int i = 0; i < listObstasclePos.Count; i++)
        {
            // roadId is the index in the sorted list and appears in spawned object names.
            listObstasclePos[i].roadId = i;
            bool isFourBalls = false;
            // isFourBall comes from the switch stretch strictly containing the distance. With no
            // switches, or on an exact boundary, it stays false.
            for (int j = 0; j < listSwitchLineNumber.Count; j++)
            {
                if (j != listSwitchLineNumber.Count - 1)
                {
                    if (listObstasclePos[i].distance > listSwitchLineNumber[j].StartDistance && listObstasclePos[i].distance < listSwitchLineNumber[j + 1].StartDistance)
                    {
                        if (listSwitchLineNumber[j].LineNumber == 3)
                        {
                            isFourBalls = false;
                        }
                        else
                        {
                            isFourBalls = true;
                        }
                        break;
                    }
                }
                else
                {
                    if (listObstasclePos[i].distance > listSwitchLineNumber[j].StartDistance)
                    {
                        if (listSwitchLineNumber[j].LineNumber == 3)
                        {
                            isFourBalls = false;
                        }
                        else
                        {
                            isFourBalls = true;
                        }
                        break;
                    }
                }
            }
            listObstasclePos[i].isFourBall = isFourBalls;
        }
        // End-of-game point is 1.5 s of default-speed travel past the last obstacle.
        CSplinePoint endPoint = GetCSplinePoint(false, listObstasclePos[listObstasclePos.Count-1].distance+1.5f*speedDefault, 0);
        GameController.Instance.SetEndGamePoint(endPoint);

        int totalScore = 0;
        int coinCount = 0;
        // Scoring obstacles are the plain and real balls; GOLD counts coins. Both totals are only
        // logged.
        for (int i = 0; i < listObstasclePos.Count; i++)
        {
            if (listObstasclePos[i].obstascleType == ObstascleType.THREE_BALL || listObstasclePos[i].obstascleType == ObstascleType.FOUR_BALL
                || listObstasclePos[i].obstascleType == ObstascleType.STATIC_REAL_BALL || listObstasclePos[i].obstascleType == ObstascleType.MOVE_REAL_BALL)
            {
                totalScore++;
            }
            if (listObstasclePos[i].obstascleType == ObstascleType.GOLD)
            {
                coinCount++;
            }
        }
        // Each hit is worth its place in sequence, capped at 20. Example: 25 hits give 1+...+19 =
        // 190 plus 6 * 20 = 120, so 310.
        int maxScore = 0;
        for (int i = 1; i <= totalScore; i++)
        {
            if (i < 20)
            {
                maxScore += i;//1 2 3 
            }
            else
            {
                maxScore += 20;
            }
        }
        Debug.Log("Max Score: " + maxScore);
        Debug.Log("Gold: " + coinCount);
    }

    private static int SortByDistance(CSplinePoint p1, CSplinePoint p2)
    {
        return p1.distance.CompareTo(p2.distance);
    }

    #region CreateColor

    /// <summary>
    /// Needs listObstasclePos built, because each COLOR_GATE adds a palette. It shuffles the first
    /// ColorCount entries of GSetting.Colors into listStartColor, and each gate's palette moves the
    /// previous palette's first colour to the end and shuffles the rest. So the colour the ball
    /// carries into a gate is never first after it.
    /// </summary>
    void GenerateColor()
    {
        List<Color> listPreColors = new List<Color>();
        for (int i = 0; i < GSetting.ColorCount; i++)
        {
            listPreColors.Add(GSetting.Colors[i]);
        }

        listStartColor = new List<Color>();
        int randomIndex = 0;

        for (int i = 0; i < GSetting.ColorCount - 1; i++)
        {
            // Picks an index from 0 to Count - 1. Example with 3 colours: a float up to 299,
            // divided by 100 and truncated, gives 0, 1 or 2.
            randomIndex = (int)(UnityEngine.Random.RandomRange(0, (float)listPreColors.Count * 100 - 1) / 100);
            listStartColor.Add(listPreColors[randomIndex]);
            listPreColors.Remove(listPreColors[randomIndex]);
        }
        listStartColor.Add(listPreColors[0]);

        listSwitchColor = new List<SwitchColor>();
        SwitchColor startColor = new SwitchColor();
        startColor.Distance = 0;
        for (int i = 0; i < GSetting.ColorCount; i++)
        {
            startColor.Colors.Add(listStartColor[i]);
        }
        listSwitchColor.Add(startColor);

        for (int i = 0; i < listObstasclePos.Count; i++)
        {
            if (listObstasclePos[i].obstascleType == ObstascleType.COLOR_GATE)
            {
                SwitchColor color = new SwitchColor();
                color.Distance = listObstasclePos[i].distance;
                List<Color> listNewColors = new List<Color>();
                listCurrColor = new List<Color>();
                for (int j = 0; j < listSwitchColor[listSwitchColor.Count - 1].Colors.Count; j++)
                {
                    listCurrColor.Add(listSwitchColor[listSwitchColor.Count - 1].Colors[j]);
                }
                // Example: previous palette [R, G, B] sets R aside, shuffles [G, B] into say [B,
                // G], and appends R to give [B, G, R].
                Color cashColor = listSwitchColor[listSwitchColor.Count - 1].Colors[0];
                listCurrColor.Remove(cashColor);

                for (int j = 0; j < GSetting.ColorCount - 2; j++)
                {
                    randomIndex = (int)(UnityEngine.Random.RandomRange(0, (float)listCurrColor.Count * 100 - 1) / 100);

                    listNewColors.Add(listCurrColor[randomIndex]);
                    listCurrColor.Remove(listCurrColor[randomIndex]);
                }
                listNewColors.Add(listCurrColor[0]);
                listNewColors.Add(cashColor);
                color.Colors = listNewColors;
                listSwitchColor.Add(color);
            }
        }

        // Every obstacle gets a copy of the palette for the stretch it lies in.
        for (int i = 0; i < listObstasclePos.Count; i++)
        {
            //color all
            SetColor(listObstasclePos[i]);
        }
    }

    /// <summary>
    /// Appends the colours of the stretch [Distance_i, Distance_i+1) that contains the point; the
    /// last stretch has no upper end. Nothing is cleared first, so a second call on the same point
    /// would add the palette again.
    /// </summary>
    void SetColor(CSplinePoint point)
    {
        for (int i = 0; i < listSwitchColor.Count; i++)
        {
            if (i < listSwitchColor.Count - 1)
            {
                if (point.distance >= listSwitchColor[i].Distance && point.distance < listSwitchColor[i + 1].Distance)
                {
                    for (int j = 0; j < listSwitchColor[i].Colors.Count; j++)
                    {
                        point.listColor.Add(listSwitchColor[i].Colors[j]);
                    }
                    break;
                }
            }
            else
            {
                if (point.distance >= listSwitchColor[i].Distance)
                {

                    for (int j = 0; j < listSwitchColor[i].Colors.Count; j++)
                    {
                        point.listColor.Add(listSwitchColor[i].Colors[j]);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Spawns every unspawned obstacle closer than the remote RenderDistance ahead of currPosition.
    /// Example: currPosition 300 and RenderDistance 150 cover distances below 450. Because the list
    /// is sorted, the spawned obstacles always form a prefix up to loadedObstascleId.
    /// </summary>
    void LoadColorTrap()
    {
        for (int i = loadedObstascleId + 1; i < listObstasclePos.Count; i++)
        {
            if (currPosition + RemoteCfg.GetInt(RemoteKey.RenderDistance) > listObstasclePos[i].distance)
            {

                // The last setting whose range contains the distance wins. Points in the jump gap
                // between settings keep 0 and are placed on spline 0.
                int currentId = 0;
                //cal position and rotation
                for (int j = 0; j < ListSplineSettings.Count; j++)
                {
                    if (listObstasclePos[i].distance >= ListSplineSettings[j].StartDistance && listObstasclePos[i].distance <= ListSplineSettings[j].EndDistance)
                    {
                        currentId = j;
                    }
                }


                if (currentId == 0)
                {
                    // Spline 0 starts at global distance 0, so the distance is used as is. Later
                    // splines subtract their setting's StartDistance to get a local distance.
                    listObstasclePos[i].position = ListSplines[currentId].InterpolateByDistance(listObstasclePos[i].distance);//Get trap position
                    float tf = ListSplines[currentId].GetNearestPointTF(listObstasclePos[i].position);//Get trap position TF
                    listObstasclePos[i].rotation = ListSplines[currentId].GetOrientationFast(tf);//Get Trap Rotation
                }
                else
                {
                    float distance = listObstasclePos[i].distance - ListSplineSettings[currentId].StartDistance;
                    listObstasclePos[i].position = ListSplines[currentId].InterpolateByDistance(distance);//Get trap position
                    float tf = ListSplines[currentId].GetNearestPointTF(listObstasclePos[i].position);//Get trap position TF
                    listObstasclePos[i].rotation = ListSplines[currentId].GetOrientationFast(tf);//Get Trap Rotation
                }



                if (listObstasclePos[i].obstascleType == ObstascleType.GOLD)
                {
                    CreateGold(listObstasclePos[i]);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.THREE_BALL)
                {
                    CreateThreeBallTrap(listObstasclePos[i]);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.STATIC_FAKE_BALL)
                {
                    CreateStaticBallTrap(listObstasclePos[i], true);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.MOVE_FAKE_BALL)
                {
                    CreateMoveBallTrap(listObstasclePos[i], true);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.STATIC_REAL_BALL)
                {
                    CreateStaticBallTrap(listObstasclePos[i], false);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.MOVE_REAL_BALL)
                {
                    CreateMoveBallTrap(listObstasclePos[i], false);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.COLOR_GATE)
                {
                    CreateColorGate(listObstasclePos[i], false);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.WHITE_GATE)
                {
                    CreateWhiteGate(listObstasclePos[i]);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.TROLL_GATE)
                {
                    CreateColorGate(listObstasclePos[i], true);
                }
                else if (listObstasclePos[i].obstascleType == ObstascleType.MISTERY_BOX)
                {
                    // Mystery boxes spawn only while the flag for their setting is on, but the
                    // index still advances so the box is not tried again.
                    if (GameController.Instance.misteryBox[listObstasclePos[i].line])
                    {
                        CreateMisteryBox(listObstasclePos[i]);
                    }
                }
                loadedObstascleId = i;
            }
        }
    }

    /// <summary>
    /// Replaces only the easy notes; they take effect at the next PrepareNoteData.
    /// </summary>
    public void SetNoteData(List<NoteData> noteData)
    {
        this.dataNoteEasy = noteData;
    }
    #endregion

    #endregion

    #region Jump
    /// <summary>
    /// Converts a global distance into a pose on the right spline by the same rule as
    /// LoadColorTrap. isRightSide and roadType are only stored on the point.
    /// </summary>
    private CSplinePoint GetCSplinePoint(bool isRightSide, float distance, int roadType)
    {
        CSplinePoint point = new CSplinePoint();
        point.distance = distance;

        int currentId = 0;
        //cal position and rotation
        for (int i = 0; i < ListSplineSettings.Count; i++)
        {
            if (distance >= ListSplineSettings[i].StartDistance && distance <= ListSplineSettings[i].EndDistance)
            {
                currentId = i;
            }
        }


        if (currentId == 0)
        {
            point.position = ListSplines[currentId].InterpolateByDistance(point.distance);
            float tf = ListSplines[currentId].GetNearestPointTF(point.position);
            point.rotation = ListSplines[currentId].GetOrientationFast(tf);
        }
        else
        {
            float newDistance = point.distance - ListSplineSettings[currentId].StartDistance;
            point.position = ListSplines[currentId].InterpolateByDistance(newDistance);
            float tf = ListSplines[currentId].GetNearestPointTF(point.position);
            point.rotation = ListSplines[currentId].GetOrientationFast(tf);
        }
        point.roadType = roadType;
        point.isRightSide = isRightSide;
        return point;
    }

    /// <summary>
    /// Steps to the next spline and wraps from the last to ListSplines[0]. A spline not in the list
    /// (IndexOf -1) also maps to ListSplines[0].
    /// </summary>
    CurvySpline GetNextSpline(CurvySpline currSpline)
    {
        int id = ListSplines.IndexOf(currSpline);
        if (id != ListSplines.Count - 1)
        {
            id += 1;
        }
        else id = 0;

        return ListSplines[id];
    }

    /// <summary>
    /// Returns -1 if CurrSpline is not in ListSplines.
    /// </summary>
    public int GetCurrSplineId()
    {
        return ListSplines.IndexOf(CurrSpline);
    }

    /// <summary>
    /// Pose at distance 0 of the spline, used as the landing rotation of a jump.
    /// </summary>
    CSplinePoint GetStartPoint(CurvySpline spline)
    {
        CSplinePoint startPoint = new CSplinePoint();
        Vector3 point = spline.InterpolateByDistance(0);//Get trap position
        float tf = spline.GetNearestPointTF(point);//Get trap position TF
        Quaternion rotation = spline.GetOrientationFast(tf);//Get Trap Rotation
        startPoint.position = point;
        startPoint.rotation = rotation;
        startPoint.distance = 0;
        return startPoint;
    }

    /// <summary>
    /// Jump length in seconds is the setting's JumpTime divided by the speed multiplier, so 1 / 1.2
    /// ≈ 0.83 s at step 1. The runner is stopped so the coroutine can move its transform from the
    /// old spline's second-to-last control point to the new spline's first.
    /// </summary>
    public void SwitchSpline()
    {
        int currentId = ListSplines.IndexOf(CurrSpline);
        float animationTimer = ListSplineSettings[currentId].JumpTime / (1 + currSpeedStep * speedIncrease);
        Debug.Log("animationTimer " + animationTimer);

        Controller.Stop();
        Vector3 startPos = CurrSpline.ControlPoints[CurrSpline.ControlPointCount - 2].position;
        CurrSpline = GetNextSpline(CurrSpline);
        CSplinePoint startOrientation = GetStartPoint(CurrSpline);

        StartCoroutine(Jump(startPos, CurrSpline.ControlPoints[0].position, 25, animationTimer));
    }

    /// <summary>
    /// Moves the runner along a parabola 25 units high while blending its rotation towards the new
    /// spline's start. A timer of 0 or less skips the arc. Afterwards the runner is attached to
    /// CurrSpline at the local distance matching currPosition.
    /// </summary>
    IEnumerator Jump(Vector3 startPos, Vector3 endPos, float height, float timer)
    {
        Debug.Log("Jump Timer: " + timer);
        Quaternion startRot = Controller.transform.rotation;
        Quaternion endRot = GetStartPoint(CurrSpline).rotation;
        int settingId = ListSplines.IndexOf(CurrSpline);
        BallController.Instance.Jump();
        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                Controller.transform.position = MathParabola.Parabola(startPos, endPos, height, t);
                Controller.transform.rotation = Quaternion.Lerp(startRot, endRot, t);
                yield return null;
            }
        }

        BallController.Instance.StopJump();
        RunnerController.Instance.SwitchTo(CurrSpline, 0, 0);
        // The new spline begins with straight control points along +z (see SetupSpline), so
        // pushing the landing point along z by the local distance places it on the spline.
        float distance = currPosition - ListSplineSettings[settingId].StartDistance;
        endPos.z += distance;
        Controller.transform.position = endPos;
        Controller.Position = distance;

        Controller.Play();
        // During a try play of the event song the runner stops after landing. That happens when
        // element 2 of the remote NoteEvent JSON has an "earn" entry of type "SONG" naming the
        // selected song's path. Any failure while reading the config is only logged.
        if(GSetting.IsTryPlay && GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)
        {
            try
            {
                JSONObject j = new JSONObject(RemoteCfg.GetString(RemoteKey.NoteEvent), -2, false, false);

                var earns = j[2].GetField("earn");
                for (int i = 0; i < earns.Count; i++)
                {
                    if (earns[i].GetField("earnType").str == "SONG" && earns[i].GetField("earn").str == GSetting.ListSong[GSetting.SelectedId].Path)
                    {
                        if (GameController.Instance)
                        {
                            Controller.Stop();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

    }

    /// <summary>
    /// Same song match as after a jump, but it shows the end-of-try screen. FixedUpdate calls it
    /// once, a second before the first spline ends.
    /// </summary>
    void CheckMusicEventTry()
    {
        if (GSetting.IsTryPlay && GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)
        {
            try
            {
                JSONObject j = new JSONObject(RemoteCfg.GetString(RemoteKey.NoteEvent), -2, false, false);

                var earns = j[2].GetField("earn");
                for (int i = 0; i < earns.Count; i++)
                {
                    if (earns[i].GetField("earnType").str == "SONG" && earns[i].GetField("earn").str == GSetting.ListSong[GSetting.SelectedId].Path)
                    {
                        if (GameController.Instance)
                        {
                            GameController.Instance.ShowEndTryMusicEvent();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    }
    #endregion

    /// <summary>
    /// Places a note inside a jump arc: at t = 0.65 of the parabola Jump follows (same end points,
    /// height 25), lowered by 2. notes[0] is the jump from spline 0 to 1 and notes[1] the jump from
    /// 1 to 2. A failure part way is logged, and any note already created stays.
    /// </summary>
    public void GenerateNoteEvent(bool[] notes)
    {
        try
        {
            Vector3 pos1 = Vector3.zero;
            Vector3 pos2 = Vector3.zero;
            Vector3 pos3 = Vector3.zero;
            if (notes[0])
            {

                Debug.Log("Note 1");
                pos1 = ListSplines[0].ControlPoints[ListSplines[0].ControlPoints.Count - 2].position;
                pos2 = ListSplines[1].ControlPoints[0].position;
                pos3 = MathParabola.Parabola(pos1, pos2, 25, 0.65f);
                pos3 = pos3 + Vector3.up * (-2);
                var note = Instantiate(notePrefab, pos3, ListSplines[1].ControlPoints[0].rotation);
                note.transform.SetParent(obstascleParent);
                note.name = "Note_1";
                allNotes.Add(note);
            }
            if (notes[1])
            {

                Debug.Log("Note 2");
                pos1 = ListSplines[1].ControlPoints[ListSplines[1].ControlPoints.Count - 2].position;
                pos2 = ListSplines[2].ControlPoints[0].position;
                pos3 = MathParabola.Parabola(pos1, pos2, 25, 0.65f);
                pos3 = pos3 + Vector3.up * (-2);
                var note = Instantiate(notePrefab, pos3, ListSplines[2].ControlPoints[0].rotation);
                note.transform.SetParent(obstascleParent);
                note.name = "Note_2";
                allNotes.Add(note);
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    #region Real objects
    /// <summary>
    /// Every creator below spawns from its pool, tags the item and names it after the obstacle's
    /// roadId. It parents the item under the obstacle root and hands it the spline point. The item
    /// goes into its tracking list so Clear can recycle it. During first play, items on the first
    /// spline get a tutorial arrow.
    /// </summary>
    private GoldItem CreateGold(CSplinePoint trans)
    {
        GoldItem item = goldItemPrefab.Spawn();
        item.tag = "GoldItem";
        item.name = trans.roadId.ToString() + "-golditem";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.customTrans = trans;
        item.Init();
        if (GSetting.IsFirstPlay)
        {
            if (trans.distance < ListSplineSettings[0].EndDistance)
            {
                item.EnableArrow();
            }
        }
        allGoldItems.Add(item);
        return item;
    }

    private MisteryBox CreateMisteryBox(CSplinePoint trans)
    {
        Debug.Log("CreateMisteryBox ");
        MisteryBox item = misteryBoxPrefab.Spawn();
        item.tag = "MisteryBox";
        item.name = trans.roadId.ToString() + "-mistery";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.customTrans = trans;
        item.Init();
        allMisteryBoxs.Add(item);
        return item;
    }

    /// <summary>
    /// Troll gates use the same prefab with a flag. The current runner position is handed to Init.
    /// </summary>
    private ColorGate CreateColorGate(CSplinePoint trans, bool isTrollGate)
    {
        ColorGate item = colorGatePrefab.Spawn();
        item.tag = "ColorGate";
        item.name = trans.roadId.ToString() + "-colorgate";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.point = trans;
        item.Init(isTrollGate, currPosition);
        allColorGates.Add(item);
        return item;
    }

    private WhiteGate CreateWhiteGate(CSplinePoint trans)
    {
        WhiteGate item = whiteGatePrefab.Spawn();
        item.tag = "WhiteGate";
        item.name = trans.roadId.ToString() + "-whitegate";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.point = trans;
        item.Init();
        allWhiteGates.Add(item);
        return item;
    }

    private ColorBallTrap CreateThreeBallTrap(CSplinePoint trans)
    {
        ColorBallTrap item = colorTrapPrefab.Spawn();
        item.tag = "ColorTrap";
        item.name = trans.roadId.ToString() + "-colorball";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.point = trans;
        item.Init();
        item.SetLineColor(trans.line);
        if (GSetting.IsFirstPlay)
        {
            if (trans.distance < ListSplineSettings[0].EndDistance)
            {
                item.EnableArrow();
            }
        }
        allColorTraps.Add(item);
        return item;
    }

    /// <summary>
    /// The tutorial arrow is shown only on real balls.
    /// </summary>
    private StaticBall CreateStaticBallTrap(CSplinePoint trans, bool isFakeBall)
    {
        StaticBall item = staticBallTrapPrefab.Spawn();
        item.tag = "StaticBall";
        item.name = trans.roadId.ToString() + "-staticball";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.point = trans;
        item.Init(trans.line, isFakeBall);
        if (GSetting.IsFirstPlay)
        {
            if (trans.distance < ListSplineSettings[0].EndDistance && !isFakeBall)
            {
                item.EnableArrow();
            }
        }
        allStaticBallTraps.Add(item);
        return item;
    }

    private MoveBall CreateMoveBallTrap(CSplinePoint trans, bool isFakeBall)
    {
        MoveBall item = moveBallTrapPrefab.Spawn();
        item.tag = "MoveBall";
        item.name = trans.roadId.ToString() + "-moveball";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.point = trans;
        item.Init(2, isFakeBall);
        if (GSetting.IsFirstPlay)
        {
            if (trans.distance < ListSplineSettings[0].EndDistance && !isFakeBall)
            {
                item.EnableArrow();
            }
        }
        allMoveBallTraps.Add(item);
        return item;
    }

    /// <summary>
    /// Unlike the other creators it does not add the item to allBallExplores. The list is public,
    /// so whoever needs Clear to recycle it has to add it.
    /// </summary>
    public BallExplore CreateBallExplore(CSplinePoint trans, Vector3 localPos, Color color)
    {
        BallExplore item = ballExplorePrefab.Spawn();
        item.tag = "BallExplore";
        item.name = trans.roadId.ToString() + "-explore";
        item.transform.parent = obstascleParent;
        item.transform.SetScale(1f);
        item.point = trans;
        item.Init(localPos, color);
        return item;
    }
    #endregion

    #region Generator
    /// <summary>
    /// Builds one spline from its setting, meshes it, and then starts the next one. The first yield
    /// delays the work by a frame. Fields copied from the setting are read by addTrackCP and
    /// buildGenerator. An id outside the settings list builds nothing and ends the chain.
    /// </summary>
    IEnumerator SetupSpline(CurvySpline spline)
    {
        yield return true;
        TrackSpline = spline;
        int id = ListSplines.IndexOf(spline);
        if (id >= 0 && id < ListSplineSettings.Count)
        {
            CurvationX = ListSplineSettings[id].CurvationX;
            CurvationY = ListSplineSettings[id].CurvationY;
            CurvationZ = ListSplineSettings[id].CurvationZ;
            CPStepSize = ListSplineSettings[id].CPStepSize;
            HeadCP = ListSplineSettings[id].HeadCP;
            TailCP = ListSplineSettings[id].TailCP;
            Sections = ListSplineSettings[id].Sections;
            SectionCPCount = ListSplineSettings[id].SectionCPCount;

            // Spline 0: two points along +z, TotalCP - 4 more (the first three straight, the rest
            // random), then three ramp points. That totals TotalCP + 1; with TotalCP 8 it is 2 + 4
            // + 3 = 9.
            if (id == 0)
            {
                TrackSpline.Add().position = Vector3.zero;
                TrackSpline.Add().position = new Vector3(0, 0, CPStepSize);
                mDir = Vector3.forward;

                //Create the path
                for (int i = ListSplineSettings[id].TotalCP - 4, c = 0; c < i; c++)
                {
                    if (c < 3)
                    {
                        addStrangeTrackCP();
                    }
                    else
                    {
                        addTrackCP();
                    }

                }
                {
                    Vector3 lastPos = ListSplines[id].ControlPoints[ListSplines[id].ControlPoints.Count - 1].position;
                    Vector3 point1 = new Vector3(0, 0, 1) * ListSplineSettings[id].CPStepSize;
                    // Each ramp step rotates the previous direction up by a further 10°, 20° and
                    // 30°, so the three segments climb at 10°, 30° and 60°. This is the take-off
                    // for the jump.
                    Vector3 dir1 = Quaternion.Euler(-10, 0, 0) * point1;
                    Vector3 pos1 = lastPos + dir1;
                    TrackSpline.Add().position = pos1;

                    Vector3 dir2 = Quaternion.Euler(-20, 0, 0) * dir1;
                    Vector3 pos2 = pos1 + dir2;
                    TrackSpline.Add().position = pos2;

                    Vector3 dir3 = Quaternion.Euler(-30, 0, 0) * dir2;
                    Vector3 pos3 = pos2 + dir3;
                    TrackSpline.Add().position = pos3;
                }
            }
            else
            {
                // The next spline starts 20 below the previous spline's second-to-last control
                // point, which is where the jump begins. It is pushed forward along z by JumpTime
                // * speedDefault, the distance the song covers during the 1 s jump gap.
                Vector3 jumpDistance = new Vector3(0, 0, 1) * (ListSplineSettings[id - 1].JumpTime * speedDefault);
                Vector3 addedDiamondPos = new Vector3(0, 0, 1) * ListSplineSettings[id].CPStepSize;

                Vector3 startPos = ListSplines[id - 1].ControlPoints[ListSplines[id - 1].ControlPoints.Count - 2].position;
                startPos.y -= 20;
                if(id == 2)
                {
                   Debug.Log("StartPos line 3: " + (startPos + jumpDistance));
                }
                    
                // Four straight points along +z. Jump relies on this when it offsets the landing
                // point along z.
                TrackSpline.Add().position = startPos + jumpDistance;
                TrackSpline.Add().position = startPos + jumpDistance + addedDiamondPos;
                TrackSpline.Add().position = startPos + jumpDistance + addedDiamondPos * 2;
                TrackSpline.Add().position = startPos + jumpDistance + addedDiamondPos * 3;
                mDir = Vector3.forward;


                if (id == 1)
                {
                    // Spline 1 ends in the same ramp as spline 0 for the second jump: 4 + (TotalCP
                    // - 6) + 3 = TotalCP + 1 points. Spline 2 has no ramp: 4 + (TotalCP - 3) =
                    // TotalCP + 1.
                    for (int i = ListSplineSettings[id].TotalCP - 6, c = 0; c < i; c++)
                    {
                        addTrackCP();
                    }

                    {
                        Vector3 lastPos = ListSplines[id].ControlPoints[ListSplines[id].ControlPoints.Count - 1].position;
                        Vector3 point1 = new Vector3(0, 0, 1) * ListSplineSettings[id].CPStepSize;
                        Vector3 dir1 = Quaternion.Euler(-10, 0, 0) * point1;
                        Vector3 pos1 = lastPos + dir1;
                        TrackSpline.Add().position = pos1;

                        Vector3 dir2 = Quaternion.Euler(-20, 0, 0) * dir1;
                        Vector3 pos2 = pos1 + dir2;
                        TrackSpline.Add().position = pos2;

                        Vector3 dir3 = Quaternion.Euler(-30, 0, 0) * dir2;
                        Vector3 pos3 = pos2 + dir3;
                        TrackSpline.Add().position = pos3;
                    }
                }
                else
                {
                    for (int i = ListSplineSettings[id].TotalCP - 3, c = 0; c < i; c++)
                    {
                        addTrackCP();
                    }
                }
            }

            {
                // Marks an orientation anchor every SectionCPCount control points between the tail
                // and head padding.
                for (int i = TailCP; i < TrackSpline.ControlPointCount - HeadCP; i += SectionCPCount)
                {
                    TrackSpline.ControlPoints[i].OrientationAnchor = true;
                }
            }

            mGenerators = new CurvyGenerator[Sections];
            for (int i = 0; i < Sections; i++)
            {
                mGenerators[i] = buildGenerator();
                mGenerators[i].name = "Generator " + i;
                mGenerators[i].gameObject.isStatic = true;
            }

            // Generators need a frame or more to initialise before their sections can be set.
            for (int i = 0; i < Sections; i++)
            {
                while (!mGenerators[i].IsInitialized)
                {
                    yield return 0;
                }
            }
            try
            {
                for (int i = 0; i < Sections; i++)
                {
                    if (i + 1 < Sections)
                    {
                        // Section i covers control points from i * SectionCPCount + TailCP to the
                        // next section's start; the last runs to TotalCP - 1 + TailCP. Example
                        // with SectionCPCount 3 and TotalCP 8: [0, 3], [3, 6], [6, 7].
                        updateSectionGenerator(mGenerators[i], i * SectionCPCount + TailCP, (i + 1) * SectionCPCount + TailCP);
                    }
                    else
                    {
                        updateSectionGenerator(mGenerators[i], i * SectionCPCount + TailCP, ListSplineSettings[id].TotalCP - 1 + TailCP);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            Controller.AbsolutePosition = TrackSpline.ControlPoints[TailCP + 1].Distance;
            Controller.InitialPosition = TrackSpline.ControlPoints[TailCP + 1].Distance;
            mCurrentGen = 0;

            // Splines are built strictly in order because each start is read from the previous
            // spline's control points. After spline 2, GenerateSpeedStep must precede
            // GenerateColor, which reads the colour gates it creates, and PrepareData comes last
            // because it spawns coloured obstacles and uses listStartColor.
            if (id < 2)
                StartCoroutine(SetupSpline(ListSplines[id + 1]));
            else
            {
                TrackSpline = ListSplines[0];
                GenerateSpeedStep();
                GenerateColor();
                PrepareData();
            }
        }
    }

    /// <summary>
    /// Builds a mesh pipeline over TrackSpline as it is at the time of the call: path, rectangle
    /// cross-section 11.5 wide and 0.01 high, extruded volume, then a mesh with RoadMaterial. The
    /// mesh has no collider and no shadows. AutoRefresh is off, so the mesh changes only when the
    /// generator is refreshed.
    /// </summary>
    CurvyGenerator buildGenerator()
    {
        CurvyGenerator gen = CurvyGenerator.Create();
        gen.AutoRefresh = false;
        var inp = gen.AddModule<InputSplinePath>();
        var shp = gen.AddModule<InputSplineShape>();
        var out1 = gen.AddModule<BuildShapeExtrusion>();
        var out2 = gen.AddModule<BuildVolumeMesh>();
        var out3 = gen.AddModule<CreateMesh>();

        inp.gameObject.isStatic = true;
        shp.gameObject.isStatic = true;
        out1.gameObject.isStatic = true;
        out2.gameObject.isStatic = true;
        out3.gameObject.isStatic = true;

        inp.OutputByName["Path"].LinkTo(out1.InputByName["Path"]);
        shp.OutputByName["Shape"].LinkTo(out1.InputByName["Cross"]);
        out1.OutputByName["Volume"].LinkTo(out2.InputByName["Volume"]);
        out2.OutputByName["VMesh"].LinkTo(out3.InputByName["VMesh"]);

        inp.Spline = TrackSpline;
        inp.UseCache = true;
        CSRectangle shape1 = shp.SetManagedShape<CSRectangle>();
        shape1.Width = 11.5f;
        shape1.Height = 0.01f;

        out1.Optimize = false;
        out2.Split = false;
        out2.SetMaterial(0, RoadMaterial);
        out2.MaterialSetttings[0].KeepAspect = CGKeepAspectMode.ScaleV;
        out3.Collider = CGColliderEnum.None;
        out3.CastShadows = ShadowCastingMode.Off;
        out3.ReceiveShadows = false;
        return gen;
    }

    /// <summary>
    /// Drops SectionCPCount control points from the front and appends as many at the end. The
    /// dropped lengths are subtracted from the runner's absolute position so it stays on the same
    /// stretch of road. The matching generator is updated 0.2 s later (speedIncrease used as the
    /// delay).
    /// </summary>
    void advanceTrack()
    {
        timeSpline.Start();
        float pos = Controller.AbsolutePosition;
        int i;

        for (i = 0; i < SectionCPCount; i++)
        {
            pos -= TrackSpline.ControlPoints[0].Length;
            TrackSpline.ControlPoints[0].Delete();
        }
        for (i = 0; i < SectionCPCount; i++)
        {
            addTrackCP();
        }
        TrackSpline.Refresh();
        TrackSpline.ControlPoints[TrackSpline.ControlPointCount - 1].OrientationAnchor = true;
        TrackSpline.Refresh();
        Controller.AbsolutePosition = pos;
        timeSpline.Stop();
        Invoke("advanceSections", speedIncrease);
    }
    /// <summary>
    /// Rebuilds the next generator in round-robin order over the newest run of control points,
    /// wrapping mCurrentGen back to 0 after the last section.
    /// </summary>
    void advanceSections()
    {

        CurvyGenerator gen = mGenerators[mCurrentGen++];
        int endCP = TrackSpline.ControlPointCount - HeadCP - 1;
        updateSectionGenerator(gen, endCP - SectionCPCount, endCP);
        if (mCurrentGen == Sections)
        {
            mCurrentGen = 0;
        }
    }

    /// <summary>
    /// Zero angles: the new point continues straight along mDir by CPStepSize with identity
    /// rotation.
    /// </summary>
    void addStrangeTrackCP()
    {
        float y = 0;
        float x = 0;
        float z = 0;
        Transform last = TrackSpline.ControlPoints[TrackSpline.ControlPointCount - 1].transform;
        mDir = Quaternion.Euler(x, y, z) * mDir;
        CurvySplineSegment newCP = TrackSpline.InsertAfter(null);
        newCP.localPosition = last.position + mDir * CPStepSize;

       
        newCP.rotation = Quaternion.Euler(x, y, z);
    }

    /// <summary>
    /// Draws yaw, pitch and roll each uniformly from -Curvation to +Curvation. They are added onto
    /// mDir, so turns build up from point to point. Example: CurvationY 1.2 changes pitch by at
    /// most ±1.2° per point.
    /// </summary>
    void addTrackCP()
    {
        float y = -UnityEngine.Random.value * CurvationX * DTUtility.RandomSign();
        float x = UnityEngine.Random.value * CurvationY * DTUtility.RandomSign();
        float z = UnityEngine.Random.value * CurvationZ * DTUtility.RandomSign();
        Transform last = TrackSpline.ControlPoints[TrackSpline.ControlPointCount - 1].transform;
        mDir = Quaternion.Euler(x, y, z) * mDir;
        CurvySplineSegment newCP = TrackSpline.InsertAfter(null);
        newCP.OrientationAnchor = true;
        newCP.localPosition = last.position + mDir * CPStepSize;
    }
    #endregion
    /// <summary>
    /// currBall is 1-based, so 1 takes ballPrefabs[0]. The ball is turned 90° about world y and
    /// centred on its parent.
    /// </summary>
    public GameObject CreateBall(int currBall, Transform parent)
    {
        GameObject objBall = Instantiate(PrefabSupport.Instance.ballPrefabs[currBall - 1], Vector3.zero, Quaternion.identity);
        objBall.tag = "ColorBall";
        objBall.transform.SetParent(parent);

        objBall.transform.SetRotation(new Vector3(0, 90, 0), Space.World);
        objBall.transform.SetLocalPosition(Vector3.zero);
        return objBall;
    }

    /// <summary>
    /// Lays the shadow flat with a 90° x rotation and offsets it under and beside its parent.
    /// </summary>
    public void CreateShadow(Transform parent)
    {
        GameObject objShadow = Instantiate(PrefabSupport.Instance.shadowPrefab, Vector3.zero, Quaternion.identity);
        objShadow.name = "Shadow";
        objShadow.transform.SetParent(parent);
        objShadow.transform.SetScale(1);
        objShadow.transform.SetRotation(new Vector3(90, 0, 0), Space.World);
        objShadow.transform.SetLocalPosition(new Vector3(1.25f, -0.88f, 0));
    }
}
