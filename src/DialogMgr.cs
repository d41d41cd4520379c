/*
 * Loads dialogs from the bundled dialog resource into a dictionary keyed by name. Each dialog has
 * a character, a sound and its speech lines in document order.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class DialogMgr
{

	public class Dialog
	{
		public readonly string Character = string.Empty;
		public readonly string Sound = string.Empty;

		public List<string> Speeches = new List<string>();

        public Dialog(string character, string sound)
		{
			Character = character;
			Sound = sound;
		}
	}

	public Dictionary<string, Dialog> Dialogs = new Dictionary<string, Dialog>();


	public DialogMgr()
	{
	}


	public void load()
	{
        // Clearing first makes a repeat load replace the whole set. A name that appears twice in
        // the file makes Dictionary.Add throw.
        Dialogs.Clear();

		TextAsset asset = (TextAsset)Resources.Load("dialog");

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(asset.text);

		var node = doc.SelectSingleNode("dialogs");

		foreach (XmlNode dialogNode in node.ChildNodes)
		{
			if (dialogNode.Name == "dialog")
			{
				// Each dialog element needs name, character and sound, and each speech needs str;
				// a missing attribute throws.
				string name = dialogNode.Attributes["name"].Value;
				string character = dialogNode.Attributes["character"].Value;
				string sound = dialogNode.Attributes["sound"].Value;

				Dialog dialog = new Dialog(character, sound);
				foreach (XmlNode speechNode in dialogNode.ChildNodes)
				{
					if (speechNode.Name == "speech")
					{
						dialog.Speeches.Add(speechNode.Attributes["str"].Value);
					}
				}
				// Dialogs without any speech are not stored.
				if (dialog.Speeches.Count > 0)
				{
					Dialogs.Add(name, dialog);
				}
			}
		}
	}
}
