/*
 * Holds build-wide settings (game name, promo key, portal and languages) with built-in defaults,
 * and overrides them from a settings XML document. load reads the file from the streaming assets
 * folder. If that file is missing or empty, it falls back to a bundled resource. The private
 * loaders copy only the attributes and elements that are present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;


public class BuildSettings
{
	public BuildSettings()
	{
	}

	public string GameName = "Mahjong";
	public string Promo = "promo2";
	public string Portal = "bfg";

	public string DefaultLanguage = "en";
	public string[] Languages = { "en" };

	public string PromoUrl
	{
		get
		{
			// Promo is inserted into a fixed address pattern, so the result reflects any value
			// loaded from XML.
			return string.Format("http://promo.example/{0}.xml", Promo);
		}
	}


	public bool hasLanguage(string languageName)
	{
		foreach (string language in Languages)
		{
			// The comparison ignores case and surrounding whitespace, so " EN" matches "en".
			if (language.ToLower().Trim() == languageName.ToLower().Trim())
			{
				return true;
			}
		}
		return false;
	}


	private void loadFromXml(XmlNode xmlNode)
	{
		if (xmlNode.Attributes["game"] != null)
		{
			GameName = xmlNode.Attributes["game"].Value;
		}

		if (xmlNode.Attributes["promo"] != null)
		{
			Promo = xmlNode.Attributes["promo"].Value;
		}

		XmlNode portalNode = xmlNode.SelectSingleNode("portal");
		if (portalNode != null)
		{
			if (portalNode.Attributes["name"] != null)
			{
				Portal = portalNode.Attributes["name"].Value;
			}
		}



		XmlNode languages = xmlNode.SelectSingleNode("languages");
		if (languages != null)
		{
            if (languages.Attributes["default"] != null)
            {
                DefaultLanguage = languages.Attributes["default"].Value;
            }

			// The default language always comes first, and later duplicates fail hasLanguage.
			// Example: default "de" with children en, de and EN gives ["de", "en"]. Without a
			// languages element, both fields keep their previous values.
			List<string> languageList = new List<string>();
			languageList.Add(DefaultLanguage);

			Languages = languageList.ToArray();

			foreach (XmlNode languageNode in languages.ChildNodes)
			{
				if (languageNode.Name == "language" && languageNode.Attributes["name"] != null)
				{
					var lang = languageNode.Attributes["name"].Value;
					// Languages is refreshed after each addition, so hasLanguage sees every entry so far.
					if (!hasLanguage(lang))
					{
						languageList.Add(lang);
						Languages = languageList.ToArray();
					}
				}
			}
			Languages = languageList.ToArray();
		}
	}


	private void loadFromXmlData(string text)
	{
		XmlDocument doc = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the text are not fetched.
		doc.XmlResolver = null;
		doc.LoadXml(text);

		var node = doc.SelectSingleNode("settings");
		loadFromXml(node);
	}


	public void load()
	{

		string filePath = Application.streamingAssetsPath + "/buildsettings.xml";
		if (File.Exists(filePath))
		{

			string content = File.ReadAllText(filePath);
		    if (!string.IsNullOrEmpty(content))
		    {
		        loadFromXmlData(content);
		        return;
		    }
		}

		var asset = Resources.Load("buildsettings") as TextAsset;
		loadFromXmlData(asset.text);
	}



}
