/// <summary>
/// Property names with an explicit int base, numbered in declared order from ab = 0 to
/// videoads_show = 23.
/// </summary>
public enum User_Property : int
{
	ab = 0, bannerads_click, bannerads_show, ccol, cown, fullads_click, fullads_finish, fullads_show, iapltv, lvl, 
	play_time, scol, screen, session, session_duration, song_buy, song_end, song_start, sown, total_time, uid, videoads_click, 
	videoads_finish, videoads_show
};
