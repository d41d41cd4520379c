/*
 * Keeps a level as a list of layouts with a current index, and writes or reads it as XML. The
 * level element carries currentlayout, background and cutscene attributes; its layout children
 * hold dialog, ispy and colour attributes, and their tile children hold layer, x and y. Loading
 * from text clears first, then rebuilds each layout through Layout.addTile. Files are written to
 * the persistent data folder but read from Resources, and loadFromFile then names the level and
 * background after the asset.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class Level
{
	public int CurrentLayoutIndex;
	public string LevelName = string.Empty;
	public string BackGround = string.Empty;
	public readonly List<Layout> Layouts = new List<Layout>();
	public string CutScene = string.Empty;
	
	/// <summary>
	/// Null when the index is -1 after clear, or out of range, e.g. a loaded currentlayout beyond
	/// the layout count.
	/// </summary>
	public Layout CurrentLayout
	{
		get
		{
			return CurrentLayoutIndex >= 0 && CurrentLayoutIndex < Layouts.Count ? Layouts[CurrentLayoutIndex] : null;
		}
	}
	
	/// <summary>
	/// Starts with one layout selected, so CurrentLayout is not null after construction.
	/// </summary>
	public Level()
	{
		addLayout();
	}
	
	public void clear()
	{
		Layouts.Clear();
		CurrentLayoutIndex = -1;
		BackGround = string.Empty;
		LevelName = string.Empty;
	}
	
	/// <summary>
	/// Selects the new layout; loading relies on this to get back each layout it fills.
	/// </summary>
	public Layout addLayout()
	{
		Layouts.Add(new Layout());
		CurrentLayoutIndex = Layouts.Count - 1;
		return CurrentLayout;
	}
	
	/// <summary>
	/// Expects a valid current index. Keeps at least one layout and clamps the index, e.g. removing
	/// index 2 of three selects index 1.
	/// </summary>
	public void removeCurrentLayout()
	{
		Layouts.RemoveAt(CurrentLayoutIndex);
		if (Layouts.Count == 0)
		{
			Layouts.Add(new Layout());
		}
		if (CurrentLayoutIndex >= Layouts.Count)
		{
			CurrentLayoutIndex = Layouts.Count - 1;
		}
	}
	
	/// <summary>
	/// Writes attributes onto the element the caller has opened, so they come before any child
	/// element. Mode, transparency and colour are written only for layouts with a non-empty Ispy.
	/// Colour channels are scaled and truncated, e.g. 0.5 becomes 127 and loads back as 127/255.
	/// Alpha is not written.
	/// </summary>
	public void saveToXml(XmlTextWriter textWriter)
	{
		textWriter.WriteStartAttribute("currentlayout");
		textWriter.WriteValue(CurrentLayoutIndex);
		textWriter.WriteEndAttribute();
		textWriter.WriteStartAttribute("background");
		textWriter.WriteValue(BackGround);
		textWriter.WriteEndAttribute();
		textWriter.WriteStartAttribute("cutscene");
		textWriter.WriteValue(CutScene);
		textWriter.WriteEndAttribute();
			
		foreach (Layout layout in Layouts)
		{
			textWriter.WriteStartElement("layout");
			textWriter.WriteStartAttribute("dialog_before");
			textWriter.WriteValue(layout.DialogBefore);
			textWriter.WriteEndAttribute();
			textWriter.WriteStartAttribute("dialog_after");
			textWriter.WriteValue(layout.DialogAfter);
			textWriter.WriteEndAttribute();
			textWriter.WriteStartAttribute("ispy");
			textWriter.WriteValue(layout.Ispy);
			textWriter.WriteEndAttribute();
			if (layout.Ispy != string.Empty)
			{
				textWriter.WriteStartAttribute("ispymode");
				textWriter.WriteValue(Layout.mode2str(layout.IspyGameMode));
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("transparentispy");
				textWriter.WriteValue(layout.TransparentIspy);
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("colorr");
				textWriter.WriteValue((int)(layout.Color.r * 255));
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("colorg");
				textWriter.WriteValue((int)(layout.Color.g * 255));
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("colorb");
				textWriter.WriteValue((int)(layout.Color.b * 255));
				textWriter.WriteEndAttribute();
			}
			foreach (Tile tile in layout.Tiles)
			{
				textWriter.WriteStartElement("tile");
				textWriter.WriteStartAttribute("layer");
				textWriter.WriteValue(tile.Layer);
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("x");
				textWriter.WriteValue(tile.Position.x);
				textWriter.WriteEndAttribute();
				textWriter.WriteStartAttribute("y");
				textWriter.WriteValue(tile.Position.y);
				textWriter.WriteEndAttribute();
				textWriter.WriteEndElement();
			}
			textWriter.WriteEndElement();
		}
	}
	
	public void saveToStream(Stream stream)
	{
		// The writer is closed once the document is ended, which flushes the output.
		XmlTextWriter textWriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
		textWriter.Formatting = Formatting.Indented;
		textWriter.WriteStartDocument();
		textWriter.WriteStartElement("level");
		saveToXml(textWriter);
		textWriter.WriteEndElement();
		textWriter.WriteEndDocument();
		textWriter.Close();
	}
	
	public void saveToFile(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		// FileMode.Create replaces any existing file of that name.
		Stream stream = new FileStream(path, FileMode.Create);
		saveToStream(stream);
	}

	/// <summary>
	/// Appends to the current layouts, because each one comes from addLayout; the string overload
	/// clears first. Missing layout attributes fall back to empty strings, false and white with
	/// alpha 1, while tile attributes are required and parsed with int.Parse. A currentlayout
	/// attribute is taken as is; without it the first layout is selected. Returns false only when
	/// the index ends at -1.
	/// </summary>
	public bool loadFromXmlData(XmlNode levelNode)
	{
		XmlNodeList layoutsList = levelNode.ChildNodes;
		foreach(XmlNode layoutNode in layoutsList)
		{
			if (layoutNode.Name == "layout")
			{
				Layout layout = addLayout();
				layout.DialogBefore = layoutNode.Attributes["dialog_before"] != null ? layoutNode.Attributes["dialog_before"].Value : string.Empty;
				layout.DialogAfter = layoutNode.Attributes["dialog_after"] != null ? layoutNode.Attributes["dialog_after"].Value : string.Empty;
				layout.Ispy = layoutNode.Attributes["ispy"] != null ? layoutNode.Attributes["ispy"].Value : string.Empty;
				layout.TransparentIspy = layoutNode.Attributes["transparentispy"] != null ? bool.Parse(layoutNode.Attributes["transparentispy"].Value) : false;
				if (layoutNode.Attributes["colorr"] != null && layoutNode.Attributes["colorg"] != null && layoutNode.Attributes["colorb"] != null)
				{
					layout.Color = new Color(int.Parse(layoutNode.Attributes["colorr"].Value) / 255f,
						int.Parse(layoutNode.Attributes["colorg"].Value) / 255f,
						int.Parse(layoutNode.Attributes["colorb"].Value) / 255f,
						1);
				}
				else
				{
					layout.Color = Color.white;
				}
				// Without ispymode the layout keeps the enum default, SingleNormal.
				if (layoutNode.Attributes["ispymode"] != null)
				{
					layout.IspyGameMode = Layout.str2mode(layoutNode.Attributes["ispymode"].Value);
				}

				XmlNodeList tilesList = layoutNode.ChildNodes;
				foreach (XmlNode tileNode in tilesList)
				{
					if (tileNode.Name == "tile")
					{
						int layer = int.Parse(tileNode.Attributes["layer"].Value);
						int x = int.Parse(tileNode.Attributes["x"].Value);
						int y = int.Parse(tileNode.Attributes["y"].Value);
						layout.addTile(layer, new Vector2Int(x, y));
					}
				}
			}
		}
		CutScene = levelNode.Attributes["cutscene"] != null ? levelNode.Attributes["cutscene"].Value : string.Empty;
		BackGround = levelNode.Attributes["background"] != null ? levelNode.Attributes["background"].Value : string.Empty;
		// The level name follows the background attribute; loadFromFile overrides both with the
		// asset name.
		LevelName = BackGround;
		if (levelNode.Attributes["currentlayout"] != null)
		{
			CurrentLayoutIndex = int.Parse(levelNode.Attributes["currentlayout"].Value);
		}
		else
		{
			CurrentLayoutIndex = Layouts.Count > 0 ? 0 : -1;
		}
		return CurrentLayoutIndex != -1;
	}

	public bool loadFromXmlData(string text)
	{
		clear();
		XmlDocument xmlDocument = new XmlDocument();
		// A null resolver stops the parser from fetching external resources such as DTDs.
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(text);
		// Only a root element named level is accepted; otherwise the result is false and the level
		// stays cleared.
		XmlNode levelNode = xmlDocument.SelectSingleNode("level");
		if (levelNode == null)
		{
			return false;
		}
		return loadFromXmlData(levelNode);
	}
	
	public void loadFromFile(string levelName)
	{
		string path = "level/" + levelName;
		// Reads a Resources path without an extension, so levels load from bundled assets, not
		// from the folder that saveToFile writes to.
		TextAsset textAsset = (TextAsset)Resources.Load(path);
		loadFromXmlData(textAsset.text);
		BackGround = levelName;
		LevelName = levelName;
	}
}
