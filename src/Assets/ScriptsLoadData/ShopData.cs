/*
 * Loads the shop item list into GSetting.ListShopItem from a CSV in the persistent data folder,
 * and writes it back with SaveData. If that file is missing or fails to parse, the bundled
 * shopconfig resource is used instead. Every load path ends in OnLoadDataDone, which applies
 * remote-config values to ad-priced items and then sets InitController's loadedShopData flag.
 * SaleItem is a flat copy of the fields shared by GlobalSaleItem and SpecialOfferItem.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Both copy constructors take the same eleven fields; neither sets EndCheck, which keeps its
/// default of 0.
/// </summary>
[System.Serializable]
public class SaleItem
{
    public string PackName;
    public int SalePercent;
    public float PriceOld;
    public string PriceIdOld;
    public float PriceNew;
    public string PriceIdNew;
    public Currency EarnType;
    public int Earn;
    public Currency BonusType;
    public int Bonus;
    public int Hours;
    public double EndCheck;

    public SaleItem()
    {
    }

    public SaleItem(GlobalSaleItem item)
    {
        PackName = item.PackName;
        SalePercent = item.SalePercent;
        PriceOld = item.PriceOld;
        PriceIdOld = item.PriceIdOld;
        PriceNew = item.PriceNew;
        PriceIdNew = item.PriceIdNew;
        EarnType = item.EarnType;
        Earn = item.Earn;
        BonusType = item.BonusType;
        Bonus = item.Bonus;
        Hours = item.Hours;
    }

    public SaleItem(SpecialOfferItem item)
    {
        PackName = item.PackName;
        SalePercent = item.SalePercent;
        PriceOld = item.PriceOld;
        PriceIdOld = item.PriceIdOld;
        PriceNew = item.PriceNew;
        PriceIdNew = item.PriceIdNew;
        EarnType = item.EarnType;
        Earn = item.Earn;
        BonusType = item.BonusType;
        Bonus = item.Bonus;
        Hours = item.Hours;
    }
}

public class ShopData : MonoBehaviour
{
    public static ShopData Instance;

    /// <summary>
    /// Only the first ShopData to wake becomes Instance; a later one does not replace it.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    /// <summary>
    /// A missing file makes this copy out and parse the bundled default. Otherwise the saved file
    /// is parsed, and any exception in reading or parsing a row falls back to that same default
    /// path.
    /// </summary>
    public void LoadData()
    {
        string filePath = UISupport.GetPersistentPath() + "shopconfig.csv";

        if (!System.IO.File.Exists(filePath))
        {
            WriteDefaultData();
            GSetting.ListShopItem = LoadDefaultData();

            OnLoadDataDone();
        }
        else
        {
            try
            {
                // If a row throws partway through, this partly filled list is replaced by the
                // defaults in the catch block.
                GSetting.ListShopItem = new List<ShopItem>();

                using (StreamReader strReader = new StreamReader(filePath))
                {
                    bool endOfFile = false;

                    int iBeginRow = 0;

                    while (!endOfFile)
                    {
                        string data_string = strReader.ReadLine();
                        // Reading stops at the first null or empty line, so a blank line in the
                        // middle drops every row after it. Row 0 is the header written by SaveData
                        // and is skipped below.
                        if (data_string == null || data_string == string.Empty)
                        {
                            endOfFile = true;
                            break;
                        }

                        if (iBeginRow != 0)
                        {
                            var strs = data_string.Split(',');

                            ShopItem item = new ShopItem(strs);

                            GSetting.ListShopItem.Add(item);
                        }

                        iBeginRow++;
                    }
                }

                OnLoadDataDone();
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);

                WriteDefaultData();
                GSetting.ListShopItem = LoadDefaultData();

                OnLoadDataDone();
            }
        }
    }

    /// <summary>
    /// Remote values are applied before the flag is set, so code waiting on loadedShopData sees the
    /// overridden ad-item names and amounts.
    /// </summary>
    void OnLoadDataDone()
    {
        Debug.Log("Loaded " + GSetting.ListShopItem.Count + " shop item");

        UpdateFreeItemRemoteConfig();

        if (InitController.Instance != null)
            InitController.Instance.loadedShopData = true;
    }

    public void WriteDefaultData()
    {
        try
        {
            // Resources paths omit the extension, so Replace turns the name into "shopconfig". A
            // missing resource leaves txtFail null, and the resulting exception is only logged, so
            // no file is written.
            TextAsset txtFail = Resources.Load("shopconfig.csv".Replace(".csv", string.Empty), typeof(TextAsset)) as TextAsset;
            string dataFail = txtFail.text;

            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "shopconfig.csv"), dataFail);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    /// <summary>
    /// Parses the bundled resource itself rather than the persistent copy, so it does not depend on
    /// WriteDefaultData succeeding. Exceptions from a bad row are not caught here and reach the
    /// caller.
    /// </summary>
    public List<ShopItem> LoadDefaultData()
    {
        TextAsset txtFail = Resources.Load("shopconfig.csv".Replace(".csv", string.Empty), typeof(TextAsset)) as TextAsset;

        string data_string = txtFail.text;

        string[] lines = data_string.Split('\n');

        List<ShopItem> listResult = new List<ShopItem>();

        int iBeginRow = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            if (iBeginRow != 0)
            {
                var strs = lines[i].Split(',');

                // Skips lines with fewer than two fields, such as the empty string after a
                // trailing newline.
                if (strs.Length > 1)
                {
                    ShopItem item = new ShopItem(strs);

                    listResult.Add(item);
                }
            }

            iBeginRow++;
        }

        return listResult;
    }

    public void SaveData()
    {
        // An empty list writes nothing and leaves any existing file as it is.
        if (GSetting.ListShopItem.Count == 0)
            return;

        // Ad-priced items are refreshed first, so the saved names and amounts match current remote
        // values.
        UpdateFreeItemRemoteConfig();

        if (System.IO.File.Exists(UISupport.GetPersistentPath() + "shopconfig.csv"))
            System.IO.File.Delete(UISupport.GetPersistentPath() + "shopconfig.csv");

        string data_string = string.Empty;

        // Column order matches what the ShopItem string-array constructor reads back. Names must
        // not contain commas, because rows are split on ',' when loaded.
        data_string += "Id,Name,EarnType,Earn,PriceType,Price,ShopType" + "\n";

        for (int j = 0; j < GSetting.ListShopItem.Count; j++)
        {
            string row = GSetting.ListShopItem[j].Id + ",";
            row += GSetting.ListShopItem[j].Name + ",";
            row += GSetting.ListShopItem[j].EarnType.ToString() + ",";
            // Invariant culture keeps '.' as the decimal point, so 1.5 is not written as "1,5" and
            // split into two columns.
            row += GSetting.ListShopItem[j].Earn.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
            row += GSetting.ListShopItem[j].PriceType.ToString() + ",";
            row += GSetting.ListShopItem[j].Price.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
            row += GSetting.ListShopItem[j].ShopType.ToString();

            data_string += row + "\n";
        }

        System.IO.File.WriteAllText(UISupport.GetPersistentPath() + "shopconfig.csv", data_string);
    }

    /// <summary>
    /// Only ADS-priced items earning DIAMOND, GOLD or LIVE are changed. For example, a remote
    /// AdsGold of 50 sets Name to "50 Golds" and Earn to 50, overwriting whatever the CSV held.
    /// </summary>
    void UpdateFreeItemRemoteConfig()
    {
        foreach (var shopItem in GSetting.ListShopItem)
        {
            if (shopItem.PriceType == Currency.ADS)
            {
                if (shopItem.EarnType == Currency.DIAMOND)
                {
                    int diamond = RemoteCfg.GetInt(RemoteKey.AdsDiamond);
                    shopItem.Name = diamond.ToString() + " Diamons";
                    shopItem.Earn = diamond;
                }
                else
                if (shopItem.EarnType == Currency.GOLD)
                {
                    int gold = RemoteCfg.GetInt(RemoteKey.AdsGold);
                    shopItem.Name = gold.ToString() + " Golds";
                    shopItem.Earn = gold;
                }
                else
                if (shopItem.EarnType == Currency.LIVE)
                {
                    int live = RemoteCfg.GetInt(RemoteKey.AdsLive);
                    shopItem.Name = live.ToString() + " Lives";
                    shopItem.Earn = live;
                }
            }
        }
    }
}
