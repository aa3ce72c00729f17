/// <summary>
/// Four keys whose values equal their names, unlike ConfigString's Player-prefixed values.
/// </summary>
public struct DataString
{
    // PlayerPref
    public const string IsAdsOn = "IsAdsOn";
    public const string Gold = "Gold";
    public const string Diamond = "Diamond";
    public const string Live = "Live";
}
