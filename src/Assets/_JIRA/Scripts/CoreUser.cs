/*
 * Keeps one persistent signed-in player and that player's friends, linking a Facebook login to a
 * Firebase account and mirroring scores and saved game state to the realtime database.
 * FacebookLogin starts the Facebook sign-in, and the token becomes a Firebase credential. When
 * Firebase reports the signed-in user, through FirebaseSDK's auth listener or right after FB.Init
 * when a token is cached, AuthStateChanged builds the UserEntry. On the first social connect the
 * remote profile is read and either restored into PlayerPrefs or created from local scores.
 * Friends are then fetched from the Graph API, resolved to account ids through the Links node and
 * loaded before onFriendLoaded fires.
 */
using System;
using System.Collections;
using Facebook.Unity;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Firebase.Messaging;
using System.Text;
using Firebase.RemoteConfig;

/// <summary>
/// Singleton that survives scene loads; other scripts reach it through instance, and FirebaseSDK
/// calls AuthStateChanged on it.
/// </summary>
public class CoreUser : MonoBehaviour{
    public delegate void FriendLoadedHandler();
    /// <summary>
    /// Raised by CompletedLoadFriend whenever friend loading ends, including on a Graph error or an
    /// empty friend list.
    /// </summary>
    public event FriendLoadedHandler onFriendLoaded;
    public static CoreUser instance;

    public delegate void LoggedHandler();
    /// <summary>
    /// Raised at the end of AuthStateChanged once user exists, without waiting for the
    /// first-connect database read to finish.
    /// </summary>
    public event LoggedHandler onLogged;

    /// <summary>
    /// Null until AuthStateChanged builds it; the guard there only builds a user while this is
    /// null, so a failed first-connect read resets it to allow a retry.
    /// </summary>
    public UserEntry user;

    [HideInInspector]
    public bool loadedFriend = false;

    /// <summary>
    /// Filled by HandleLoadFriends with entries holding only fbId and auId; ReloadFriends then
    /// binds each full profile into the same objects.
    /// </summary>
    private List<UserEntry> friendList = new List<UserEntry>();

