/*
 * Loads named cursor entries from an XML asset into a static table and tracks which entry is
 * current, showing or hiding the system cursor as input switches between gamepad and mouse. Init
 * must run first: it fills the table from each Cursor element, looks up the entry named Default
 * and hides the cursor. SetCursor, SetDefault and OnInputModeChanged then go through
 * FCursorEntry.SetActive, which stores the current entry and sets visibility from
 * FInputManager.GamepadMode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public static class FCursor
{
    /// <summary>
    /// Keyed by entry name, so a later Cursor element with the same name replaces the earlier one.
    /// </summary>
    static Dictionary<string, FCursorEntry> mCursors = new Dictionary<string, FCursorEntry>();

    public static FCursorEntry DefaultEntry { get; private set; }
    public static FCursorEntry CurrentEntry { get; private set; }

    public static void Init(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null) { return; }

        foreach (XmlElement xml in root.Elements())
        {
            if (xml.Name == "Cursor")
            {
                var entry = FCursorEntry.CreateFromXml(xml);
                if (entry != null) { mCursors[entry.Name] = entry; }
            }
        }

        DefaultEntry = GetEntry("Default");
        if (DefaultEntry == null)
        {
            FDebug.Error("Failed to find 'Default' cursor");
        }

        Cursor.visible = false;
    }

    public static void SetVisible(bool visible)
    {
        Cursor.visible = visible;
    }

    public static void OnInputModeChanged(bool gamepad)
    {
        if (gamepad)
        {
            SetVisible(false);
        }
        else
        {
            // Falls back to Default when no entry has been made current yet; if neither exists,
            // visibility is left unchanged.
            var entry = (CurrentEntry != null ? CurrentEntry : DefaultEntry);
            if (entry != null)
            {
                entry.SetActive();
                SetVisible(true);
            }
        }
    }

    public static FCursorEntry GetEntry(string name)
    {
        return mCursors.Get(name);
    }

    public static void SetCursor(string name)
    {
        var entry = GetEntry(name);
        // An unknown name falls back to the Default entry; with no Default, nothing changes.
        if (entry == null) { SetDefault(); }
        else { entry.SetActive(); }
    }

    public static void SetDefault()
    {
        if (DefaultEntry == null) { return; }
        DefaultEntry.SetActive();
    }

    public class FCursorEntry
    {
        public string Name;
        public Texture2D Texture;
        public Vector2 Hotspot = Vector2.zero;

        public FCursorEntry(string name, Texture2D texture, Vector2 hotspot)
        {
            Name = name;
            Texture = texture;
            Hotspot = hotspot;
        }

        public FCursorEntry()
        {
        }

        /// <summary>
        /// Fails on a null element, an empty Name or Texture attribute, or a texture the asset
        /// bundle manager does not return. Hotspot is optional and defaults to its current value.
        /// </summary>
        public bool LoadXml(XmlElement root)
        {
            if (root == null) { return false; }

            Name = root.GetAttrib("Name");
            if (string.IsNullOrEmpty(Name)) { return false; }

            string textureFilename = root.GetAttrib("Texture");
            if (string.IsNullOrEmpty(textureFilename)) { return false; }
            Texture = FAssetBundleManager.Get<Texture2D>(textureFilename);
            if (Texture == null)
            {                        
                return false;
            }

            Hotspot = root.GetAttrib("Hotspot", Hotspot);
            return true;
        }

        public static FCursorEntry CreateFromXml(XmlElement root)
        {
            FCursorEntry entry = new FCursorEntry();
            bool loaded = entry.LoadXml(root);
            if (loaded == false) { return null; }
            return entry;
        }

        public void SetActive()
        {
            // Re-activating the current entry returns early, so visibility is not recomputed.
            if (CurrentEntry == this) { return; }

            CurrentEntry = this;

            SetVisible(!FInputManager.GamepadMode);
        }
    }
}
