/*
 * Loads a stat-goal achievement from XML, registers it with the achievement manager under its stat
 * after loading, and reports progress as the stat's current value divided by Goal, clamped to
 * 0..1. The stat value is read from the player data by a fixed set of stat names.
 */
using System.Xml;
using UnityEngine;

// An achievement of Type="Stat": done when a player stat reaches Goal.
// <Achievement Type="Stat" GooglePlayID="..." Stat="LevelsCompleted" Goal="3"/>
public class FAchievementStat : FAchievement
{
    public string StatID;
    public float Goal;

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        StatID = root.GetAttrib("Stat", string.Empty);
        Goal = root.GetAttrib("Goal", 0.0f);
        // A Goal of 0 or less is turned down here because Goal is the divisor in
        // GetProgressFraction.
        if (string.IsNullOrEmpty(StatID) || Goal <= 0.0f)
        {
            LogError("Stat achievement " + AchievementID + " needs a Stat and a Goal above 0");
            return false;
        }

        return true;
    }

    public override void PostLoad()
    {
        FAchievementManager.AddAchievementForStat(this, StatID);
    }

    public override float GetProgressFraction()
    {
        // Example: a stat of 2 with Goal 3 gives 0.667, and a stat of 5 with Goal 3 clamps to 1.
        return Mathf.Clamp01(GetStatValue() / Goal);
    }

    protected float GetStatValue()
    {
        FPlayerData playerData = FApp.PlayerData;
        if (playerData == null)
        {
            return 0.0f;
        }

        switch (StatID)
        {
        case "LevelsCompleted":
            return playerData.GetSalsaMapLevelsCompleted();
        case "TotalScore":
            return playerData.GetSalsaMapTotalScores();
        case "TotalStars":
            int totalScore;
            int totalStars;
            playerData.GetSalsaMapTotalScoresAndStars(out totalScore, out totalStars);
            return totalStars;
        // Unknown stat names, like missing player data, read as 0, so their progress stays 0.
        default:
            return 0.0f;
        }
    }
}
