public enum Currency
{
	NONE,
	GOLD,
	DIAMOND,
	LIVE,
	ADS,
	USD,
	LIVE24H,
	ROAD,
	SONG,
	BALL,
	NOADS,
	VIP,
	AV,
	COMING_SOON,
	NOTE
}
