/*
 * Static registry and reporter for achievements. Init loads Data/Achievements into a dictionary
 * keyed by GooglePlayID, activates the Play Games platform and signs the player in;
 * OnUserAuthenticated then pulls the store's completion states and syncs local progress. Progress
 * is only sent once initialization, sign-in and the store load have all finished, and earlier
 * ReportProgress calls are dropped. A second map from stat ID to achievements lets callers resync
 * only the achievements a stat affects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using FUtilEvents;

public class FAchievementManager {
	protected static bool mInitialized = false;
	protected static bool mAuthenticated = false;
	protected static bool mLoaded = false;

	protected static Dictionary<string, FAchievement> mAchievements = new Dictionary<string, FAchievement>();
	protected static Dictionary<string, List<FAchievement> > mAchievementsForStat = new Dictionary<string, List<FAchievement> >();

	protected static bool CanReportAchievements {
		get { return mInitialized && mAuthenticated && mLoaded; }
	}

	public static void Init() {

		// Only a fully loaded file sets mInitialized, so a failed load lets a later Init try
		// again; entries added before the failure stay in mAchievements.
		if (mInitialized) {
			return;
		}

		// Attempt to load Achievements.xml
		try {
			XmlElement documentRoot = FUtil.LoadXmlAsset("Data/Achievements");
			if (documentRoot == null) {
				FAchievement.LogError("Failed to load/parse Achievements.xml");
				return;
			}

			// Text and comment nodes, unknown Type values and definitions that fail LoadXml are
			// skipped without failing the whole load.
			foreach (XmlNode xmlChild in documentRoot.ChildNodes) {

				XmlElement xmlChildElement = xmlChild as XmlElement;
				if (xmlChildElement == null) {
					continue;
				}

				FAchievement achievement = FAchievement.AllocateNodeForXmlNode(xmlChild);
				if (achievement == null) {
					continue;
				}

				bool loadSuccess = achievement.LoadXml(xmlChildElement);
				if (!loadSuccess) {
					continue;
				}
				achievement.PostLoad();
				// A duplicate GooglePlayID makes Add throw, and the catch below turns that into a
				// failed Init.
				mAchievements.Add(achievement.AchievementID, achievement);
			}

		} catch (Exception e) {
			FAchievement.LogError(string.Format("Failed to load/parse achievement file: {0}", e.ToString()));
			return;
		}

		mInitialized = true;
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.Build();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();


		// Authentication runs asynchronously; on failure mAuthenticated stays false and every
		// report is dropped.
		if (!Social.Active.localUser.authenticated) {
			FAchievement.Log("Attempting to authenticate Social.localUser.");
			Social.localUser.Authenticate((bool success) => {
				if (success) {
					FAchievement.Log("Social.localUser.Authenticate() returned true!");
					OnUserAuthenticated();
				} else {
					FAchievement.LogError("Social.localUser.Authenticate() returned false!");
				}

			});
		} else {
			FAchievement.Log("Social.localUser was already authenticated.  Calling OnUserAuthenticated() directly.");
			OnUserAuthenticated();
		}
	}

	public static void AddAchievementForStat(FAchievementStat achievement, string statID) {
		List<FAchievement> achievementsForStat = null;
		// TryGetValue leaves the list null for an unknown stat, so the first achievement
		// registered for a stat creates its list.
		mAchievementsForStat.TryGetValue(statID, out achievementsForStat);
		if (achievementsForStat == null) {
			achievementsForStat = new List<FAchievement>();
			mAchievementsForStat[statID] = achievementsForStat;
		}
		achievementsForStat.Add(achievement);
	}

	public static void ShowAchievementsUI() {
		FAchievement.Log("Calling Social.ShowAchievementsUI()");
		Social.ShowAchievementsUI();
	}

	// Called when the user should be updated to the latest state (for instance, upon loading the game).
	public static void SyncAchievements() {
		if (mAchievements == null) {
			return;
		}

		foreach (KeyValuePair<string, FAchievement> kvp in mAchievements) {
			FAchievement achievement = kvp.Value;
			if (achievement == null) {
				continue;
			}

			achievement.ReportProgress();
		}
	}

	public static void SyncForStat(string statID) {
		List<FAchievement> achievementsForStat = null;
		mAchievementsForStat.TryGetValue(statID, out achievementsForStat);
		if (achievementsForStat == null) {
			return;
		}

		// Achievements already Completed return from ReportProgress without reporting.
		foreach (FAchievement achievement in achievementsForStat) {
			achievement.ReportProgress();
		}
	}

	public static bool StatHasAchievements(string statID) {
		List<FAchievement> achievementsForStat = null;
		mAchievementsForStat.TryGetValue(statID, out achievementsForStat);

		if (achievementsForStat == null) {
			return false;
		}

		if (achievementsForStat.Count <= 0) {
			return false;
		}

		return true;
	}

	public static FAchievement GetByName(string achievementName) {
		FAchievement target = null;
		// The key is the AchievementID read from GooglePlayID, so callers pass that ID rather than
		// a display name; unknown IDs yield null.
		mAchievements.TryGetValue(achievementName, out target);
		return target;
	}

	public static void SyncByName(string achievementName) {
		
		FAchievement achievementGoal = GetByName(achievementName);
		if(achievementGoal == null)
		{
			return;
		}
		
		achievementGoal.ReportProgress();
	}

	public static void ReportProgress(string achievementID, float fractionComplete) {

		if (!CanReportAchievements) {
			return;
		}

		// The indexer throws KeyNotFoundException for an ID that was not loaded.
		FAchievement achievement = mAchievements[achievementID];
		if(achievement.Completed)
		{
			return;
		}
		
		// Convert from percentage interval of [0, 1] to value in range [0, 100]
		float percentageCompleted = 100.0f * fractionComplete;

		// E.g. a fraction of 0.37 is sent as 37; anything reaching 100 marks the achievement
		// Completed so later calls return early.
		if(percentageCompleted >= 100)
		{
			achievement.Completed = true;
		}
		
		AchievementProgressWrapper.ReportAchievement(achievementID, percentageCompleted, true);
	}

	public static void OnUserAuthenticated() {
		mAuthenticated = true;

		FAchievement.Log("Calling Social.LoadAchievements() at " + DateTime.UtcNow.ToString());
		Social.LoadAchievements((IAchievement[] achievements) => {
			// The array of Achievement objects now loaded into memory. If Social.LoadAchievements failed, this array is empty.
			if (achievements == null) {
				FAchievement.Log("Social.LoadAchievements returned.  achievements is NULL!");
			} else {
				FAchievement.Log(string.Format("Loaded {0} Achievements for user. {1}", achievements.Length, DateTime.UtcNow.ToString()) );
			}

			if (achievements != null && achievements.Length > 0) {
				for(int i = 0; i < achievements.Length; ++i) {
					IAchievement iAch = achievements[i];

					// Achievements completed on the store are marked locally so they are never
					// reported again; store IDs not defined in the XML are ignored.
					if (iAch.completed && mAchievements.ContainsKey(iAch.id)) {
						mAchievements[iAch.id].Completed = true;
					}
				}
			}

			// mLoaded is set even when the store returned null or nothing, so reporting opens
			// regardless.
			mLoaded = true;

			// Pushes the current local progress of every achievement not yet completed.
			SyncAchievements();
		});
	}

	public static void ResetAchievements() {
	}
}
