/*
 * Base type for achievement definitions read from XML. AllocateNodeForXmlNode picks the subclass
 * from the Type attribute, LoadXml then reads the GooglePlayID, and PostLoad runs after a
 * successful load. ReportProgress hands the subclass's progress fraction to FAchievementManager
 * and stops reporting once the achievement is Completed.
 */
using System.Xml;
using UnityEngine;
using System;

using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using FUtilEvents;


public abstract class FAchievement {

    // GPG event id
    public string AchievementID;

    // have we completed this achievement before? don't bother doing anything else if we have
    public bool Completed = false;

    protected FAchievement() {
    }


    public virtual float GetProgressFraction() {
        return 0.0f;
    }

    public virtual void ReportProgress() {
        
        if (!Completed) {
            float progressPercentage = GetProgressFraction();
            FAchievementManager.ReportProgress(AchievementID, progressPercentage);

            // A fraction of 1.0 or more latches Completed, so later calls skip reporting; e.g. 1.2
            // latches, 0.99 does not.
            if(progressPercentage >= 1.0f) {
                Completed = true;
            }
        }
    }

    
    public static void Log(string msg) {
    }

    public static void LogError(string msg) {
    }
        
    public virtual bool LoadXml(XmlElement root) {

        Log("FAchievement.LoadXml Called.");

        // GetAttribute returns an empty string for a missing attribute, which the IsNullOrEmpty
        // check rejects.
        AchievementID = root.GetAttribute("GooglePlayID");
        if (string.IsNullOrEmpty(AchievementID)) {
            LogError("Missing AchievementID for GooglePlayID");
            return false;
        }

        return true;
    }

    public virtual void PostLoad() {
    }


    public static FAchievement AllocateNodeForXmlNode(XmlNode xmlNode) {
        XmlElement xmlElement = xmlNode as XmlElement;
        if (xmlElement == null) {
            return null;
        }

        string nodeType = xmlElement.GetAttrib("Type", null);
        if (string.IsNullOrEmpty(nodeType)) {
            return null;
        }

        // Only "Stat" maps to a subclass; any other type yields null and the manager skips the
        // node.
        switch(nodeType) {
        case "Stat":
            return new FAchievementStat();
        default:
            return null;
        }
    }
}
