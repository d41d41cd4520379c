/*
 * Keeps up to four player profiles, each a set of string key/value settings, plus the language and
 * the selected profile, all stored as one XML file named "data" under the persistent data path.
 * Profiles are keyed by a generated file name in insertion order; CurrentProfile holds that key,
 * and every get and set goes through CurrentProfileData. With no profile selected, setters do
 * nothing and getters return built-in defaults. createProfile, removeSelectedProfile and
 * selectProfile save at once, while set does not. A save without a prior load overwrites the file
 * with whatever is in memory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using UnityEngine;

public class ProfileMgr
{
	public const int MAXPROFILES = 4;
	public string LocLanguage = string.Empty;
	private string CurrentProfile = string.Empty;
	/// <summary>
	/// Maps file name to ProfileData in insertion order, so index-based access follows the order
	/// profiles were added.
	/// </summary>
	private OrderedDictionary Profiles = new OrderedDictionary();
	/// <summary>
	/// The next id is counter+1; the counter is saved to the file, so ids are not reused after a
	/// restart.
	/// </summary>
	private int ProfileCounter = 101;

	public ProfileMgr()
	{
	}

	public ProfileData createProfile(string name)
    {
		// An empty name or a full list returns null and saves nothing.
		if (name == string.Empty)
			return null;

		if (Profiles.Count >= MAXPROFILES)
			return null;

		// Read before the new profile is selected, so it starts with the current profile's
		// settings, or with the defaults if none is selected.
		int soundvol = getInt("sound");
		int musicvol = getInt("music");
		bool fullscreen = getBool("fullscreen");
		bool customCursor = getBool("customcursor");

		string profileFileName = string.Empty;
		// E.g. a counter of 101 gives "0000102"; the loop moves past any key already taken.
		while (true)
		{
			ProfileCounter++;
			profileFileName = "0000" + ProfileCounter;
			if (!Profiles.Contains(profileFileName))
				break;
		}

		ProfileData p = new ProfileData();
		p.Name = name;
		p.FileName = profileFileName;
		Profiles.Add(profileFileName, p);

		// The new profile becomes the selected one, so the following set calls write into it.
		CurrentProfile = profileFileName;

		set("sound", soundvol);
		set("music", musicvol);
		set("fullscreen", fullscreen);
		set("customcursor", customCursor);

		save();

		return p;
	}

	public bool removeSelectedProfile()
	{
		if (CurrentProfile == string.Empty)
			return false;

		if (Profiles.Contains(CurrentProfile))
		{
			Profiles.Remove(CurrentProfile);
			// Selects the last remaining profile, or none when the list is now empty (index -1).
			selectProfile(Profiles.Count - 1);
			save();
			return true;
		}
		return false;
	}

	public int getProfileCount()
    {
		return Profiles.Count;
	}

	public ProfileData getProfileByName(string name)
    {
		// Linear search that returns the first profile with this name, or null.
		ProfileData[] pds = new ProfileData[Profiles.Count];
		Profiles.Values.CopyTo(pds, 0);

		foreach (ProfileData pd in pds)
        {
			if (pd.Name == name)
				return pd;
		}

		return null;
	}

	public ProfileData getProfile(int index)
    {
		if (index < 0 || index >= Profiles.Count)
			return null;

		// Maps the position to a key through an ordered copy of the keys, then looks the profile
		// up by that key.
		string[] keys = new string[Profiles.Count];
		Profiles.Keys.CopyTo(keys, 0);

		return Profiles[keys[index]] as ProfileData;
	}

	public ProfileData selectProfile(int index)
    {
		ProfileData pd = getProfile(index);
		if (pd != null)
		{
			CurrentProfile = pd.FileName;
		}
		else
        {
			CurrentProfile = string.Empty;
		}

		save();

		return pd;
	}

	public string getFreePlayerName()
	{
		int playerCounter = 1;
		// E.g. with Player1 and Player2 taken, returns "Player3".
		while (getProfileByName("Player" + playerCounter) != null)
			playerCounter++;
		return "Player" + playerCounter;
	}

	public void load()
    {
		// With no file, all fields keep their defaults.
		if (!File.Exists(DataPath))
			return;

		string xmlStr = File.ReadAllText(DataPath);

		XmlDocument xmlDoc = new XmlDocument();
		// A null resolver stops the parser from fetching external entities or DTDs.
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(xmlStr);

		XmlNode xmlDataNode = xmlDoc.SelectSingleNode("data");
		if (xmlDataNode == null)
			return;

		// A missing attribute makes Value throw here.
		LocLanguage = xmlDataNode.Attributes["language"].Value;
		ProfileCounter = int.Parse(xmlDataNode.Attributes["counter"].Value);
		CurrentProfile = xmlDataNode.Attributes["current"].Value;

		foreach (XmlNode xmlNode in xmlDataNode.ChildNodes)
        {
			if (xmlNode.Name == "profile")
            {
				ProfileData p = new ProfileData();
				p.load(xmlNode);

				// For duplicate file names the first is kept, and loading stops once MAXPROFILES
				// are in the list.
				if (!Profiles.Contains(p.FileName))
				    Profiles.Add(p.FileName, p);

				if (Profiles.Count >= MAXPROFILES)
					break;
			}
		}
	}

	public void save()
    {
		// FileMode.Create truncates any existing file, so the whole state is written again on
		// every save.
		Stream textStream = new FileStream(DataPath, FileMode.Create);

		XmlTextWriter textWriter = new XmlTextWriter(textStream, System.Text.Encoding.UTF8);
		textWriter.Formatting = Formatting.Indented;

		textWriter.WriteStartDocument();

		textWriter.WriteStartElement("data");
		textWriter.WriteStartAttribute("language");
		textWriter.WriteValue(LocLanguage);
		textWriter.WriteEndAttribute();
		textWriter.WriteStartAttribute("counter");
		textWriter.WriteValue(ProfileCounter);
		textWriter.WriteEndAttribute();
		textWriter.WriteStartAttribute("current");
		textWriter.WriteValue(CurrentProfile);
		textWriter.WriteEndAttribute();


		string[] profKeys = new string[Profiles.Count];
		Profiles.Keys.CopyTo(profKeys, 0);

		foreach (string key in profKeys)
        {
			ProfileData p = Profiles[key] as ProfileData;
			textWriter.WriteStartElement("profile");
			p.save(textWriter);
			textWriter.WriteEndElement();
		}

		textWriter.WriteEndElement();

		textWriter.Close();
	}

	public void set(string key, string value)
	{
		ProfileData p = CurrentProfileData;
		if (p != null)
		{
			p.set(key, value);
		}
	}

	public void set(string key, int value)
	{
		ProfileData p = CurrentProfileData;
		if (p != null)
		{
			p.set(key, value);
		}
	}

	public void set(string key, bool value)
	{
		ProfileData p = CurrentProfileData;
		if (p != null)
		{
			// Booleans are stored as 1 or 0, and getBool reads any non-zero value as true.
			p.set(key, value ? 1 : 0);
		}
	}

	public bool getBool(string key)
	{
		return (getInt(key) != 0);
	}

	public int getInt(string key)
	{
		ProfileData p = CurrentProfileData;
		if (p == null)
		{
			int ret;
			// A default that is not a number, such as the empty string for an unknown key, reads
			// as 0.
			if (int.TryParse(ProfileData.getDefault(key), out ret))
				return ret;
			else
				return 0;
		}
		else
			return p.getInt(key);
	}

	public string getStr(string key)
	{
		ProfileData p = CurrentProfileData;
		if (p == null)
			return ProfileData.getDefault(key);
		else
			return p.getStr(key);
	}

	private string DataPath
	{
		get
		{
			return Application.persistentDataPath + "/" + "data";
		}
	}

	public string CurrentProfileFileName
    {
		get
		{
			return CurrentProfile;
		}
	}

	public string CurrentProfileName
    {
		get
		{
			if (CurrentProfile == string.Empty)
				return string.Empty;

			if (Profiles.Contains(CurrentProfile))
			{
				ProfileData p = Profiles[CurrentProfile] as ProfileData;
				return p.Name;
			}
			else
				return string.Empty;
		}
	}

	/// <summary>
	/// Null when nothing is selected or when CurrentProfile names a profile that is not in the
	/// list.
	/// </summary>
	public ProfileData CurrentProfileData
    {
		get
		{
			if (CurrentProfile == string.Empty)
				return null;
			if (Profiles.Contains(CurrentProfile))
				return Profiles[CurrentProfile] as ProfileData;
			else
				return null;
		}
	}










	public class ProfileData
	{
		public string Name = string.Empty;
		public string FileName = string.Empty;

		/// <summary>
		/// Values are stored as strings; ints are converted on set and parsed on get.
		/// </summary>
		private Dictionary<string, string> Map = new Dictionary<string, string>();

		public ProfileData()
		{
		}

		public void set(string key, string value)
		{
			if (Map.ContainsKey(key))
				Map[key] = value;
			else
				Map.Add(key, value);
		}

		public void set(string key, int value)
		{
			set(key, value.ToString());
		}

		public string getStr(string key)
		{
			if (Map.ContainsKey(key))
				return Map[key];
			return getDefault(key);
		}

		public int getInt(string key)
		{
			int value = 0;
			// A stored value that does not parse falls back to the default, and then to 0.
			if (Map.ContainsKey(key) && int.TryParse(Map[key], out value))
				return value;
			if (int.TryParse(getDefault(key), out value))
				return value;
			return 0;
		}

		internal void load(XmlNode xmlNode)
		{
			Name = xmlNode.Attributes["name"].Value;
			FileName = xmlNode.Attributes["filename"].Value;

			Map.Clear();
			foreach (XmlNode pNode in xmlNode.ChildNodes)
			{
				if (pNode.Name == "param")
				{
					string pkey = pNode.Attributes["name"].Value;
					string pvalue = pNode.Attributes["value"].Value;
					// For a duplicate param name the first value is kept.
					if (!Map.ContainsKey(pkey))
						Map.Add(pkey, pvalue);
				}

			}
		}

		internal void save(XmlTextWriter textWriter)
		{
			textWriter.WriteStartAttribute("name");
			textWriter.WriteValue(Name);
			textWriter.WriteEndAttribute();
			textWriter.WriteStartAttribute("filename");
			textWriter.WriteValue(FileName);
			textWriter.WriteEndAttribute();

			foreach (KeyValuePair<string, string> entry in Map)
			{
				textWriter.WriteStartElement("param");
				textWriter.WriteStartAttribute("name");
				textWriter.WriteValue(entry.Key);
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("value");
				textWriter.WriteValue(entry.Value);
				textWriter.WriteEndAttribute();
				textWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Defaults for the known keys; any other key gets an empty string.
		/// </summary>
		internal static string getDefault(string key)
		{
			switch (key)
			{
				case "sound": return "85";
				case "music": return "75";
				case "fullscreen": return "1";
				case "customcursor": return "1";
				case "maxlevel": return "0";
			}
			return string.Empty;
		}





	}


}
