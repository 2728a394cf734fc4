using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;


public class FProfileManager
{
	private FProfileManager()
	{
	}

	/// NAME PROPERTIES

	public static string sOnlineProfileName		= "Online";
	public static string sOfflineProfileName	= "Offline";
	protected const string sProfilesFilename	= "PlayerProfiles.xml";
	protected const string sDefaultProfileName	= "Default";


	/// EVENTS

	// Registers event that occurs when the active profile has changed.
	// The access to FProfileManager.ActiveProfile will already be changed when
	// this event occurs.
	public static void AddActiveChangedEvent(Action action)
	{
		mActiveChanged -= action;
		mActiveChanged += action;
	}

	public static void RemoveActiveChangedEvent(Action action)
	{
		mActiveChanged -= action;
	}

	protected static event System.Action mActiveChanged = null;

	protected static event System.Action mProfileListChanged = null;


	/// INTERFACE

	public static Dictionary<string, Profile> Profiles
	{
		get { return sProfiles; }
	}

	public static List<Profile> ProfilesSorted
	{
		get
		{
			List<string> sorted = new List<string>(sProfiles.Keys);
			sorted.Sort((a, b) =>
			{
				if (a == b)
					return 0;
				if (a == sDefaultProfileName)
					return -1;
				if (b == sDefaultProfileName)
					return 1;

				return a.CompareTo(b);
			});

			var result = new List<Profile>(sProfiles.Count);
			foreach (var key in sorted)
			{
				result.Add(sProfiles[key]);
			}

			return result;
		}
	}
	
	// Get and sets the active profile.
	// When we set the profile, we require that values not be null so we don't get
	// in the habit of checking for null, which would be wrong here.
	public static Profile ActiveProfile
	{
		get
		{
			return sProfiles[sActiveProfileName];
		}
		set
		{
			if (sProfiles.ContainsKey(value.Name) && value.Name != sActiveProfileName)
			{
				// update the current active profile
				sProfiles[sActiveProfileName].Update();

				// do the new profile
				sActiveProfileName = value.Name;
				Save();

				if (FApp.PlayerData == null)
					return;

				int highest = FApp.PlayerData.HighestBuildNumberSeen;

				// Reset all the stuff that is specific to the active profile.
				FApp.ResetUpgradeableData();
				FApp.ReloadPlayerData();

				FApp.PlayerData.HighestBuildNumberSeen = highest;
				FApp.PlayerData.Save();

				if(mActiveChanged != null)
					mActiveChanged();
			}
		}
	}
	
	public static bool HasProfile(string profileName)
	{
		return sProfiles.ContainsKey(profileName);
	}

	public static bool SetActive(string profileName)
	{
		if (sProfiles.ContainsKey(profileName) && sProfiles[profileName] != null)
		{
			ActiveProfile = sProfiles[profileName];
			return true;
		}
		return false;
	}

