/*
 * Turns a Campaign XML element into chapters, plus a flat list of every map in document order.
 * Chapters and maps draw sequential indices from the two counters here while they are parsed. Any
 * invalid chapter or map makes the whole campaign load return null. After loading, the class
 * answers lookups by name and gives the order of play, always skipping maps flagged IsTest.
 */
using System.Collections.Generic;
using System.Xml;

public class FSalsaCampaign
{
    // *** PROTECTED MEMBERS ***
    protected int mNextChapterIndex;
    protected int mNextMapIndex;

    // *** PRIVATE METHODS ***
    private FSalsaCampaign()
    {
        Chapters = new List<FSalsaChapter>();
        Maps = new List<FSalsaMap>();
        Name = string.Empty;
        GameType = FSalsaGameType.None;

        mNextChapterIndex = 0;
        mNextMapIndex = 0;
    }

    // *** PUBLIC PROPERTIES ***
    public List<FSalsaChapter> Chapters { get; protected set; }
    public List<FSalsaMap> Maps { get; protected set; }
    public string Name { get; private set; }
    public FSalsaGameType GameType { get; private set; }

    // *** PUBLIC METHODS ***
    public static FSalsaCampaign CreateFromXML(XmlElement root)
    {
        // Returns null when the root is missing, is not named Campaign, has an empty Name, has a
        // GameType that is None or missing, or contains a chapter that fails.
        if (root == null)
        {
            return null;
        }

        if (root.Name != "Campaign")
        {
            return null;
        }

        FSalsaCampaign campaign = new FSalsaCampaign();

        campaign.Name = root.GetAttrib("Name", string.Empty);
        if (string.IsNullOrEmpty(campaign.Name))
        {
            return null;
        }

        campaign.GameType = root.GetAttribEnum("GameType", FSalsaGameType.None);
        if (campaign.GameType == FSalsaGameType.None)
        {
            return null;
        }

        // Only Chapter elements are read. Their maps are appended in order, so in a campaign that
        // loads, Maps[i].CampaignMapIndex equals i.
        foreach (XmlNode node in root.ChildNodes)
        {
            XmlElement child = node as XmlElement;
            if (child == null)
            {
                continue;
            }

            if (child.Name != "Chapter")
            {
                continue;
            }

            FSalsaChapter newChapter = FSalsaChapter.CreateFromXML(child, campaign);
            if (newChapter == null)
            {
                return null;
            }

            campaign.Chapters.Add(newChapter);
            for (int i = 0; i < newChapter.Maps.Count; ++i)
            {
                campaign.Maps.Add(newChapter.Maps[i]);
            }
        }

        return campaign;
    }

    /// <summary>
    /// Name matching is ordinal and case-insensitive by default, and the first match wins.
    /// </summary>
    public FSalsaChapter GetChapterWithName(string chapterName, bool caseSensitive = false)
    {
        System.StringComparison comparison = (caseSensitive == true) ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase;
        for (int numChapters = Chapters.Count, i = 0; i < numChapters; ++i)
        {
            if (string.Equals(Chapters[i].Name, chapterName, comparison) == true)
            {
                return Chapters[i];
            }
        }
        return null;
    }

    /// <summary>
    /// All three outputs stay -1 when the map is not found. The chapter index comes from scanning
    /// the chapters for the one whose list holds that exact map object.
    /// </summary>
    public bool GetChapterIndices(string mapName, bool caseSensitive, out int chapterIndex, out int chapterMapIndex, out int campaignMapIndex)
    {
        chapterIndex = -1;
        chapterMapIndex = -1;
        campaignMapIndex = -1;

        var map = GetMapWithName(mapName, caseSensitive);
        if (map == null)
        {
            return false;
        }

        chapterMapIndex = map.ChapterMapIndex;
        campaignMapIndex = map.CampaignMapIndex;

        for (int i = 0; i < Chapters.Count; i++)
        {
            if (Chapters[i].Maps.Contains(map))
            {
                chapterIndex = Chapters[i].ChapterIndex;
                return true;
            }
        }

        return false;
    }

    public FSalsaMap GetMapWithName(string mapName, bool caseSensitive = false)
    {
        System.StringComparison comparison = (caseSensitive == true) ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase;
        for (int numMaps = Maps.Count, i = 0; i < numMaps; ++i)
        {
            if (string.Equals(Maps[i].Name, mapName, comparison) == true)
            {
                return Maps[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The name must match exactly, case included. The search then steps past test maps. With maps
    /// A, T (test), B, the next map after A is B, and after B it is null.
    /// </summary>
    public FSalsaMap GetNextMap(string mapName)
    {
        for (int numMaps = Maps.Count, i = 0; i < numMaps; ++i)
        {
            if (Maps[i].Name == mapName)
            {
                int nextMapIdx = i + 1;
                while ((nextMapIdx < numMaps) && (Maps[nextMapIdx].IsTest == true))
                {
                    ++nextMapIdx;
                }
                return (nextMapIdx < numMaps) ? Maps[nextMapIdx] : null;
            }
        }
        return null;
    }

    public List<string> GetMapNames()
    {
        var ret = new List<string>();
        for (int numMaps = Maps.Count, i = 0; i < numMaps; ++i)
        {
            if (Maps[i].IsTest == false)
            {
                ret.Add(Maps[i].Name);
            }
        }
        return ret;
    }

    public FSalsaMap GetFirstMap()
    {
        for (int numMaps = Maps.Count, i = 0; i < numMaps; ++i)
        {
            if (Maps[i].IsTest == false)
            {
                return Maps[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Uses 1-based counting over non-test maps only. With A, T (test), B, n=1 gives A, n=2 gives
    /// B, and n&lt;=0 or n=3 gives null.
    /// </summary>
    public FSalsaMap GetNthMap(int n)
    {
        if (n <= 0)
        {
            return null;
        }

        for (int numMaps = Maps.Count, i = 0; i < numMaps; ++i)
        {
            if (Maps[i].IsTest == false)
            {
                --n;
                if (n <= 0)
                {
                    return Maps[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the value before incrementing, so the first call yields 0, then 1, and so on.
    /// </summary>
    public int GetAndIncrementNextChapterIndex()
    {
        ++mNextChapterIndex;
        return (mNextChapterIndex - 1);
    }

    public int GetAndIncrementNextMapIndex()
    {
        ++mNextMapIndex;
        return (mNextMapIndex - 1);
    }
}
