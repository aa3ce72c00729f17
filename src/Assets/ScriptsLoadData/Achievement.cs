/// <summary>
/// One achievement parsed from a split CSV line, with fields in the order Id, Name, Condition,
/// ConditionValue, EarnType, Earn. An unknown enum name or a non-number throws.
/// </summary>
[System.Serializable]
public class Achievement
{
    public int Id;
    public string Name;
    public AchievementType Condition;
    public int ConditionValue;
    public Currency EarnType;
    public int Earn;

    public Achievement(string[] strs)
    {
        Id = int.Parse(strs[0]);
        Name = strs[1];
        Condition = (AchievementType)System.Enum.Parse(typeof(AchievementType), strs[2]);
        ConditionValue = int.Parse(strs[3]);
        EarnType = (Currency)System.Enum.Parse(typeof(Currency), strs[4]);
        Earn = int.Parse(strs[5]);
    }
}
