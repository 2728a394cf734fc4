/*
 * Parses a Chapter element that belongs to a campaign into its ordered list of maps. The chapter
 * takes its index from the campaign counter and keeps its own counter to number maps within the
 * chapter. An empty name, a name that clashes with a chapter in an already registered campaign, or
 * any failing map makes it return null.
 */
using System.Collections.Generic;
using System.Xml;

public class FSalsaChapter
{
    // *** PROTECTED MEMBERS ***
    protected int mNextMapIndex;

    // *** PRIVATE METHODS ***
    protected FSalsaChapter(FSalsaCampaign campaign)
    {
        Campaign = campaign;
        Name = string.Empty;
        Maps = new List<FSalsaMap>();

        if (Campaign != null)
        {
            ChapterIndex = Campaign.GetAndIncrementNextChapterIndex();
        }
        else
        {
            ChapterIndex = -1;
        }

        mNextMapIndex = 0;
    }

    // *** PUBLIC PROPERTIES ***
    public FSalsaCampaign Campaign { get; protected set; }
    public int ChapterIndex { get; protected set; }
    public string Name { get; protected set; }
    public List<FSalsaMap> Maps { get; protected set; }

    // *** PUBLIC METHODS ***
    public static FSalsaChapter CreateFromXML(XmlElement root, FSalsaCampaign campaign)
    {
        if (root == null)
        {
            return null;
        }

        if (campaign == null)
        {
            return null;
        }

        if (root.Name != "Chapter")
        {
            return null;
        }

        FSalsaChapter chapter = new FSalsaChapter(campaign);

        chapter.Name = root.GetAttrib("Name", string.Empty);
        if (string.IsNullOrEmpty(chapter.Name))
        {
            return null;
        }

        // Compares case-insensitively, and only against campaigns already in
        // FSalsaCampaignManager; chapters of the campaign now being parsed are not yet there.
        if (FSalsaCampaignManager.GetChapterWithName(chapter.Name) != null)
        {
            return null;
        }

        foreach (XmlNode node in root.ChildNodes)
        {
            XmlElement child = node as XmlElement;
            if (child == null)
            {
                continue;
            }

            if (child.Name != "Map")
            {
                continue;
            }

            FSalsaMap newMap = FSalsaMap.CreateFromXML(child, campaign, chapter);
            if (newMap == null)
            {
                return null;
            }

            chapter.Maps.Add(newMap);
        }

        return chapter;
    }

    /// <summary>
    /// Returns the index before incrementing, giving 0, 1, 2 to the maps of this chapter in order.
    /// </summary>
    public int GetAndIncrementNextMapIndex()
    {
        ++mNextMapIndex;
        return (mNextMapIndex - 1);
    }
}