	/// <summary>
	/// The first instance is kept across scenes and any later copy destroys itself, so instance
	/// always points at the surviving object.
	/// </summary>
	private void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        } else if (instance != null) {
            Destroy(this.gameObject);
        }
    }

    void Start () {
    }

    #region FB API
    /// <summary>
    /// OnInitFacebookComplete tries to build the user straight away when the SDK already holds an
    /// access token.
    /// </summary>
    public void InitializeFacebook() {
        Debug.Log("InitializeFacebook");
        FB.Init(OnInitFacebookComplete, OnFacebookHideUnity);
    }

    /// <summary>
    /// Does nothing while Firebase auth is not set up; if a Firebase user is already signed in,
    /// both sessions are signed out first so each call ends in a fresh login, and the overlay stays
    /// up until a failure path or CompletedLoadFriend hides it.
    /// </summary>
    public void FacebookLogin() {
        if (FirebaseSDK.instance.auth != null) {
            if (FirebaseSDK.instance.auth.CurrentUser == null) {
                var perms = new List<string>() { "public_profile", "email" , "user_friends" };
                FB.LogInWithReadPermissions(perms, FacebookLoginHandleResult);
                UISupport.Instance.ShowOverlay();
            }
            else {
                // Sign-out errors are only logged so the new login below still starts.
                try {
                    FirebaseSDK.instance.auth.SignOut();
                    FB.LogOut();
                } catch (Exception e) {
                    Debug.Log(e.Message);
                }

                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(perms, FacebookLoginHandleResult);
                UISupport.Instance.ShowOverlay();
            }
        }
    }

    /// <summary>
    /// On success the home screen is refreshed when it is the current view and the token is handed
    /// to Firebase; on failure or cancel only the overlay is hidden.
    /// </summary>
    protected void FacebookLoginHandleResult(IResult result) {
        Debug.Log(string.IsNullOrEmpty(result.Error) ? "Facebook login result received" : result.Error);
        if (FB.IsLoggedIn) {
            var aToken = AccessToken.CurrentAccessToken;
            if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.homeTrans) {
                HomeController.Instance.LoadSong(true);
                HomeController.Instance.CheckLoggedIn();
            }

            // The UserEntry is not built here; Firebase raises its auth state change after sign-in
            // and AuthStateChanged builds it.
            FacebookLoginFireBase(aToken.TokenString);
        }
        else {
            UISupport.Instance.HideOverlay();
        }
    }

    /// <summary>
    /// AuthStateChanged still needs a Firebase current user, so with no restored Firebase session
    /// this call changes nothing.
    /// </summary>
    private void OnInitFacebookComplete() {
        Debug.Log("OnInitFacebookComplete");
        if (AccessToken.CurrentAccessToken != null) {
            AuthStateChanged();
        }
    }

    private void OnFacebookHideUnity(bool isGameShown) {

    }

    #endregion
    /// <summary>
    /// Only the failure path is handled here; success is picked up through the Firebase auth
    /// StateChanged event.
    /// </summary>
    private void FacebookLoginFireBase(string accessToken) {
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);
        FirebaseSDK.instance.auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task => {
            if (task == null || task.IsFaulted || task.IsCanceled) {
                Debug.Log("Error");
                UISupport.Instance.HideOverlay();
                return;
            }
        });
    }

    /// <summary>
    /// Runs only while no user exists and both a Firebase user and a Facebook token are present, so
    /// repeated state-change events after login do not rebuild the user; any exception is logged
    /// and swallowed.
    /// </summary>
    public void AuthStateChanged() {
        try {
            if (user == null && FirebaseSDK.instance.auth != null && FirebaseSDK.instance.auth.CurrentUser != null && AccessToken.CurrentAccessToken != null) {
                // Read before anything else and set to 1 only after the remote read completes, so
                // a failed read leaves the first-connect path to run again next time.
                bool isFirstConnect = AchievementData.GetInt(AchievementType.FIRST_CONNECT_SOCIAL) == 0;
                // Built from the auth data now so ShowLoggedInPlayerInfor and onLogged below have
                // an entry while the database read is still pending.
                user = new UserEntry(FirebaseSDK.instance.auth.CurrentUser, AccessToken.CurrentAccessToken.UserId);

                if (isFirstConnect) {
                    // The profile under Users/auId decides whether to restore remote progress or
                    // create the profile from local data.
                    FirebaseSDK.instance.db.Child("Users").Child(user.auId).GetValueAsync().ContinueWithOnMainThread(task => {
                        if (task == null || task.IsFaulted || task.IsCanceled) {
                            if (task != null)
                                Debug.Log(task.Exception);

                            user = null;
                            UISupport.Instance.ShowNoticeMessage("Can't load the user. Please restart the game!");
                        } else if (task.IsCompleted) {
                            DataSnapshot snapshot = task.Result;
                            // An existing profile replaces the auth-built entry and its gameData
                            // overwrites local PlayerPrefs, so remote progress wins on the first
                            // social connect.
                            if (snapshot != null && snapshot.Value != null) {
                                Debug.Log("Exist User");
                                user = new UserEntry(snapshot);
                                user.RestoreGameData();

                                ReloadUI();
                            } else {
                                // New profile: local scores are uploaded, then Backup writes game
                                // data together with createdDate, which is set just before it
                                // because Backup sends it once and clears it.
                                Debug.Log("New User");
                                SaveProfile();
                                user.createdDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                user.Backup();
                            }

                            AchievementData.Instance.SetCanShow(false);
                            AchievementData.SetInt(AchievementType.FIRST_CONNECT_SOCIAL, 1);
                            AchievementUI.Instance.Init();

                            UISupport.Instance.ShowCurrency();
                            if (HomeController.Instance) {
                                SongItemData.Instance.LoadData();
                                HomeController.Instance.LoadSong(true);
                                HomeController.Instance.CheckHasAchivementClaim();
                            }

                            // Friend loading starts only after the profile is settled; it ends in
                            // CompletedLoadFriend, which hides the login overlay.
                            FB.API("/me/friends", HttpMethod.GET, HandleLoadFriends);
                        }
                    });
                }
                else {
                    // Later logins skip the remote read, so local scores overwrite the remote
                    // score map and no game data is restored.
                    Debug.Log("Old User");
                    SaveProfile();
                    FB.API("/me/friends", HttpMethod.GET, HandleLoadFriends);
                }
                // Runs without waiting for the read started above, so it is handed whichever entry
                // user holds at this moment.
                if (HomeController.Instance) {
                    Debug.Log("ShowLoggedInPlayerInfor");
                    HomeController.Instance.ShowLoggedInPlayerInfor(user);
                }

                if (onLogged != null) {
                    onLogged();
                }
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
        }
    }

    void ReloadUI() {
    }

    /// <summary>
    /// Rebuilds scores from positive best scores keyed by song path without ".mp3", plus a Total
    /// sum; for example a.mp3 at 120 and b.mp3 at 0 give {a:120, Total:120}, which SaveProfiles
    /// then pushes.
    /// </summary>
    private void SaveProfile() {
        user.scores = new Dictionary<string, int>();
        int total = 0;
        foreach (SongScore songScore in PlayerData.Instance.ListSongScore) {
            if (songScore.BestScore > 0) {
                user.scores[songScore.Path.Replace(".mp3", string.Empty)] = songScore.BestScore;
                total += songScore.BestScore;
            }
        }
        user.scores["Total"] = total;
        user.SaveProfiles();
    }

    /// <summary>
    /// A Graph error or an empty list completes at once; otherwise one Links lookup runs per
    /// friend, and friends without a Links entry are dropped.
    /// </summary>
    void HandleLoadFriends(IGraphResult result) {
        if (string.IsNullOrEmpty(result.Error)) {
            // Replaced rather than appended so logging in again does not duplicate friends.
            friendList = new List<UserEntry>();
            IDictionary<string, object> dict = result.ResultDictionary;
            List<object> friends = (List<object>)dict["data"];

            if (friends.Count == 0) {
                CompletedLoadFriend();
            }
            else {
                int totalFriend = 0;
                foreach (Dictionary<string, object> friend in friends) {
                    FirebaseSDK.instance.db.Child("Links").Child(friend["id"].ToString()).GetValueAsync().ContinueWithOnMainThread(task => {
                        // Counted even for failed lookups so ReloadFriends(true) still runs once
                        // every lookup has returned; the callbacks run on the main thread, so the
                        // shared counter is not raced.
                        totalFriend++;
                        if (task == null || task.IsFaulted || task.IsCanceled) {

                        }
                        else if (task.IsCompleted) {
                            DataSnapshot snapshot = task.Result;
                            if (snapshot != null && snapshot.Value != null) {
                                UserEntry entry = new UserEntry();
                                // Links maps a Facebook id to an account id, as written by
                                // SaveProfiles.
                                entry.fbId = snapshot.Key;
                                entry.auId = snapshot.Value.ToString();
                                friendList.Add(entry);
                            }
                        }
                        if (totalFriend == friends.Count) {
                            ReloadFriends(true);
                        }
                    });
                }

            }
        }
        else {
            CompletedLoadFriend();
        }
    }

    /// <summary>
    /// Reads each friend's profile and binds it into the existing entry, calling
    /// CompletedLoadFriend when the number of returned reads equals the list size; an empty list
    /// completes immediately.
    /// </summary>
    public void ReloadFriends(bool force=false) {
        if (loadedFriend || force) {
            int totalFriend = 0;
            if (friendList.Count > 0) {

                foreach (UserEntry friend in friendList) {
                    FirebaseSDK.instance.db.Child("Users").Child(friend.auId).GetValueAsync().ContinueWithOnMainThread(task => {
                        totalFriend++;
                        if (task == null || task.IsFaulted || task.IsCanceled) {

                        }
                        else if (task.IsCompleted) {
                            DataSnapshot snapshot = task.Result;
                            if (snapshot != null && snapshot.Value != null) {
                                // Bind merges into the entry, so score keys already present stay
                                // unless overwritten.
                                friend.Bind(snapshot);
                            }
                        }
                        if (totalFriend == friendList.Count) {
                            CompletedLoadFriend();
                        }
                    });
                }
            }
            else {
                CompletedLoadFriend();
            }
        }
    }

    public void CompletedLoadFriend() {
        Debug.Log("CompletedLoadFriend");
        UISupport.Instance.HideOverlay();
        loadedFriend = true;

        if (onFriendLoaded != null) {
            onFriendLoaded();
        }
    }

    /// <summary>
    /// Does nothing without a user; the total is recomputed from all positive best scores, for
    /// example 120, 80 and 0 give 200, and stored with score under the songID board.
    /// </summary>
    public void ReportScore(int score, string songID) {
        if (user!=null) {
            int total = 0;
            foreach (SongScore songScore in PlayerData.Instance.ListSongScore) {
                if (songScore.BestScore > 0) {
                    total += songScore.BestScore;
                }
            }

            user.SaveScores(songID, score, total);
        }
    }

    /// <summary>
    /// Collects the user and friends that have a score on boardId, sorts them highest first and
    /// writes 1-based ranks into each entry; scores 50, 90 and 70 give ranks 1, 2 and 3 to 90, 70
    /// and 50.
    /// </summary>
    public List<UserEntry> GetFriendList(string boardId) {
        List<UserEntry> userList = new List<UserEntry>();

        if (user!=null
            &&user.scores!=null
            && user.scores.ContainsKey(boardId)) {
            userList.Add(user);
        }

        for (int i = 0; i < friendList.Count; i++) {
            if (friendList[i].scores != null
                && friendList[i].scores.ContainsKey(boardId)) {
                userList.Add(friendList[i]);
            }
        }

        // Negating CompareTo makes the order descending; List.Sort is unstable, so tied scores
        // have no fixed order.
        userList.Sort((x, y) => -1*x.scores[boardId].CompareTo(y.scores[boardId]));

        for (int i = 0; i < userList.Count; i++) {
            userList[i].ranks[boardId] = i+1;
        }

        return userList;
    }

    /// <summary>
    /// When pausing, prefs are flushed and game data is backed up for a signed-in user; quitting
    /// only flushes prefs.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            PlayerPrefs.Save();
            if (user != null)
                user.Backup();
        }
    }

    void OnApplicationQuit() {
        PlayerPrefs.Save();
    }
}

