/// <summary>
/// Holds one special-offer sale pack: the JSON constructor reads a fixed set of named fields,
/// adding LoginDay to the SaleItem fields it fills, casting float numbers to int where needed and
/// parsing EarnType and BonusType as Currency enum names.
/// </summary>
public class SpecialOfferItem : SaleItem
{
    public int LoginDay;

    public SpecialOfferItem()
    { }

    public SpecialOfferItem(JSONObject json)
    {
        LoginDay = (int)json.GetField("LoginDay").f;
        PackName = json.GetField("PackName").str;
        SalePercent = (int)json.GetField("SalePercent").f;
        PriceOld = json.GetField("PriceOld").f;
        PriceIdOld = json.GetField("PriceIdOld").str;
        PriceNew = json.GetField("PriceNew").f;
        PriceIdNew = json.GetField("PriceIdNew").str;
        EarnType = (Currency)System.Enum.Parse(typeof(Currency), json.GetField("EarnType").str);
        Earn = (int)json.GetField("Earn").f;
        BonusType = (Currency)System.Enum.Parse(typeof(Currency), json.GetField("BonusType").str);
        Bonus = (int)json.GetField("Bonus").f;
        Hours = (int)json.GetField("Hours").f;
    }

}
