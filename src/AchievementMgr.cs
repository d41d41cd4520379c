/*
 * Tracks a fixed set of ten named achievements as reached or not, saves them as XML, and notifies
 * ReachedFunc the first time one is reached. The constructor fixes the set of names. loadFromXml,
 * reach and isReached only look up names already in that set, so no later call adds or removes
 * one. clear resets every flag without raising the callback.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class AchievementMgr
{
    public delegate void ReachedCallback(string achievementName);
    /// <summary>
    /// reach calls this with the achievement name after setting its flag, so isReached already
    /// returns true inside the handler.
    /// </summary>
    public ReachedCallback ReachedFunc;

    public const string Brave = "brave";
    public const string Savior = "savior";
    public const string Explorer = "explorer";
    public const string Detective = "detective";
    public const string Intuitive = "intuitive";
    public const string Independent = "independent";
    public const string Professional = "professional";
    public const string Dashing = "dashing";
    public const string Watchful = "watchful";
    public const string Killer = "killer";
    /// <summary>
    /// Holds the same ten names as the keys of Reached, in declaration order; the flags themselves
    /// live in Reached.
    /// </summary>
    public string[] Achievements;
    private Dictionary<string, bool> Reached;

    public AchievementMgr()
    {
        Achievements = new string[] {
            Brave, Savior, Explorer, Detective, Intuitive,
            Independent, Professional, Dashing, Watchful, Killer,
        };

        Reached = new Dictionary<string, bool>
        {
            { Brave, false },
            { Savior, false },
            { Explorer, false },
            { Detective, false },
            { Intuitive, false },
            { Independent, false },
            { Professional, false },
            { Dashing, false },
            { Watchful, false },
            { Killer, false },
        };
    }

    /// <summary>
    /// Writes one achievement element per entry with no wrapper, so the caller must already have
    /// opened the parent element. A bool value is written as true or false, which Boolean.Parse in
    /// loadFromXml reads back.
    /// </summary>
    public void saveToXml(XmlTextWriter textWriter)
    {
        foreach (var item in Reached)
        {
            textWriter.WriteStartElement("achievement");
            textWriter.WriteStartAttribute("name");
            textWriter.WriteValue(item.Key);
            textWriter.WriteEndAttribute();
            textWriter.WriteStartAttribute("reached");
            textWriter.WriteValue(item.Value);
            textWriter.WriteEndAttribute();
            textWriter.WriteEndElement();
        }
    }

    public void loadFromXml(XmlNode achievementsNode)
    {
        // Skips other elements, entries missing either attribute, and names outside the fixed set.
        // A reached value other than true or false, in any case, makes Boolean.Parse throw;
        // entries read before it stay applied.
        foreach (XmlNode node in achievementsNode.ChildNodes)
        {
            if (node.Name != "achievement")
            {
                continue;
            }

            if (node.Attributes["name"] == null || node.Attributes["reached"] == null)
            {
                continue;
            }

            if (Reached.ContainsKey(node.Attributes["name"].Value))
            {
                Reached[node.Attributes["name"].Value] = Boolean.Parse(node.Attributes["reached"].Value);
            }
        }
    }


    public void reach(string achievementName)
    {

        // Only a change from false to true fires ReachedFunc. Repeated calls for the same name,
        // and calls with unknown names, do nothing.
        if (!Reached.ContainsKey(achievementName))
        {
            return;
        }

        if (!Reached[achievementName])
        {
            Reached[achievementName] = true;
            if (ReachedFunc != null)
            {
                ReachedFunc(achievementName);
            }
        }
    }


    public bool isReached(string achievementName)
    {

        // An unknown name counts as not reached; it does not throw.
        if (!Reached.ContainsKey(achievementName))
        {
            return false;
        }

        return Reached[achievementName];
    }


    public void clear()
    {
        // The keys are copied first so that the flags are written outside the enumeration of
        // Reached.
        List<string> keys = new List<string>();
        foreach (var item in Reached)
        {
            keys.Add(item.Key);
        }

        foreach (var key in keys)
        {
            Reached[key] = false;
        }
    }


    /// <summary>
    /// Both limits are in seconds.
    /// </summary>
    public const float ProfessionalTime = 5.0f * 60.0f; // 5 minutes
    public const float DashingTime = 5.0f * 60.0f; // 5 minutes

}
