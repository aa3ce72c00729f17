/// <summary>
/// None is implicitly 0, and the other members carry explicit values 1 to 4.
/// </summary>
public enum SONG_PLAY_COST { None, Diamonds = 1, RewardVideo = 2, Live = 3, Free = 4}
