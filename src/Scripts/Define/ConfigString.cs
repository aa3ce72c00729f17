/// <summary>
/// Collects string keys as const fields for balances, unlocks, gifts, settings, saved player data,
/// database node names and mode flags. Most values equal their member names, but several do not.
/// Lookups use the value text, so renaming a member keeps the key, while editing a value addresses
/// a different key.
/// </summary>
public struct ConfigString
{
	// PlayerPref
	public const string PlayerDataVersion = "PlayerDataVersion";
	/// <summary>
	/// The values for Diamond, Live, Gold and LastTimeAddLiveKey carry a Player prefix that the
	/// member names lack.
	/// </summary>
	public const string Diamond = "PlayerDiamond";
	public const string Live = "PlayerLive";
	public const string Gold = "PlayerGold";
	public const string LastTimeAddLiveKey = "PlayerLastTimeAddLive";
	public const string DailyGiftReceived = "DailyGiftReceived";
	public const string DailyGiftUnlocked =  "DailyGiftUnlocked";
	public const string CheckDailyGiftTime = "CheckDailyGiftTime";
	public const string UnlockedLevel = "UnlockedLevel";
	public const string UnlockedEventSong = "UnlockedEventSong";
	public const string UnlockedBall = "UnlockedBall";
	public const string UnlockedRoad = "UnlockedRoad";
	public const string UnlockedAchievement = "UnlockedAchievement";
	public const string ReceivedAchievement = "ReceivedAchievement";
	//Setting
	public const string SoundOn = "SoundOn";
	public const string MusicOn = "MusicOn";
	/// <summary>
	/// The value ADSOn is capitalised differently from the member name AdsOn.
	/// </summary>
	public const string AdsOn = "ADSOn";
	public const string Language = "Language";
	//PLayerData save
	public const string SongScore = "SongScore";
	public const string DataVersion = "DataVersion";
	public const string LanguageVersion = "LanguageVersion";
	public const string Infinite24hLive = "Infinite24hLive";
	public const string AutoPlayOn = "AutoPlayOn";
	public const string AbTest = "ABTest";
	public const string LastSongId = "LastSongId";
	public const string CurrentFolderPath =  "CurrentFolderPath";
	public const string TimeResetFreeDiamon = "TimeResetFreeDiamon";
	public const string TimeResetFreeGold = "TimeResetFreeGold";
	public const string CurrBall = "CurrBall";
	public const string CurrRoad = "CurrRoad";
	public const string VIP = "VIP";
	public const string AchievementValue = "AchievementValue";
	public const string LastLoginDay = "LastLoginDay";
	/// <summary>
	/// The values of FirstLoginTimeInDay, Challenged and ChallengeRound are spelled differently
	/// from their names. Keep them as written so they match any key already stored under that text.
	/// </summary>
	public const string FirstLoginTimeInDay = "FirstTimeLoginDay";
	public const string Challenged = "Chanllenged";
	public const string ChallengeRound = "ChallegeRound";
	public const string CurrChallenge = "CurrChallenge";
	public const string RateLater = "RateLater";
	/// <summary>
	/// This is an Android permission name passed as-is, not a storage key.
	/// </summary>
	public const string STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
	/// <summary>
	/// The DBKey_ members drop that prefix from their values, for example DBKey_Users is "Users".
	/// </summary>
	public const string DBKey_LeaderBoards = "LeaderBoards";
	public const string DBKey_Total = "Total";
	public const string DBKey_Users = "Users";
	public const string DBKey_Links = "Links";
	public const string CurrentFolder = "CurrentFolder";
	public const string ThemeArray = "ThemeArray";

	// PlayerPref key
	public const string EndLessMode = "ENDLESS_MODE";
	public const string NewHighScore = "NEW_HIGHSCORE";
	public const string SongUnlockCount = "SongUnlockCount";
}
