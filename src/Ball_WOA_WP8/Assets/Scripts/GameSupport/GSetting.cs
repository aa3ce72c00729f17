/*
 * Holds global game state as static fields that any script reads and writes: feature and debug
 * flags, the current mode and song, screen metrics, the four lane colors, and the song, shop and
 * achievement lists with their online copies. Init puts a subset of these back to their defaults.
 * Fields it leaves out, such as ListSong, ListShopItem, ListAchievement, the screen values and the
 * flags at the top, keep whatever they held. Nothing here loads data; other classes fill and read
 * the lists.
 */
using UnityEngine;

public class GSetting {

	public static bool 	IsRelease 				= false;
	public static bool 	IsAutoPlay 				= false;
	public static bool	IsTest					= false;
	public static bool	IsDisableEndlessMode	= false;
	public static bool	IsGodMode				= false;
	/// <summary>
	/// When true, song downloads use each song's ContentPath and GetOnlineConfigFile skips fetching
	/// the online song list.
	/// </summary>
	public static bool	IsUseContentTool		= false;
	public static bool 	IsActiveFacebook		= true;
    public static bool 	IsShowTimeInRoad		= false;
    public static bool 	IsShowChallenge 		= false;
	public static bool 	IsForScreenRecord 		= false;
	public static bool 	IsActiveCameraRadius 	= false;
	public static bool 	IsActiveCurvyRemote		= true;
    public static bool 	IsActiveAds 			= false;
    public static bool 	IsActiveNoteEvent 		= true;
	public static int	StartPlayTime			= 0;
	public static bool	IsFirstPlay				= false;
	/// <summary>
	/// On its first download attempt this song comes from streaming assets, not the remote server;
	/// loading the online song list replaces it with the first online song's path.
	/// </summary>
	public static string 	FirstSong 			= "Unity_TheFatRat_Tutorial.mp3";
	public static GameMode 	GameMode			= GameMode.NORMAL;
	public static int		SelectedId			= 0;
	public static int		DesignLevel			= 0;
	public static bool		IsEndless			= true;
	public static LineMode 	LineMode			= LineMode.THREE;
	public static string	SongPath			= "Iggy_Azalea_-_Fancy_ft._Charli_XCX_cut.mp3";
	public static string	MySongPath			= "";
	public static float		SongLength 			= 0f;
	public static float 	ScreenWidth;
	public static float		ScreenHeight;
	public static float		WidthRatio;
	
	public static float 	ScreenRatio;  				//	height/width
	
	public static float		BackgroundBaseScale 	= 2.35f;  		// height/width of background 
	
	
	public static Vector3	LeftPos;
	public static Vector3	RightPos;
	public static Vector3	TopPos;
	public static Vector3	BottomPos;
	
	public static float				RunColorTrapSpeed	= 10;
	/// <summary>
	/// Init swaps in a new empty list rather than clearing this one.
	/// </summary>
	public static System.Collections.Generic.List <FileObject>	AllFileObject	= new System.Collections.Generic.List <FileObject>();
	
	public static int				ColorCount = 4;
    
	/// <summary>
	/// Each channel is given on a 0–255 scale and divided by 255, e.g. 141/255f ≈ 0.553; the last
	/// value, 255/255f, is full alpha.
	/// </summary>
	public static Color[]			Colors	= {
		new Color(141/255f, 19/255f, 250/255f, 255/255f),
		new Color(245/255f, 223/255f, 15/255f, 255/255f),
		new Color(57/255f, 219/255f, 242/255f, 255/255f),
		new Color(246/255f, 50/255f, 127/255f, 255/255f)
    };

	/// <summary>
	/// Built from Colors during static initialization; Color is a struct, so the list holds copies,
	/// and later writes to the array do not reach it.
	/// </summary>
	public static System.Collections.Generic.List	<Color> ListColor = new System.Collections.Generic.List<Color>()
	{
		Colors[0],Colors[1],Colors[2],Colors[3]
	};
	public static float	ReduceIntensity			= 1.2f;                        		
	public static float Intensity				= 1f;                            	
	public static float TrollGateTimeToChangeColor = 1.5f;    
	public static bool 	IsNeedShowTreasureShop	= false;
	public static float	ShadownAlpha			= 0.5f;
	public static int		DieCount			= 0;
	public static bool	IsTryPlay				= false;
	public static int	TryPlayCount			= 0;
	public static System.Collections.Generic.List	<int>	SpecialBalls = new System.Collections.Generic.List<int>();

	/// <summary>
	/// After the online config loads, unlocked event songs are inserted at the front, so index 0 is
	/// not always FirstSong.
	/// </summary>
	public static System.Collections.Generic.List	<Song>	ListSong = new System.Collections.Generic.List<Song>();

    public static System.Collections.Generic.List<ShopItem> ListShopItem = new System.Collections.Generic.List<ShopItem>();