/// <summary>
/// One player's record, either the local user or a friend; its fields mirror the children of
/// Users/auId.
/// </summary>
public class UserEntry {
    public string auId;
    public string fbId;
    public string name;
    public string photoUrl;
    /// <summary>
    /// Keyed by board id, which is a song path without ".mp3" or "Total".
    /// </summary>
    public Dictionary<string,int> scores = new Dictionary<string, int>();
    /// <summary>
    /// Filled by GetFriendList or by the leaderboard-row constructor.
    /// </summary>
    public Dictionary<string, long> ranks = new Dictionary<string, long>();

    public string gameData;
    public string createdDate;
    public string lastDate;
    public string lang;
    public string version;

    /// <summary>
    /// Path prefix for every profile write; set by the auth constructor and by Bind.
    /// </summary>
    public string profileKey;

    public UserEntry(){

    }

    /// <summary>
    /// Builds a leaderboard row whose snapshot key is the account id and whose value is the score;
    /// int.Parse throws if the value is not an integer.
    /// </summary>
    public UserEntry(DataSnapshot snapshot, string boardid, long rank) {
        auId = snapshot.Key;
        ranks[boardid] = rank;
        scores[boardid] = int.Parse(snapshot.Value.ToString());
    }

    /// <summary>
    /// Uses the large profile picture and hands it to LeaderboardUI when that screen exists.
    /// </summary>
    public UserEntry(FirebaseUser user, string fbId) {
        auId = user.UserId;
        this.fbId = fbId;
        name = user.DisplayName;
        profileKey = "/Users/" + auId;
        photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=large";
        if (LeaderboardUI.Instance != null) {
            LeaderboardUI.Instance.SetProfilePhoto(photoUrl);
        }

    }

