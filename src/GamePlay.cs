/*
 * Reads level names, in document order, from the bundled gameplay resource and finds a level's
 * position in that list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class GamePlay
{

	public string[] Levels;


	public GamePlay()
	{
	}


	public void load()
	{
		TextAsset asset = (TextAsset)Resources.Load("gameplay");

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(asset.text);

		var node = doc.SelectSingleNode("gameplay");

		List<string> levelList = new List<string>();

		foreach (XmlNode levelNode in node.ChildNodes)
		{
			if (levelNode.Name == "level")
			{
				string level = levelNode.Attributes["name"].Value;

				levelList.Add(level);
			}
		}

		Levels = levelList.ToArray();
	}


	public int getLevelIndex(string levelName)
	{
		// A linear search that returns the first matching index, or -1. load must run first, since
		// Levels is null until then.
		for (int i = 0; i < Levels.Length; ++i)
		{
			if (Levels[i] == levelName)
			{
				return i;
			}
		}

		return -1;
	}
}
