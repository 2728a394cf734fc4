/*
 * Abstract map definition read from a Map element. CreateFromXML picks the subclass from the
 * campaign's GameType and assigns the chapter and campaign indices. It then calls the virtual
 * LoadFromXML, which reads attributes and the Scene, Par and Stars children. Subclasses override
 * LoadFromXML to set defaults before calling the base version and to read extra data after it.
 * GetStarsForScore turns a score into a rating from the three stored thresholds.
 */
using System.Collections.Generic;
using System.Xml;

public abstract class FSalsaMap
{
    // *** PRIVATE METHODS ***
    protected FSalsaMap()
    {
        ChapterMapIndex = -1;
        CampaignMapIndex = -1;
        Name = string.Empty;
        SceneName = string.Empty;
        AdditiveSceneNames = new List<string>();
        IsTest = false;
        InstructionString = string.Empty;
        StarScores = new List<int>();
        ParTime = -1f;
        AllowAds = true;
        NumberCollectibles = 1;
        ShowCountdown = false;
    }

    // *** PUBLIC PROPERTIES ***
    public int ChapterMapIndex { get; protected set; }
    public int CampaignMapIndex { get; protected set; }
    public string Name { get; protected set; }
    public string SceneName { get; protected set; }
    public List<string> AdditiveSceneNames { get; protected set; }
    public bool IsTest { get; protected set; }
    public string InstructionString { get; protected set; }
    public List<int> StarScores { get; protected set; }
    public float ParTime { get; protected set; }
    public bool AllowAds { get; protected set; }
    public int NumberCollectibles { get; protected set; }
    public bool ShowCountdown { get; protected set; }

    // *** PUBLIC METHODS ***
    public int GetStarsForScore(int score)
    {
        if (StarScores == null)
        {
            return 0;
        }

        if (StarScores.Count != 3)
        {
            return 0;
        }

        if (score >= StarScores[2])
        {
            return 3; // three
        }
        else if (score >= StarScores[1])
        {
            return 2; // two
        }
        else if (score >= StarScores[0])
        {
            return 1; // one
        }

        return 0; // none
    }

    /// <summary>
    /// Only Drop and Hook have map classes; any other type gives null, and CreateFromXML then
    /// fails.
    /// </summary>
    protected static FSalsaMap AllocateMapForGameType(FSalsaGameType gameType)
    {
        switch (gameType)
        {
            case FSalsaGameType.Drop:
                return new FSalsaDropMap();
            case FSalsaGameType.Hook:
                return new FSalsaHookMap();
        }
        return null;
    }

    public static FSalsaMap CreateFromXML(XmlElement root, FSalsaCampaign campaign, FSalsaChapter chapter)
    {
        if (root == null)
        {
            return null;
        }

        if (campaign == null)
        {
            return null;
        }

        if (chapter == null)
        {
            return null;
        }

        if (root.Name != "Map")
        {
            return null;
        }

        FSalsaMap map = AllocateMapForGameType(campaign.GameType);
        if (map == null)
        {
            return null;
        }

        // Indices are taken before loading, so a map that fails to load still uses up a number in
        // both counters.
        map.ChapterMapIndex = chapter.GetAndIncrementNextMapIndex();
        map.CampaignMapIndex = campaign.GetAndIncrementNextMapIndex();

        if (map.LoadFromXML(root) == false)
        {
            return null;
        }

        return map;
    }

    public virtual bool LoadFromXML(XmlElement root)
    {
        Name = root.GetAttrib("Name", string.Empty);

        if (string.IsNullOrEmpty(Name))
        {
            return false;
        }

        IsTest = root.GetAttrib("IsTest", IsTest);

        // The attribute value is treated as a localization key. If the lookup gives an empty
        // string, the raw value is kept.
        if (root.HasAttribute("InstructionString"))
        {
            InstructionString = root.GetAttrib("InstructionString", InstructionString);
            if (string.IsNullOrEmpty(InstructionString) == false)
            {
                string loc = FLoc.GetString(InstructionString, true);
                if (string.IsNullOrEmpty(loc) == false)
                {
                    InstructionString = loc;
                }
            }
        }

        NumberCollectibles = root.GetAttrib("NumberCollectibles", NumberCollectibles);
        AllowAds = root.GetAttrib("AllowAds", AllowAds);
        ShowCountdown = root.GetAttrib("ShowCountdown", ShowCountdown);

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement child = node as XmlElement;
            // The Scene name is required. Scene elements nested inside it are collected as
            // additive scenes, and each of those also needs a name.
            if (child.Name == "Scene")
            {
                SceneName = child.GetAttrib("Name", string.Empty);
                if (string.IsNullOrEmpty(SceneName))
                {
                    return false;
                }

                // additional scenes
                foreach (XmlElement additiveSceneElement in child.Elements("Scene"))
                {
                    string additiveSceneName = additiveSceneElement.GetAttrib("Name");
                    if (string.IsNullOrEmpty(additiveSceneName))
                    {
                        return false;
                    }
                    AdditiveSceneNames.Add(additiveSceneName);
                }

            }
            else if (child.Name == "Par")
            {
                ParTime = child.GetAttrib("Time", ParTime);
            }
            else if (child.Name == "Stars")
            {
                int one = child.GetAttrib("One", -1);
                int two = child.GetAttrib("Two", -1);
                int three = child.GetAttrib("Three", -1);
                // All three thresholds must be present, non-negative and non-decreasing. One=10,
                // Two=5 fails, and a missing attribute defaults to -1 and also fails.
                if ((one < 0) || (two < one) || (three < two) || (three < one))
                {
                    return false;
                }

                StarScores.Add(one);
                StarScores.Add(two);
                StarScores.Add(three);
            }
        }

        // With no Scene element the scene name falls back to the map name.
        if (string.IsNullOrEmpty(SceneName))
        {
            SceneName = Name;
        }

        return true;
    }
}