	public static void Init()
	{
		sSaveFile = new FSaveFile(
			sProfilesFilename,		// filename
			true,	// usePersistentDataPath
			true,	// encrypt
			true, // binary
			true,	// saveNow
			true,	// markDirty
			null, null);

		// load the presets file
		sSaveFile.Load();

		// Parse it
		string profilesXml = sSaveFile.DataAsUTF8String;
		if (profilesXml == null)
		{
			// When the PlayerProfiles.xml does not exist, at first run
			// there won't be a file (for a fresh install), but
			// there will be a PlayerData.xml and a PlayerMeta.xml
			// file with legacy data in it.  Since those files
			// were all written in the online mode we populate one
			// profile representing what the legacy data was and
			// set it to online, and then add a profile (synced with
			// steam) and set it to active.
			PopulateDefault();
			AddProfile(sOnlineProfileName, true, false);	// online, syched with steam
			SetActive(sOnlineProfileName);
		}
		else
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				// read in the string as a document
				doc.LoadXml(profilesXml);
				XmlElement root = doc.DocumentElement;
				if (root == null)
					return;

				Load(root);
			}
			catch (System.Exception)
			{
				sProfiles.Clear();
				PopulateDefault();
			}
		}
	}
	
	// AddProfile is called with next to nothing to add a profile some
	// name to a dictionary of player profiles
	public static void AddProfile(string name, bool online, bool emulatedOnline)
	{
		if (name == null)
		{
			int letter = 'A';

			do
			{
				name = ((char)letter++).ToString();
			}
			while (sProfiles.ContainsKey(name));
		}

		if (sProfiles.ContainsKey(name))
			return;

		Profile profile = new Profile(name, online, emulatedOnline);
		sProfiles.Add(profile.Name, profile);
		Save();

		if (mProfileListChanged != null)
			mProfileListChanged();
	}

	public static void DeleteProfile(string name)
	{
		Profile old;
		if (sProfiles.TryGetValue(name, out old))
		{
			sProfiles.Remove(name);
			old.CleanUp();

			Save();

			if (mProfileListChanged != null)
				mProfileListChanged();
		}
	}


	/// PROTECTED HELPERS

	protected static void Save()
	{
		XmlElement el = FCoreUtil.CreateXmlDoc("Profiles", "Active", sActiveProfileName);
		foreach (var pair in sProfiles)
		{
			el.AppendChild(pair.Value.ToXmlElement(el.OwnerDocument));
		}

		sSaveFile.Save(el);
	}

	protected static void Load(XmlElement root)
	{
		Profile profile;
		XmlNodeList profiles = root.SelectNodes("Profile");
		foreach (XmlNode node in profiles)
		{
			profile = Profile.Create((XmlElement)node);
			sProfiles.Add(profile.Name, profile);
		}

		string active = root.GetAttribute("Active");
		if (sProfiles.ContainsKey(active))
		{
			sActiveProfileName = active;
		}
		else
		{
			sActiveProfileName = sDefaultProfileName;
		}
	}

	protected static void PopulateDefault()
	{
		Profile profile =
			new Profile(
				sDefaultProfileName,	// name
				true,					// online
				false,					// not pretend online
				"PlayerData.xml",		// local filename
				"PlayerMeta.xml");		// meta filename

		profile.Update();

		sProfiles.Add(sDefaultProfileName, profile);
		sActiveProfileName = sDefaultProfileName;
	}


	/// DATA

	protected static FSaveFile sSaveFile = null;
	protected static Dictionary<string, Profile> sProfiles =
		new Dictionary<string, Profile>();
	protected static string sActiveProfileName = null;


	/// PUBLIC CLASS Profile

	public class Profile
	{
		public Profile(
			string name,
			bool online,
			bool emulatedOnline,
			string localFilename	= null,
			string metaFilename		= null)
		{
			if (localFilename == null)
				localFilename = string.Format("PlayerData_{0}.xml", name);

			if (metaFilename == null)
				metaFilename = string.Format("PlayerMeta_{0}.xml", name);

			mName			= name;
			mLocalFilename	= localFilename;
			mMetaFilename	= metaFilename;
			mOnline			= online;
			mEmulatedOnline	= emulatedOnline;
		}

		public string Name				{ get { return mName; } }
		public DateTime SaveTime		{ get { return mSaveTime; } }
		public string LocalFilename		{ get { return mLocalFilename; } }
		public string MetaFilename		{ get { return mMetaFilename; } }

		public bool Online				{ get { return mOnline; } }
		public bool EmulatedOnline		{ get { return mEmulatedOnline; } }
		public bool OnlineNotEmulated	{ get { return mOnline && !mEmulatedOnline; } }
		public string Status
		{
			get
			{
				if (Active)
					Update();

				StringBuilder sb = new StringBuilder();
				sb.Append("Online: ");
				sb.Append(Online.ToString());

				if (Online)
				{
					sb.Append("\nEmulatedOnline: ");
					sb.Append(EmulatedOnline.ToString());
				}

				sb.Append("\nSave Time: ");
				sb.Append(mSaveTime.ToLongDateString());

				return sb.ToString();
			}
		}
		
		public bool Active
		{
			get { return this == FProfileManager.ActiveProfile; }
		}

		public bool IsDefault
		{
			get { return mName == sDefaultProfileName; }
		}

		public bool IsDeletable
		{
			get { return !(Active || IsDefault); }
		}

		public bool Empty
		{
			get { return mSaveTime == DateTime.MinValue; }
		}


		public override string ToString()
		{
			return string.Format("Profile '{0}': LocalFilename='{1}', MetaFilename='{2}', SaveTime={3}", mName, mLocalFilename, mMetaFilename, mSaveTime);
		}

		public void Update()
		{
			if (FApp.PlayerData != null)
			{
				mSaveTime = DateTime.Now;
			}
		}

		public static Profile Create(XmlElement profileXml)
		{
			string profileName		= profileXml.GetAttribute("Name");

			string localFilename	= profileXml.GetChildValue("LocalFilename", string.Empty);
			string metaFilename		= profileXml.GetChildValue("MetaFilename", string.Empty);

			if (localFilename == string.Empty)
				localFilename = profileXml.GetChildValue("Filename", string.Empty);

			if (metaFilename == string.Empty)
				metaFilename = localFilename.Replace("Data", "Meta");

			XmlElement onlineXml	= profileXml.GetChild("Online");

			bool online = false;
			bool emulatedOnline = false;
			if (onlineXml != null)
			{
				online = true;
				emulatedOnline = onlineXml.GetAttrib("Emulate", false);
				if (!FConfig.UseSteam  &&  !emulatedOnline)
					emulatedOnline = true;
			}

			var p = new Profile(
				profileName,
				online,
				emulatedOnline,
				localFilename,
				metaFilename);

			p.mOnline = online;
			p.mEmulatedOnline = emulatedOnline;
			p.mSaveTime = XmlConvert.ToDateTime(profileXml.GetChildValue("SaveTime", string.Empty), XmlDateTimeSerializationMode.Local);

			return p;
		}
		
		public XmlElement ToXmlElement(XmlDocument doc)
		{
			XmlElement profileXml = doc.CreateElement("Profile");
			
			profileXml.AddAttribute("Name", mName);

			if (Online)
			{
				profileXml.AddChild("Online", string.Empty, "Emulate", mEmulatedOnline);
			}
			else
			{
				profileXml.AddChild("Offline", string.Empty);
			}

			profileXml.AddChild("SaveTime", XmlConvert.ToString(mSaveTime, XmlDateTimeSerializationMode.Local));
			profileXml.AddChild("LocalFilename", mLocalFilename);
			profileXml.AddChild("MetaFilename", mMetaFilename);
			return profileXml;
		}

		public void CleanUp()
		{
			if (!IsDefault)
			{
				FSaveFile file = new FSaveFile(
					mLocalFilename,
					true,
					true,
					false,
					true,
					true);
				file.Delete();

				file = new FSaveFile(
					mMetaFilename,
					true,
					true,
					false,
					true,
					true);
				file.Delete();
			}
		}

		protected string mName = null;
		protected string mLocalFilename = null;
		protected string mMetaFilename = null;

		protected bool mOnline = false;
		protected bool mEmulatedOnline = false;
		protected DateTime mSaveTime = DateTime.MinValue;
	}
}