    public UserEntry(DataSnapshot snapshot) {
        Bind(snapshot);
    }

    /// <summary>
    /// Nothing changes for an empty snapshot, and each field is copied only when its child exists,
    /// so absent children keep their current values.
    /// </summary>
    public void Bind(DataSnapshot snapshot) {
        if (snapshot.Value != null) {
            auId = snapshot.Key;
            profileKey = "/Users/" + auId;
            if (snapshot.Child("fbId").Value != null) {
                fbId = snapshot.Child("fbId").Value.ToString();
                photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=normal";
            }

            if (snapshot.Child("name").Value != null) {
                name = snapshot.Child("name").Value.ToString();
            }

            if (snapshot.Child("score").Value != null) {

                // The database returns nested objects as dictionaries; an entry that fails to
                // parse is skipped and the rest are still read.
                Dictionary<string, object> userScoreDic = (Dictionary<string, object>)snapshot.Child("score").Value;
                foreach (var score in userScoreDic) {
                    try {
                        scores[score.Key] = int.Parse(score.Value.ToString());
                    }
                    catch {

                    }
                }
            }

            if (snapshot.Child("gameData").Value != null) {
                gameData = snapshot.Child("gameData").Value.ToString();
            }

            if (snapshot.Child("lastDate").Value != null) {
                lastDate = snapshot.Child("lastDate").Value.ToString();
            }

            if (snapshot.Child("createdDate").Value != null) {
                createdDate = snapshot.Child("createdDate").Value.ToString();
            }

            if (snapshot.Child("lang").Value != null) {
                lang = snapshot.Child("lang").Value.ToString();
            }

            if (snapshot.Child("version").Value != null) {
                version = snapshot.Child("version").Value.ToString();
            }
        }
    }

