/// <summary>
/// NONE is last at 2, so the default value 0 is GLOBAL_SALE.
/// </summary>
public enum SaleType
{
	GLOBAL_SALE,
	SPECIAL_OFFER,
	NONE
}
