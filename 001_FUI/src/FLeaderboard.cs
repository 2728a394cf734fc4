/*
 * Reads the player's total score and star count from player data, logs them, and reports each one
 * to the platform social layer under its own leaderboard id string.
 */
using UnityEngine;

public class FLeaderboard
{
	public static void RecordLevelScore(string completedMapName)
	{
		int totalScore;
		int totalStars;
		FApp.PlayerData.GetSalsaMapTotalScoresAndStars(out totalScore, out totalStars);
		
		FCoreUtil.Log("Would send leaderboard scores for: totalScore: {0}, totalStars: {1}", totalScore, totalStars);
		
		string idTotalScore = null;
		string idTotalStars = null;
		
		idTotalScore = "LEADERBOARD_TOTAL_SCORE_ID";
		idTotalStars = "LEADERBOARD_TOTAL_STARS_ID";
		
		FPlatformSocial.ReportScore(idTotalScore, totalScore);
		FPlatformSocial.ReportScore(idTotalStars, totalStars);
	}
}