    #region Backup
    /// <summary>
    /// Sends name, fbId, the Links index, the whole score map and one LeaderBoards entry per score
    /// in a single multi-path update; with auId u1 and scores {a:120}, it writes Users/u1/score and
    /// LeaderBoards/a/u1.
    /// </summary>
    public void SaveProfiles() {
        Debug.Log("SaveProfiles");
        if (auId != null) {
            var childUpdates = new Dictionary<string, System.Object>();
            childUpdates[profileKey + "/name"] = name;
            if (fbId != null) {
                childUpdates[profileKey + "/fbId"] = fbId;
                childUpdates["/Links/" + fbId] = auId;
            }

            if (scores != null) {
                Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>();
                foreach (var score in scores) {
                    dic[score.Key] = score.Value;
                    childUpdates["/LeaderBoards/" + score.Key + "/" + auId] = score.Value;
                }
                childUpdates[profileKey + "/score"] = dic;
            }
            FirebaseSDK.instance.db.UpdateChildrenAsync(childUpdates);
        }
    }

    /// <summary>
    /// Removes the profile, the Total board entry and one board entry per song level in
    /// GSetting.ListSong.
    /// </summary>
    public void Delete() {
        if (auId != null) {
            FirebaseSDK.instance.db.Child(profileKey).RemoveValueAsync();
            FirebaseSDK.instance.db.Child("/LeaderBoards/" + "Total/" + auId).RemoveValueAsync();
            foreach (Song song in GSetting.ListSong) {
                FirebaseSDK.instance.db.Child("/LeaderBoards/" + song.Level + "/" + auId).RemoveValueAsync();
            }

        }
    }

