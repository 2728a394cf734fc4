/*
 * Static registry of every loaded campaign. LoadCampaign reads an XML asset, parses it, and
 * refuses a campaign whose GameType or name is already registered. The lookups scan the campaigns
 * in load order and return the first hit. Chapter parsing also queries this registry to keep
 * chapter names unique across campaigns that are already loaded.
 */
using System.Collections.Generic;
using System.Xml;

public static class FSalsaCampaignManager
{
    // *** CONSTRUCTORS ***
    static FSalsaCampaignManager()
    {
        Campaigns = new List<FSalsaCampaign>();
    }

    // *** PRIVATE PROPERTIES ***
    private static List<FSalsaCampaign> Campaigns { get; set; }

    // *** PUBLIC METHODS ***
    public static bool LoadCampaign(string campaignFileName)
    {
        // Every failure returns false and leaves the list unchanged: an asset that won't load, a
        // campaign that fails to parse, or a duplicate.
        XmlElement root = FUtil.LoadXmlAsset(campaignFileName);
        if (root == null)
        {
            return false;
        }

        FSalsaCampaign campaign = FSalsaCampaign.CreateFromXML(root);
        if (campaign == null)
        {
            return false;
        }

        // At most one campaign per GameType, and names compared case-sensitively must also be
        // unique.
        if (GetCampaignOfType(campaign.GameType) != null)
        {
            return false;
        }

        if (GetCampaignWithName(campaign.Name) != null)
        {
            return false;
        }

        Campaigns.Add(campaign);
        return true;
    }

    public static FSalsaCampaign GetCampaignOfType(FSalsaGameType gameType)
    {
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            if (Campaigns[i].GameType == gameType)
            {
                return Campaigns[i];
            }
        }
        return null;
    }

    public static FSalsaCampaign GetCampaignWithName(string campaignName)
    {
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            if (Campaigns[i].Name == campaignName)
            {
                return Campaigns[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Always case-insensitive; this is the check FSalsaChapter uses against duplicate chapter
    /// names.
    /// </summary>
    public static FSalsaChapter GetChapterWithName(string chapterName)
    {
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            FSalsaChapter chapter = Campaigns[i].GetChapterWithName(chapterName, false);
            if (chapter != null)
            {
                return chapter;
            }
        }
        return null;
    }

    public static FSalsaMap GetMapWithName(string mapName, bool caseSensitive = false)
    {
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            FSalsaMap map = Campaigns[i].GetMapWithName(mapName, caseSensitive);
            if (map != null)
            {
                return map;
            }
        }
        return null;
    }

    /// <summary>
    /// A campaign that lacks the map, or where it is the last playable one, gives null, and the
    /// search moves on to the next campaign.
    /// </summary>
    public static FSalsaMap GetNextMap(string mapName)
    {
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            FSalsaMap map = Campaigns[i].GetNextMap(mapName);
            if (map != null)
            {
                return map;
            }
        }
        return null;
    }

    /// <summary>
    /// Gives one entry per campaign. A campaign whose maps are all test maps adds nothing.
    /// </summary>
    public static List<string> GetCampaignFirstMapNames()
    {
        var ret = new List<string>();
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            FSalsaMap map = Campaigns[i].GetFirstMap();
            if (map != null)
            {
                ret.Add(map.Name);
            }
        }
        return ret;
    }

    public static List<string> GetCampaignNames()
    {
        var ret = new List<string>();
        for (int numCampaigns = Campaigns.Count, i = 0; i < numCampaigns; ++i)
        {
            ret.Add(Campaigns[i].Name);
        }
        return ret;
    }
}
