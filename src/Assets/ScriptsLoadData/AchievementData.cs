/*
 * The counters are a static int array. The Counters property loads them lazily from PlayerPrefs,
 * and every SetInt writes the whole array back. SetInt also checks the achievement table in
 * GSetting.ListAchievement and queues each achievement the new value reaches. Update shows at most
 * one queued notice per frame through UISupport. It waits while isShowing is set or while
 * SetCanShow has turned showing off. LoadData fills GSetting.ListAchievement and tells
 * InitController when it is done; SaveData writes the table back out as CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// Achievement counters (one int per AchievementType, kept in PlayerPrefs "AchievementValue" as JSON) and the
// achievement table (achievementconfig.csv: persisted copy first, else the one in Resources).
public class AchievementData : MonoBehaviour
{
    public static AchievementData Instance;

    /// <summary>
    /// Set to true when a notice opens. The queue stays paused until something outside this class
    /// sets it back to false.
    /// </summary>
    public bool isShowing;

    const string SaveKey = "AchievementValue";
    const string FileName = "achievementconfig.csv";

    /// <summary>
    /// Indexed by (int)AchievementType. Null means not loaded yet, and Awake resets it so the first
    /// read loads from PlayerPrefs again.
    /// </summary>
    static int[] counters;

    bool canShow = true;
    readonly Queue<Achievement> notices = new Queue<Achievement>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            counters = null;
        }
    }

    void Update()
    {
        if (canShow && !isShowing && notices.Count > 0 && UISupport.Instance)
        {
            Achievement achievement = notices.Dequeue();
            // An achievement already received leaves the queue without a notice.
            if (!PlayerData.Instance.ReceivedAchievement.Contains(achievement.Id))
            {
                isShowing = true;
                UISupport.Instance.ShowAchievementNotice(achievement);
            }
        }
    }

    #region Counters
    static int[] Counters
    {
        get
        {
            if (counters == null)
            {
                counters = Parse(PlayerPrefs.GetString(SaveKey, string.Empty));
            }
            return counters;
        }
    }

    public static int GetInt(AchievementType type)
    {
        return Counters[(int)type];
    }

    public static void SetInt(AchievementType type, int value)
    {
        // Writes through Counters so an unloaded array is read first; the whole array is saved
        // each time.
        Counters[(int)type] = value;
        PlayerPrefs.SetString(SaveKey, ToJson(counters));

        if (Instance != null)
        {
            Instance.CheckUnlock(type, value);
        }
    }

    void CheckUnlock(AchievementType type, int value)
    {
        foreach (Achievement achievement in GSetting.ListAchievement)
        {
            // Only the new value is checked, and nothing here ever locks an achievement again, so
            // lowering a counter takes nothing back. The UnlockedAchievement check keeps each
            // achievement from being queued twice.
            if (achievement.Condition == type && value >= achievement.ConditionValue
                && !PlayerData.Instance.UnlockedAchievement.Contains(achievement.Id))
            {
                PlayerData.Instance.UnlockAchievement(achievement.Id);
                notices.Enqueue(achievement);
            }
        }
    }

    public void InitSave()
    {
        // Sets every counter to zero, one per AchievementType value, and saves them.
        counters = new int[Enum.GetValues(typeof(AchievementType)).Length];
        PlayerPrefs.SetString(SaveKey, ToJson(counters));
    }

    public void Load()
    {
        counters = Parse(PlayerPrefs.GetString(SaveKey, string.Empty));
    }

    public string ToJson()
    {
        return ToJson(Counters);
    }

    public void FromJson(string json)
    {
        counters = Parse(json);
        PlayerPrefs.SetString(SaveKey, ToJson(counters));
    }

    static string ToJson(int[] values)
    {
        StringBuilder json = new StringBuilder("{");
        foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
        {
            if (json.Length > 1)
            {
                json.Append(",");
            }
            // Each type is written as "Name":value under its enum name. Indexing by (int)type
            // assumes the enum values run from 0 to count - 1.
            json.Append("\"").Append(type.ToString()).Append("\":").Append(values[(int)type]);
        }
        return json.Append("}").ToString();
    }

    static int[] Parse(string json)
    {
        int[] values = new int[Enum.GetValues(typeof(AchievementType)).Length];
        // Missing or empty saved data gives all-zero counters. Types missing from the JSON also
        // stay zero, and numbers are cut down to int.
        if (string.IsNullOrEmpty(json))
        {
            return values;
        }

        JSONObject data = new JSONObject(json);
        foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
        {
            JSONObject field = data.GetField(type.ToString());
            if (field != null)
            {
                values[(int)type] = (int)field.f;
            }
        }
        return values;
    }
    #endregion

    #region Notices
    public void SetCanShow(bool value)
    {
        canShow = value;
    }

    public bool GetCanShow()
    {
        return canShow;
    }

    public Sprite GetSprite(AchievementType type)
    {
        // Sprite names are achi_ followed by the number of the enum value, so the atlas needs one
        // sprite per type.
        return UISupport.Instance.uiAtlas.GetSprite("achi_" + (int)type);
    }
    #endregion

    #region Achievement table
    public void LoadData()
    {
        string filePath = UISupport.GetPersistentPath() + FileName;

        // With no saved copy on disk, the Resources file is written to disk, and the list is read
        // from Resources rather than from the written file.
        if (!File.Exists(filePath))
        {
            WriteDefaultData();
            GSetting.ListAchievement = LoadDefaultData();
        }
        else
        {
            try
            {
                GSetting.ListAchievement = new List<Achievement>();
                using (StreamReader reader = new StreamReader(filePath))
                {
                    string line;
                    int count = 0;
                    // The first line is the header and is skipped, and reading stops at the first
                    // empty line. Any parse error falls back to the Resources copy and overwrites
                    // the saved file.
                    while ((line = reader.ReadLine()) != null && line != string.Empty)
                    {
                        if (count != 0)
                        {
                            GSetting.ListAchievement.Add(new Achievement(line.Split(',')));
                        }
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                WriteDefaultData();
                GSetting.ListAchievement = LoadDefaultData();
            }
        }

        Debug.Log("Loaded " + GSetting.ListAchievement.Count + " achievements");

        if (InitController.Instance != null)
        {
            InitController.Instance.loadedAchievementData = true;
        }
    }

    void WriteDefaultData()
    {
        try
        {
            TextAsset asset = Resources.Load(FileName.Replace(".csv", string.Empty), typeof(TextAsset)) as TextAsset;
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), asset.text);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    List<Achievement> LoadDefaultData()
    {
        TextAsset asset = Resources.Load(FileName.Replace(".csv", string.Empty), typeof(TextAsset)) as TextAsset;
        string[] lines = asset.text.Split('\n');

        List<Achievement> list = new List<Achievement>();
        for (int i = 1; i < lines.Length; i++)
        {
            // TrimEnd removes a carriage return left by Windows line endings. Lines with at most
            // one field, such as a trailing empty line, are skipped.
            string[] strs = lines[i].TrimEnd('\r').Split(',');
            if (strs.Length > 1)
            {
                list.Add(new Achievement(strs));
            }
        }
        return list;
    }

    public void SaveData()
    {
        // An empty list is not written, so the file on disk stays as it was.
        if (GSetting.ListAchievement.Count == 0)
        {
            return;
        }

        // The header and column order match the Achievement constructor, so LoadData can read the
        // file back.
        StringBuilder data = new StringBuilder("Id,Name,Condition,ConditionValue,EarnType,Earn\n");
        foreach (Achievement achievement in GSetting.ListAchievement)
        {
            data.Append(achievement.Id).Append(",")
                .Append(achievement.Name).Append(",")
                .Append(achievement.Condition.ToString()).Append(",")
                .Append(achievement.ConditionValue).Append(",")
                .Append(achievement.EarnType.ToString()).Append(",")
                .Append(achievement.Earn).Append("\n");
        }

        File.WriteAllText(UISupport.GetPersistentPath() + FileName, data.ToString());
    }
    #endregion
}
