/*
 * Tracks the XML data files a system was built from and lets a savegame carry them. Canonical
 * files are loaded from game assets through a parser callback and kept with their content hashes.
 * The current list starts as the same entries but is replaced when a loaded save header lists
 * different hashes. Saving writes a header (entry count, then each name and hash), then one
 * content string per current entry. Loading reads in the same order: LoadHeader comes before
 * LoadContents, which re-parses each stored string and throws FSavegameLoadException on failure.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Describes one data file: its name, the hash of its contents and the text itself. The text stays
/// null for files read straight from assets.
/// </summary>
public class FDataFileEntry
{
    public FDataFileEntry()
    {
    }

    public FDataFileEntry(string filename, byte[] hash, string dataContents)
    {
        Filename = filename;
        Hash = hash;

        DataContents = dataContents;
    }

    public string Filename { get; set; }

    public string DataContents { get; set; }

    public byte[] Hash { get; set; }

    public void SaveHeader(FSavegameWriter writer)
    {
        writer.Write(Filename);
        writer.Write(Hash, true);
    }

    public void LoadHeader(FSavegameReader reader)
    {
        Filename = reader.ReadString();
        Hash = reader.ReadByteArray(-1);
    }
}

public class FDataFileList
{
    /// <summary>
    /// Parses one loaded XML root into the owning system; returning false counts as a failed load.
    /// </summary>
    protected Func<XmlElement, bool> mLoadXmlFunc;
    protected string mLoggingName = "FDataFileList";

    protected List<FDataFileEntry> mCanonicalFileEntries = new List<FDataFileEntry>();
    protected List<FDataFileEntry> mCurrentFileEntries = new List<FDataFileEntry>();

    public FDataFileList(string loggingName, Func<XmlElement, bool> loadXmlFunc)
    {
        mLoggingName = loggingName;
        mLoadXmlFunc = loadXmlFunc;
    }

    public bool AddCanonicalFile(string filename)
    {
        byte[] hash;

        if (!LoadCanonicalFile(filename, out hash))
        {
            return false;
        }

        var entry = new FDataFileEntry(filename, hash, null);
        mCanonicalFileEntries.Add(entry);
        // The same entry object goes into both lists, so a later hash update is seen through
        // either list.
        mCurrentFileEntries.Add(entry);

        return true;
    }

    protected bool LoadCanonicalFile(string filename, out byte[] hash)
    {
        var root = FApp.LoadDataXmlAsset(filename, out hash, false);

        if (root == null)
        {
            return false;
        }
        else if (!mLoadXmlFunc(root))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The lists match only with equal counts and equal hashes at each index, so the same files in
    /// a different order are not canonical.
    /// </summary>
    public bool IsCanonical()
    {
        return CompareEntryListHashes(mCurrentFileEntries, mCanonicalFileEntries);
    }

    /// <summary>
    /// Rebuilds the current list by reloading every canonical file and refreshing any changed hash.
    /// On the first failure it returns false, with only the files before it restored.
    /// </summary>
    public bool RevertToCanonical()
    {
        mCurrentFileEntries.Clear();

        foreach (var cEntry in mCanonicalFileEntries)
        {
            byte[] hash;
            if (!LoadCanonicalFile(cEntry.Filename, out hash))
            {
                return false;
            }
            else if (!FCoreUtil.CompareByteArrays(hash, cEntry.Hash))
            {
                cEntry.Hash = hash;
            }

            mCurrentFileEntries.Add(cEntry);
        }

        return true;
    }

    public static bool CompareEntryListHashes(List<FDataFileEntry> list1, List<FDataFileEntry> list2)
    {
        if (list1.Count != list2.Count)
        {
            return false;
        }

        for (int i = 0; i < list1.Count; i++)
        {
            if (!FCoreUtil.CompareByteArrays(list1[i].Hash, list2[i].Hash))
            {
                return false;
            }
        }

        return true;
    }

    public void SaveHeader(FSavegameWriter writer)
    {
        writer.Write(mCurrentFileEntries.Count);

        foreach (var entry in mCurrentFileEntries)
        {
            entry.SaveHeader(writer);
        }
    }

    public bool LoadHeader(FSavegameReader reader)
    {
        var list = new List<FDataFileEntry>();
        var count = reader.ReadInt();

        for (int i = 0; i < count; i++)
        {
            var entry = new FDataFileEntry();
            entry.LoadHeader(reader);
            list.Add(entry);
        }

        // True means the save used exactly the current files, so the current list is kept.
        // Otherwise the save's entries, which have no contents yet, become current, and
        // LoadContents fills them in.
        var compareResult = CompareEntryListHashes(list, mCurrentFileEntries);
        if (!compareResult)
        {
            mCurrentFileEntries = list;
        }

        return compareResult;
    }

    public void SaveContents(FSavegameWriter writer)
    {
        foreach (var entry in mCurrentFileEntries)
        {
            string contents = entry.DataContents;

            // Canonical entries have no stored text, so the asset text is read again, and the save
            // holds full contents either way.
            if (contents == null)
            {
                // Attempt to load in from canonical location:
                byte[] hash;
                contents = FApp.LoadDataTextAsset(entry.Filename, out hash);
            }

            writer.Write(contents);
        }
    }

    public void LoadContents(FSavegameReader reader)
    {
        // Reads one string per current entry. This matches the count SaveContents wrote only when
        // LoadHeader has just run on the same save.
        foreach (var entry in mCurrentFileEntries)
        {
            entry.DataContents = reader.ReadString();

            var root = FCoreUtil.LoadXmlString(entry.DataContents);
            if (root == null)
            {
                throw new FSavegameLoadException();
            }

            if (!mLoadXmlFunc(root))
            {
                throw new FSavegameLoadException();
            }
        }
    }
}
