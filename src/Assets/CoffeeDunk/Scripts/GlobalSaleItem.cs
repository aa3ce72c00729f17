/*
 * Builds a time-limited sale offer from JSON, filling the inherited SaleItem fields.
 */
using UnityEngine;
using System;
public class GlobalSaleItem : SaleItem
{
    public double StartTime;
    public double EndTime;
    public GlobalSaleItem()
    {

    }

    public GlobalSaleItem(JSONObject json)
    {
        // Times are parsed as date strings and the offset is dropped via DateTime before
        // DTimeToUTime converts them. Enum.Parse throws if EarnType or BonusType names no Currency
        // member, and the integer fields are truncated from float.
        StartTime = PlayerData.DTimeToUTime(DateTimeOffset.Parse(json.GetField("StartTime").str).DateTime);
        EndTime = PlayerData.DTimeToUTime(DateTimeOffset.Parse(json.GetField("EndTime").str).DateTime);
        PackName = json.GetField("PackName").str;
        SalePercent = (int)json.GetField("SalePercent").f;

        PriceOld = json.GetField("PriceOld").f;
        PriceIdOld = json.GetField("PriceIdOld").str;
        PriceNew = json.GetField("PriceNew").f;
        PriceIdNew = json.GetField("PriceIdNew").str;


        EarnType = (Currency)Enum.Parse(typeof(Currency), json.GetField("EarnType").str);
        Earn = (int)json.GetField("Earn").f;
        BonusType = (Currency)Enum.Parse(typeof(Currency), json.GetField("BonusType").str);
        Bonus = (int)json.GetField("Bonus").f;
        Hours = (int)json.GetField("Hours").f;
    }
}
