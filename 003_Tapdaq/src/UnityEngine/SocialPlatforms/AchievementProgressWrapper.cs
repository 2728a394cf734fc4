/*
 * Forwards achievement progress to Social.ReportProgress as a double, with no completion callback.
 */
using UnityEngine;

namespace UnityEngine.SocialPlatforms
{
	public class AchievementProgressWrapper
	{
		public AchievementProgressWrapper ()
		{
			
		}		
		public static void ReportAchievement (string achievementID, float percentComplete, bool showBanner)
		{
			Social.ReportProgress(achievementID, (double)percentComplete, null);
		}
	}
}