    public static System.Collections.Generic.List<Achievement> ListAchievement = new System.Collections.Generic.List<Achievement>();


	// Online Song Config
	public static System.Collections.Generic.List	<Song>	ListSongOnline = new System.Collections.Generic.List<Song>();
	public const string 		SONG_CONFIG_FILE = "songconfig.csv";
	public const string 		SONG_CONFIG_ABTEST_FILE = "songconfig.csv";

	// Online Shop Config
	public static System.Collections.Generic.List	<ShopItem>	ListShopItemOnline = new System.Collections.Generic.List<ShopItem>();
	public const string 		SHOP_CONFIG_FILE = "shopconfig.csv";


	
	// Online Achievement Config
	public static System.Collections.Generic.List	<Achievement>	ListAchievementOnline = new System.Collections.Generic.List<Achievement>();
	public const string 		ACHI_CONFIG_FILE = "achievementconfig.csv";


	public const string			IOS_APP_ID 			= "YOUR_IOS_APP_ID";

    public static System.Collections.Generic.List<GlobalSaleItem> ListGlobalSale = new System.Collections.Generic.List<GlobalSaleItem>();
	public static System.Collections.Generic.List<SpecialOfferItem> ListSpecialOffer = new System.Collections.Generic.List<SpecialOfferItem>();
	/// <summary>
	/// Init leaves saleType and saleItem as they are.
	/// </summary>
	public static SaleType saleType = SaleType.NONE;
    public static SaleItem saleItem;

    public static bool IsChallenge = false;

	public static Challenge	CurrentChallenge;
	public static bool IsShowChallengeFirstLoginDay = false;

	public static bool IsCanShowForceUpdate = true;

	public static bool IsInitContentTool;

    /// <summary>
    /// Assigns new arrays and lists instead of clearing the old ones, so a reference taken before
    /// the call still sees the old contents.
    /// </summary>
    public static void Init()
	{
		StartPlayTime					= 0;
		IsFirstPlay						= false;
		GameMode						= GameMode.NORMAL;
		LineMode 						= LineMode.THREE;
		SongLength 						= 0f;
		BackgroundBaseScale 			= 2.35f;	
		AllFileObject					= new System.Collections.Generic.List <FileObject>();
		
		ColorCount 						= 4;
		// The array is sized from ColorCount, set to 4 just above, so indices 0–3 are in range; a
		// larger count would leave the extra slots as default all-zero Color.
		Colors = new Color[ColorCount];
        Colors[0]						= new Color(141/255f, 19/255f, 250/255f, 255/255f);		
		Colors[1]						= new Color(245/255f, 223/255f, 15/255f, 255/255f);		
		Colors[2]						= new Color(57/255f, 219/255f, 242/255f, 255/255f);	
		Colors[3]						= new Color(246/255f, 50/255f, 127/255f, 255/255f);	
		ListColor						= new System.Collections.Generic.List<Color>();
		ListColor.Add(Colors[0]);
		ListColor.Add(Colors[1]);
		ListColor.Add(Colors[2]);
		ListColor.Add(Colors[3]);
		
		RunColorTrapSpeed				= 10;									
		
		IsEndless 						= true;
		
		IsTryPlay 						= false;
		TryPlayCount 					= 0;	
		
		ReduceIntensity					= 1.2f;                        			//	Change color intensity random when generating wall
		Intensity						= 1f;                            		//	Color intensity = change color when Enter a normal gate
		TrollGateTimeToChangeColor 		= 1.5f;    								//	Change color time when Enter a normal gate = change color when Enter a troll gate
		IsNeedShowTreasureShop			= false;
		ShadownAlpha 					= 0.5f;
		
		SpecialBalls = new System.Collections.Generic.List<int>();
		ListGlobalSale = new System.Collections.Generic.List<GlobalSaleItem>();
		ListSpecialOffer = new System.Collections.Generic.List<SpecialOfferItem>();
		
		IsChallenge						= false;
		IsShowChallengeFirstLoginDay 	= false;
		IsCanShowForceUpdate 			= true;
		EventSongUnlocking				= null;
	}

	/// <summary>
	/// Maps 0–255 channels to Unity's 0–1 range, e.g. (255, 128, 0, 255) gives about (1, 0.502, 0,
	/// 1); values above 255 are passed through without clamping.
	/// </summary>
	public static Color GetRGBColor(float R, float G, float B, float A)
	{
		return new Color(R/255f,G/255f,B/255f,A/255f);
	}

	/// <summary>
	/// When true and the NOTE_EVENT_EARN achievement value is below 3, loading the online song list
	/// also inserts the event song at the front of ListSong.
	/// </summary>
	public static bool isEventNote = false;
	public static double NoteEventStartTime;
	public static double NoteEventEndTime;
	public static string NoteEventUnlockSong;
	/// <summary>
	/// Init clears this to null.
	/// </summary>
	public static Song EventSongUnlocking;
}
