/// <summary>
/// Shared enums for file kinds, effects, modes, income sources, screens, languages, obstacles,
/// layouts and tracked events. Each is numbered implicitly from zero unless a member is given an
/// explicit value. Adding a member in the middle of a list shifts every later value, which matters
/// wherever these are converted to int.
/// </summary>
public enum FileObjectType {
	Folder,
	File
};

public enum FlatEffectType
{
	INGAME_GOLD,
	INGAME_MISTERY,
	INGAME_NOTE,
	RECEIVE_LIVE,
	RECEIVE_GOLD,
	RECEIVE_DIAMOND
}

public enum GameMode { 
	NORMAL, 
	MY_SONG
};

public enum Income_Type
{
    /// <summary>
    /// NONE sits mid-list at 8, after DAILY_GIFT, and COLLECT_STARS ends the list at 11.
    /// </summary>
    IAP = 0, PLAY, VIDEO, VIDEO_X2, ACHIEVEMENT, SHARE, SHARING, DAILY_GIFT, NONE, HOURLY_GIFT, COLLECT_DIAMOND, COLLECT_STARS
};

public enum LOCATION_NAME
{
	POPUP_CLOSE,
	/// <summary>
	/// NONE aliases POPUP_CLOSE, so both equal 0 and HOME becomes 1. ToString on 0 may return
	/// either name.
	/// </summary>
	NONE = POPUP_CLOSE,
	HOME,
	SETTINGS,
	ACHIEVEMENT,
	SHOP,
	LEADERBOARD,
	FREE_GIFT,
	BALL_LIST,
	PREPARE_GAME,
	RESULT_GAME,
	CONTINUE_GAME,
	TIPS,
	DAILY_GIFT,
	LANGUAGE_SELECTION,
	SELECT_LOCALSONG,
	RATE_US,
	ACHIEVEMENT_POPUP,
	CREDIT,
	LOADING_GAME,
	DOWNLOAD_SONG,
	PLAY_GAME,
	UNLOCK_PUSH_SONG
};

public enum LOGIN_TYPE
{
    New_User = 0,
    Existing_User,
};

public enum Language
{
	English = 0,
	Spanish,
	French,
	German,
	Korean,
	Russian,
	Japanese,
	Portuguese,
	Vietnamese,
	Indonesian,
	ChineseSimplified,
	ChineseTraditional
};

public enum LeaderboardType
{
	GLOBAL, FRIEND
};

public enum LineMode { 
	THREE, 
	FOUR,
	/// <summary>
	/// OneLine aliases THREE, so both equal 0 and FOUR is 1.
	/// </summary>
	OneLine = THREE
};

public enum NoticeMessageId
{
	NONE,
	NOT_ENOUGH_GOLD,
	NOT_ENOUGH_DIAMON,
	NOT_ENOUGH_LIVE,
	UNLOCK_SONG,
	NOT_AVAIABLE,
	REWARD_VIDEO_UNAVAILABLE,
    FAILED_LOAD_FOLDER,
    FAILED_LOAD_FILE
}

public enum ObstascleType
{
	NONE, THREE_BALL, WHITE_GATE, BREAK, STATIC_FAKE_BALL, MOVE_FAKE_BALL, FOUR_BALL, TROLL_GATE, STATIC_REAL_BALL, MOVE_REAL_BALL, GOLD, MISTERY_BOX, COLOR_GATE
};

public enum PopUpAnimate
{
	SLIDEDOWN,
	FADEIN
}

public enum RectType
{
	FILL, 
    FIT,
    FILL_X,
    FILL_Y
};

public enum FIRE_EVENT
{
	/// <summary>
	/// Only Start is given an explicit value. Every later member, across all lines, continues
	/// counting up from it.
	/// </summary>
	Start = 0, Play, Continue, Finish,
	Button_Menu, Button_FreeVideo, Button_Share, Button_Tips, Button_Replay, 
	Button_DailyReward, Button_Shop, Button_Settings, Button_Rate_Us, Button_Remove_Ads,
	Wrong_Play, Wrong_Play_Fixed,
	First_Open_Game, 
	DailyReward_1, DailyReward_2, DailyReward_3, DailyReward_4, DailyReward_5,
	Change_Language, Change_Theme, Change_Ball,
	VideoNoneSkipable_Attempt, VideoNoneSkipable_Play,
	VideoNoneSkipable_Finish, VideoNoneSkipable_Loaded,
	VideoNoneSkipable_LoadFailed, VideoSkipable_Attempt,
	VideoSkipable_Play, VideoSkipable_Finish,
	PreviewSong,
	Facebook_Login, Facebook_Share, Twitter_Share,
	Friend_Rank_View, Global_Rank_View, Notifications_Click,
    LocalSong, LocalSong_Add, LocalSong_Remove,
	Join_Easter_Event,
	Change_Adn,
	FreeVideo_AutoOpen, FreeVideo_Click_Normal, FreeVideo_Click_Force,
	BannerAds_Show, BannerAds_Loaded, BannerAds_LoadFailed
}
