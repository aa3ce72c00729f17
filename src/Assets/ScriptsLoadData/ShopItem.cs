/// <summary>
/// Holds one shop row: what is earned, what it costs and which shop type it belongs to. It is built
/// either empty or from the seven CSV columns that ShopData.SaveData writes.
/// </summary>
[System.Serializable]
public class ShopItem
{
    public int Id;
    public string Name;
    public Currency EarnType;
    public float Earn;
    public Currency PriceType;
    public float Price;
    public ShopType ShopType;

    public ShopItem()
    {
        Id = 0;
        Name = string.Empty;
        EarnType = Currency.NONE;
        Earn = 0;
        PriceType = Currency.NONE;
        Price = 0;
        ShopType = ShopType.TREASURE;
    }

    /// <summary>
    /// Expects at least seven fields; a missing field or an unparseable number or enum name throws.
    /// </summary>
    public ShopItem(string[] strs)
    {
        Id = int.Parse(strs[0]);
        Name = strs[1];
        EarnType = (Currency)System.Enum.Parse(typeof(Currency), strs[2]);
        Earn = float.Parse(strs[3], System.Globalization.CultureInfo.InvariantCulture);
        PriceType = (Currency)System.Enum.Parse(typeof(Currency), strs[4]);
        Price = float.Parse(strs[5], System.Globalization.CultureInfo.InvariantCulture);
        ShopType = (ShopType)System.Enum.Parse(typeof(ShopType), strs[6]);
    }
}