    /// <summary>
    /// Changes only this board and Total, in both the LeaderBoards nodes and the profile, while
    /// SaveProfiles replaces the whole score map.
    /// </summary>
    public void SaveScores(string boardId, int score, int total) {
        this.scores[boardId] = score;
        this.scores["Total"] = total;

        var childUpdates = new Dictionary<string, System.Object>();

        childUpdates["/LeaderBoards/" + boardId + "/" + auId] = score;
        childUpdates["/LeaderBoards/" + "Total/" + auId] = total;

        childUpdates[profileKey + "/score/" + boardId] = score;
        childUpdates[profileKey + "/score/" + "Total"] = total;

        FirebaseSDK.instance.db.UpdateChildrenAsync(childUpdates);
    }

    #endregion

    #region Backup with facebook id
    /// <summary>
    /// createdDate is sent once and then cleared, so later backups keep the stored creation time.
    /// </summary>
    public void Backup() {
        var childUpdates = new Dictionary<string, System.Object>();
        childUpdates[profileKey + "/gameData"] = GetGameData();
        childUpdates[profileKey + "/lastDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        childUpdates[profileKey + "/version"] = Application.version;

        if (createdDate != null) {
            childUpdates[profileKey + "/createdDate"] = createdDate;
            createdDate = null;
        }
        FirebaseSDK.instance.db.UpdateChildrenAsync(childUpdates);
    }

    /// <summary>
    /// Missing prefs read as 0 or an empty string; the keys must match the cases in RestoreGameData
    /// for a value to come back on restore.
    /// </summary>
    private string GetGameData() {
        var dict = new Dictionary<string, object> {
            {"PlayerDataVersion", PlayerPrefs.GetInt("PlayerDataVersion")},
            {"PlayerGold", PlayerPrefs.GetInt("PlayerGold")},
            {"PlayerDiamond", PlayerPrefs.GetInt("PlayerDiamond")},
            {"PlayerLive", PlayerPrefs.GetInt("PlayerLive")},
            {"PlayerLastTimeAddLive", PlayerPrefs.GetString ("PlayerLastTimeAddLive")},
            {"DailyGiftReceived", PlayerPrefs.GetInt ("DailyGiftReceived")},
            {"DailyGiftUnlocked", PlayerPrefs.GetInt ("DailyGiftUnlocked")},
            {"CheckDailyGiftTime", PlayerPrefs.GetString ("CheckDailyGiftTime")},
            {"UnlockedLevel", PlayerPrefs.GetString ("UnlockedLevel")},
            {"UnlockedBall", PlayerPrefs.GetString ("UnlockedBall")},
            {"UnlockedRoad", PlayerPrefs.GetString("UnlockedRoad")},
            {"UnlockedAchievement", PlayerPrefs.GetString("UnlockedAchievement")},
            {"ReceivedAchievement", PlayerPrefs.GetString("ReceivedAchievement")},
            {"SoundOn", PlayerPrefs.GetInt("SoundOn")},
            {"MusicOn", PlayerPrefs.GetInt("MusicOn")},
            {"ADSOn", PlayerPrefs.GetInt ("ADSOn")},
            {"Language", PlayerPrefs.GetInt("Language")},
            {"SongScore", PlayerPrefs.GetString("SongScore")},
            {"DataVersion", PlayerPrefs.GetInt("DataVersion")},
            {"LanguageVersion", PlayerPrefs.GetInt("LanguageVersion")},
            {"Infinite24hLive", PlayerPrefs.GetString("Infinite24hLive")},
            {"TimeResetFreeDiamon", PlayerPrefs.GetString("TimeResetFreeDiamon")},
            {"TimeResetFreeGold", PlayerPrefs.GetString("TimeResetFreeGold")},
            {"CurrBall", PlayerPrefs.GetInt("CurrBall")},
            {"CurrRoad", PlayerPrefs.GetInt("CurrRoad")},
            {"VIP", PlayerPrefs.GetInt("VIP")},
            {"RateLater", PlayerPrefs.GetInt("RateLater")},
            {"LastLoginDay", PlayerPrefs.GetString("LastLoginDay")},
            {"Chanllenged", PlayerPrefs.GetString("Chanllenged")},
            {"ChallegeRound", PlayerPrefs.GetInt("ChallegeRound")},
            {"CurrChallenge", PlayerPrefs.GetString("CurrChallenge")},
            {"UnlockedEventSong", PlayerPrefs.GetString("UnlockedEventSong")},
            {"AchievementValue", AchievementData.Instance.ToJson() }
        };
        return Facebook.Unity.Utilities.ToJson(dict);
    }

    /// <summary>
    /// Each known key goes back to PlayerPrefs as an int or a string according to its case, and
    /// unknown keys are ignored; PlayerData is then reloaded and migrated, so a stored version 2
    /// with a current version 4 runs UpdateVersion(3) and then UpdateVersion(4).
    /// </summary>
    public void RestoreGameData() {
        if (gameData != null) {
            var fbDict = Facebook.MiniJSON.Json.Deserialize(gameData);
            if (fbDict != null) {
                var dict = (Dictionary<string, System.Object>)fbDict;

                foreach (KeyValuePair<string, System.Object> pair in dict) {
                    switch (pair.Key) {
                        case "PlayerDataVersion":
                        case "PlayerGold":
                        case "PlayerDiamond":
                        case "PlayerLive":
                        case "DailyGiftReceived":
                        case "DailyGiftUnlocked":
                        case "SoundOn":
                        case "MusicOn":
                        case "ADSOn":
                        case "Language":
                        case "DataVersion":
                        case "LanguageVersion":
                        case "CurrBall":
                        case "CurrRoad":
                        case "VIP":
                        case "RateLater":
                        case "ChallegeRound":
                            DataUpdate_Int(pair);
                            break;

                        case "PlayerLastTimeAddLive":
                        case "CheckDailyGiftTime":
                        case "UnlockedLevel":
                        case "UnlockedBall":
                        case "UnlockedRoad":
                        case "UnlockedAchievement":
                        case "ReceivedAchievement":
                        case "SongScore":
                        case "Infinite24hLive":
                        case "TimeResetFreeDiamon":
                        case "TimeResetFreeGold":
                        case "LastLoginDay":
                        case "Chanllenged":
                        case "CurrChallenge":
                        case "UnlockedEventSong":
                            DataUpdate_String(pair);
                            break;

                        case "AchievementValue":
                            AchievementData.Instance.FromJson(pair.Value.ToString());
                            break;
                    }
                }

                // Flushes the restored values before PlayerData reloads from them.
                PlayerPrefs.Save();

                PlayerData.Instance.NormalLoad();
                if (PlayerData.Instance.GetVersion() < PlayerData.PlayerDataVersion) {
                    for (int version = PlayerData.Instance.GetVersion() + 1; version <= PlayerData.PlayerDataVersion; version++) {
                        PlayerData.Instance.UpdateVersion(version);
                    }
                    // Records the current version so the migration loop is not repeated.
                    PlayerPrefs.SetInt("PlayerDataVersion", PlayerData.PlayerDataVersion);
                }
            }
        }
    }

    /// <summary>
    /// Goes through the string form so any numeric type from the JSON parser works; values that do
    /// not parse as an int leave the pref unchanged.
    /// </summary>
    private void DataUpdate_Int(KeyValuePair<string, System.Object> pair) {
        int intValue = 0;
        if (int.TryParse(pair.Value.ToString(), out intValue)) {
            PlayerPrefs.SetInt(pair.Key, intValue);
        }
    }

    private void DataUpdate_String(KeyValuePair<string, System.Object> pair) {
        PlayerPrefs.SetString(pair.Key, pair.Value.ToString());
    }

    #endregion
}
