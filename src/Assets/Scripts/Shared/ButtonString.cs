/// <summary>
/// Holds button identifier strings as const fields, each value spelled exactly as its member name.
/// The fields are grouped by prefix: achievement, shop, song, more_, home, settings, game,
/// challenge and music event. C# copies const values into every caller at compile time, so a
/// changed value reaches referencing code only after it is rebuilt. Any code that matches on the
/// text will then see the new spelling.
/// </summary>
public struct ButtonString
{  
    public const string achievement_claim = "achievement_claim";

    /// <summary>
    /// The _usd and _ads suffixes mark variants of the same action. song_unlock_ads,
    /// shop_ball_unlock_ads and shop_road_unlock_ads follow the same pattern.
    /// </summary>
    public const string shop_pay = "shop_pay";
    public const string shop_pay_usd = "shop_pay_usd";
    public const string shop_pay_ads = "shop_pay_ads";

    public const string song_play = "song_play";
    public const string song_try = "song_try";
    public const string song_unlock = "song_unlock";
    public const string song_unlock_ads = "song_unlock_ads";
    public const string song_ranking = "song_ranking";
    public const string song_facebook_login = "song_facebook_login";

	public const string more_live = "more_live";
	public const string more_diamond = "more_diamond";
	public const string more_gold = "more_gold";

	public const string home_lets_go = "home_lets_go";
	public const string home_home = "home_home";
	public const string home_shop = "home_shop";
	public const string home_setting = "home_setting";
	public const string home_free_item = "home_free_item";
	public const string home_achievement = "home_achievement";

	public const string home_sale_global = "home_sale_global";
	public const string home_sale_special = "home_sale_special";

	public const string shop_ball = "shop_ball";
	public const string shop_road = "shop_road";
	public const string shop_treasure = "shop_treasure";
	public const string shop_treasure_pay_vip = "shop_treasure_pay_vip";

	public const string shop_ball_unlock = "shop_ball_unlock";
	public const string shop_ball_unlock_ads = "shop_ball_unlock_ads";
	public const string shop_ball_select = "shop_ball_select";

	public const string shop_road_unlock = "shop_road_unlock";
	public const string shop_road_unlock_ads = "shop_road_unlock_ads";
	public const string shop_road_select = "shop_road_select";

	public const string setting_sound = "setting_sound";
	public const string setting_music = "setting_music";
	public const string setting_language = "setting_language";

	/// <summary>
	/// game_continue_ads and game_continue_diamond differ only by suffix, like the shop_pay
	/// variants.
	/// </summary>
	public const string game_continue_ads = "game_continue_ads";
    public const string game_continue_diamond = "game_continue_diamond";

	public const string game_end_home = "game_end_home";
	public const string game_end_replay = "game_end_replay";
	/// <summary>
	/// song_try_replay is grouped with the game_end entries but keeps its song_ prefix.
	/// </summary>
	public const string song_try_replay = "song_try_replay";
	public const string game_end_share = "game_end_share";

	public const string game_end_unlock_new_song = "game_end_unlock_new_song";
	public const string game_end_play_new_song = "game_end_play_new_song";
	public const string rate_us = "rate_us";

	/// <summary>
	/// home_challenge is listed with the challenge group, not with the home entries above.
	/// </summary>
	public const string home_challenge = "home_challenge";
	public const string challenge_start = "challenge_start";
	public const string challenge_claim = "challenge_claim";
	public const string challenge_double = "challenge_double";

	public const string music_event = "music_event";
	public const string buy_event_song = "buy_event_song";
}
