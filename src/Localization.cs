/*
 * Loads one string table per configured language and serves lookups from the selected one. load
 * stores the build settings, then for each language key reads loc/<key>.xml from streaming assets,
 * falling back to Resources, and finally selects the default language. Tables are keyed by the
 * lower-cased, trimmed name attribute of their loc element, not by the file key. Any lookup that
 * misses returns the key itself.
 */
using System.Xml;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Localization
{
	public class Language
	{
		internal Language()
		{
		}
		
		/// <summary>
		/// An empty name leaves the table empty and unregistered. If a str name repeats, the last
		/// text wins.
		/// </summary>
		internal void loadFromXml(XmlNode xmlNode)
		{
			mName = xmlNode.Attributes["name"].Value;
			if (mName == string.Empty)
			{
				return;
			}
			
			XmlNodeList strings = xmlNode.ChildNodes;
			foreach (XmlNode t in strings)
			{
				if (t.Name == "str")
				{
					string key = t.Attributes["name"].Value;
					mStrings[key] = t.InnerText;
				}
			}
		}
		
		internal void loadFromXmlData(string text)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(text);
			// Reads the first loc element in the document.
			loadFromXml(xmlDocument.SelectNodes("loc")[0]);
		}
		    
		public string getString(string key)
		{
			if (!mStrings.ContainsKey(key))
			{
				return key;
			}
			return mStrings[key];
		}
		
		public string Name { get { return mName; } }
		
		private Dictionary<string, string> mStrings = new Dictionary<string, string>();
		private string mName = string.Empty;
	}
	
	private void loadFromXmlData(string text)
	{
		Language language = new Language();
		language.loadFromXmlData(text);
		// The first table loaded under a name wins; later ones with the same name are dropped.
		if (language.Name != string.Empty && !mLanguages.ContainsKey(language.Name.ToLower().Trim()))
		{
			mLanguages[language.Name.ToLower().Trim()] = language;
		}
	}
	
	private bool loadFromResources(string fileName)
	{
		TextAsset textAsset = (TextAsset)Resources.Load(fileName);
		if (textAsset != null)
		{
            loadFromXmlData(textAsset.text);
            return true;
		}
        return false;
	}
	
	private bool loadFromFile(string path)
	{
		if (!File.Exists(path))
		{
			return false;
		}
		string text = File.ReadAllText(path);
		// An empty file counts as not found, so loadLanguage tries Resources instead.
		if (!string.IsNullOrEmpty(text))
		{
			loadFromXmlData(text);
			return true;
		}
		return false;
	}
	
	private void loadLanguage(string locKey)
	{
		if (!loadFromFile(Application.streamingAssetsPath + "/loc/" + locKey + ".xml"))
		{
			loadFromResources("loc/" + locKey);
		}
	}
	
	public void load(BuildSettings buildSettings)
	{
		BuildSettings = buildSettings;
		foreach (string locKey in LocKeys)
		{
			loadLanguage(locKey);
		}
		selectLanguage(BuildSettings.DefaultLanguage);
	}
	
	/// <summary>
	/// Checks the configured keys, not the loaded tables, ignoring case and surrounding spaces.
	/// LocKeys is null until load has run.
	/// </summary>
	public bool hasLanguage(string languageName)
	{
		foreach (string locKey in LocKeys)
		{
			if (locKey.ToLower().Trim() == languageName.ToLower().Trim())
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// An unknown name leaves the current language unchanged.
	/// </summary>
	public void selectLanguage(string languageName)
	{
		if (!mLanguages.ContainsKey(languageName.ToLower().Trim()))
		{
			return;
		}
		mCurrentLanguage = mLanguages[languageName.ToLower().Trim()];
	}
	
	public string getString(string key)
	{
		if (mCurrentLanguage == null)
		{
			return key;
		}
		return mCurrentLanguage.getString(key);
	}

	public string[] LocKeys { get { return BuildSettings != null ? BuildSettings.Languages : null; } }
	public string CurrentLanguage { get { return mCurrentLanguage != null ? mCurrentLanguage.Name : string.Empty; } }
	
	private BuildSettings BuildSettings = null;
	
	private Language mCurrentLanguage = null;
	private Dictionary<string, Language> mLanguages = new Dictionary<string, Language>();
}
