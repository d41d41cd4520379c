/*
 * Holds a game mode and a list of named objects with position and rotation, and reads and writes
 * them as XML: the mode as an attribute and each object as an obj element. parseObjectName splits
 * marker suffixes off an object name.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class IspyData
{

	public class ObjectData
	{


		public ObjectData(string name, Vector2 position, float rotation)
		{
			Name = name;
			Position = position;
			Rotation = rotation;
		}

		public string Name = string.Empty;
		public Vector2 Position = new Vector2(0,0);
		public float Rotation;
	};


	public Layout.IspyMode GameMode;

	public List<ObjectData> Objects = new List<ObjectData>();


    public IspyData()
    {
    }

	/// <summary>
	/// A trailing '-' sets identical and is removed. Then a trailing '1' or '2' is removed, with
	/// second true only for '2'. Example: "lamp2-" gives "lamp" with second and identical true;
	/// "lamp1" gives "lamp" with both false. Other names come back unchanged.
	/// </summary>
	public static string parseObjectName(string name, out bool second, out bool identical)
	{
		identical = false;

		if (name == string.Empty)
		{
			second = false;
			return string.Empty;
		}

		var lastChar = name[name.Length - 1];

		if (lastChar == '-')
		{
			identical = true;
			name = name.Remove(name.Length - 1);
			lastChar = name[name.Length - 1];
		}

		if (lastChar == '1' || lastChar == '2')
		{
			second = (lastChar == '2');
			return name.Substring(0, name.Length - 1);
		}

		second = false;
		return name;
	}

	public void saveToXml(XmlTextWriter textWriter)
	{
	    // The mode is written as an attribute of the element the caller has open, so this must run
	    // before any content is written into that element.
	    textWriter.WriteStartAttribute("mode");
		textWriter.WriteValue(Layout.mode2str(GameMode));
		textWriter.WriteEndAttribute();

		foreach (var objData in Objects)
		{
			textWriter.WriteStartElement("obj");
			textWriter.WriteStartAttribute("name");
			textWriter.WriteValue(objData.Name);
			textWriter.WriteEndAttribute();
			textWriter.WriteStartAttribute("px");
			textWriter.WriteValue(objData.Position.x);
			textWriter.WriteEndAttribute();
			textWriter.WriteStartAttribute("py");
			textWriter.WriteValue(objData.Position.y);
			textWriter.WriteEndAttribute();
			textWriter.WriteStartAttribute("rot");
			textWriter.WriteValue(objData.Rotation);
			textWriter.WriteEndAttribute();
			textWriter.WriteEndElement();
		}
	}

	public bool loadFromXml(XmlNode xmlNode)
	{
		// Objects is emptied first, so a throw on a later obj leaves only the objects read before
		// it.
		Objects.Clear();

		// Mode, name, px, py and rot are required; a missing one throws. Numbers are read as
		// saveToXml writes them, in any culture.
		string modeValue = xmlNode.Attributes["mode"].Value;
		GameMode = Layout.str2mode(modeValue);

		XmlNodeList childNodes = xmlNode.ChildNodes;
		foreach (XmlNode objNode in childNodes)
		{
			if (objNode.Name == "obj")
			{
				string name = objNode.Attributes["name"].Value;
				Vector2 position = new Vector2(XmlConvert.ToSingle(objNode.Attributes["px"].Value), XmlConvert.ToSingle(objNode.Attributes["py"].Value));
				float rotation = XmlConvert.ToSingle(objNode.Attributes["rot"].Value);
				Objects.Add(new ObjectData(name, position, rotation));
			}
		}

		// False when the node has no obj children.
		return Objects.Count > 0;
	}
}
