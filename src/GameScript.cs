/*
 * Keeps one persistent game controller for the whole run. The first instance loads gameplay data,
 * build settings, localization, the profile and dialogs in Awake, then survives scene loads; any
 * later copy destroys itself. Within a level, each layout moves through DialogBefore, Mahjong,
 * DialogAfter and Ispy, and nextStep advances this and steps between layouts. loadNextLevel moves
 * to the next level. saveGame and loadGame keep State, the level, achievements and optional ispy
 * data in an XML file named after the current profile, and onProfileSelected falls back to a fresh
 * game when that file cannot be used.
 */
using System.Xml;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;

public class GameScript : MonoBehaviour {

    /// <summary>
    /// This is static, so it outlives any instance and marks that the persistent controller already
    /// exists.
    /// </summary>
    private static bool sInitialized = false;

    public enum GameState {
        DialogBefore,
        Mahjong,
        DialogAfter,
        Ispy,
        Finished
    };

    public GameState State = GameState.DialogBefore;

    public readonly GamePlay GamePlay = new GamePlay();
    public readonly BuildSettings BuildSettings = new BuildSettings();
    public readonly Localization Localization = new Localization();
    public readonly Level Level = new Level();

    public IspyData IspyData;
    
    public AchievementMgr AchievementMgr = new AchievementMgr();
    public ProfileMgr ProfileMgr = new ProfileMgr();
    public DialogMgr DialogMgr = new DialogMgr();

    /// <summary>
    /// Finished and any value not listed map to "finished"; string2state reverses this, and unknown
    /// strings also become Finished.
    /// </summary>
    public static string state2string(GameState state) {
        switch (state) {
            case GameState.DialogBefore: return "dialogbefore";
            case GameState.Mahjong: return "mahjong";
            case GameState.DialogAfter: return "dialogafter";
            case GameState.Ispy: return "ispy";
        }

        return "finished";
    }

    public static GameState string2state(string name) {
        switch (name) {
            case "dialogbefore": return GameState.DialogBefore;
            case "mahjong": return GameState.Mahjong;
            case "dialogafter": return GameState.DialogAfter;
            case "ispy": return GameState.Ispy;
        }

        return GameState.Finished;
    }

    public void onProfileSelected() {
        bool loaded = loadGame();
        if (!loaded) {
            Debug.Log("STARTING NEW GAME...");

            // Load level
            Level.loadFromFile(GamePlay.Levels[0]);

            // Start new game (first level first layout)
            State = Level.CurrentLayout.DialogBefore != string.Empty ? GameState.DialogBefore : GameState.Mahjong;

            // The save path is built from the profile file name, so nothing is written while no
            // profile file is set.
            if (ProfileMgr.CurrentProfileFileName != string.Empty) {
                saveGame();
            }
        }

        // In some special cases there is no "DialogBefore" section for the level, if the level is started
        // make sure the game drops the dialog before state
        if (State == GameState.DialogBefore && Level.CurrentLayout.DialogBefore == string.Empty) {
            State = GameState.Mahjong;
        }
    }

    // Use this for initialization
    void Awake () {
        // Order matters here: Localization is loaded with BuildSettings, and the profile must be
        // loaded before its language is applied and before onProfileSelected reads the save.
        if (!sInitialized) {
            GamePlay.load();
            BuildSettings.load();
            Localization.load(BuildSettings);
            ProfileMgr.load();

            // An empty stored language keeps whatever language Localization.load selected.
            if (ProfileMgr.LocLanguage != String.Empty && ProfileMgr.LocLanguage != Localization.CurrentLanguage) {
                Localization.selectLanguage(ProfileMgr.LocLanguage);
            }

            DialogMgr.load();

            DontDestroyOnLoad(this.gameObject);
            sInitialized = true;

            onProfileSelected();
            updateSoundVolume();
        } else {
            // A copy created when a scene is loaded again removes its own GameObject, leaving the
            // first instance in charge.
            Destroy(this.gameObject);
        }
    }

    void Start () {
	}

    void Update () {
	}

    /// <summary>
    /// Returns true when there is no further level; the level is then cleared. Otherwise it loads
    /// the next level, records progress and returns false. Example: with 3 levels and the current
    /// one at index 2, 3 &lt;= 3 counts as the end.
    /// </summary>
    public bool loadNextLevel() {
        IspyData = null;

        // Move to next level
        int currentLevel = GamePlay.getLevelIndex(Level.LevelName);
        if (currentLevel == -1 || GamePlay.Levels.Length <= (currentLevel + 1)) {
            Level.clear();

            // We reached the end
            return true;
        }

        // Load next level
        Level.loadFromFile(GamePlay.Levels[currentLevel + 1]);

        // "maxlevel" holds the highest level index reached; moving from index 0 to 1 stores 1 when
        // the stored value is 0.
        int maxLevel = ProfileMgr.getInt("maxlevel");
        if (maxLevel < (currentLevel + 1)) {
            ProfileMgr.set("maxlevel", (currentLevel + 1));
            ProfileMgr.save();
        }

        // Start new game
        if (Level.CurrentLayout.DialogBefore == String.Empty) {
            State = GameState.Mahjong;
        } else {
            State = GameState.DialogBefore;
        }

        ProfileMgr.save();

        // No end
        return false;
    }

    /// <summary>
    /// Loads the level at the given index and sets the state for its first layout. Unlike
    /// loadNextLevel, it leaves IspyData and "maxlevel" unchanged and saves nothing.
    /// </summary>
    public void selectLevel(int levelIndex) {
        // We might select a different level but keep the same difficulty (otherwise we need just to call loadGame() here)
        Level.loadFromFile(GamePlay.Levels[levelIndex]);

        // Start new game
        if (Level.CurrentLayout.DialogBefore == String.Empty) {
            State = GameState.Mahjong;
        } else {
            State = GameState.DialogBefore;
        }
    }

    /// <summary>
    /// Advances the state machine and returns the new state. Mahjong goes to DialogAfter when the
    /// layout has one. Otherwise Mahjong, and also DialogAfter, go to Ispy if the layout has one,
    /// else to the next layout's first state, else to Finished. Ispy goes to the next layout or
    /// Finished, and Finished stays as it is.
    /// </summary>
    public GameState nextStep() {
        switch (State) {
            case GameState.DialogBefore:
                State = GameState.Mahjong;
                break;
            case GameState.Mahjong:
            case GameState.DialogAfter:
                // The State check stops DialogAfter from moving into DialogAfter again when this
                // shared branch runs for it.
                if (State == GameState.Mahjong && Level.CurrentLayout.DialogAfter != String.Empty) {
                    State = GameState.DialogAfter;
                } else {
                    if (Level.CurrentLayout.Ispy != String.Empty) {
                        State = GameState.Ispy;
                    } else if (Level.CurrentLayoutIndex < (Level.Layouts.Count - 1)) {
                        Level.CurrentLayoutIndex++;

                        if (Level.CurrentLayout.DialogBefore != String.Empty) {
                            State = GameState.DialogBefore;
                        } else {
                            State = GameState.Mahjong;
                        }
                    } else {
                        State = GameState.Finished;
                    }

                    break;
                }

                break;
            case GameState.Ispy:
                if (Level.CurrentLayoutIndex < (Level.Layouts.Count - 1)) {
                    Level.CurrentLayoutIndex++;

                    if (Level.CurrentLayout.DialogBefore != String.Empty) {
                        State = GameState.DialogBefore;
                    } else {
                        State = GameState.Mahjong;
                    }
                } else {
                    State = GameState.Finished;
                }
                break;
            default: break;
        }

        // avoid levels without tiles
        if (State == GameState.Mahjong && Level.CurrentLayout.Tiles.Count < 2) {
            // Layouts with fewer than 2 tiles are skipped by stepping again. Each call moves
            // forward and the layout count is finite, so the recursion ends. Example: with no
            // dialogs or ispy, a 1-tile layout 2 of 3 moves straight on to layout 3.
            return nextStep();
        }

        return State;
    }

    public void saveGame() {
        Debug.Log("SAVING GAME...");
        string filename = Application.persistentDataPath + "/" + ProfileMgr.CurrentProfileFileName;
        
        XmlTextWriter writer = new XmlTextWriter(filename, System.Text.Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        
        writer.WriteStartDocument();
        writer.WriteStartElement("game");

        // State
        writer.WriteStartAttribute("state");
        // The state is written as an attribute of the root element in its string form, and
        // loadGame reads it back with string2state.
        writer.WriteValue(state2string(State));
        writer.WriteEndAttribute();

        // Level
        writer.WriteStartElement("level");
        Level.saveToXml(writer);
        writer.WriteEndElement();

        // Achievements
        writer.WriteStartElement("achievements");
        AchievementMgr.saveToXml(writer);
        writer.WriteEndElement();

        // Ispy data
        if (IspyData != null) {
            writer.WriteStartElement("ispydata");
            IspyData.saveToXml(writer);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();

        writer.WriteEndDocument();
        writer.Close();
    }

    public bool loadGame() {
        Debug.Log("LOADING GAME...");

        // Clearing first means any false return leaves no level from the previous save; the caller
        // then starts a new game.
        Level.clear();

        if (ProfileMgr.CurrentProfileFileName == String.Empty) {
            return false;
        }

        string filename = Application.persistentDataPath + "/" + ProfileMgr.CurrentProfileFileName;
        if (!File.Exists(filename)) {
            Debug.Log("ERROR file " + ProfileMgr.CurrentProfileFileName + " does not exist!");
            return false;
        }

        string xmlString = File.ReadAllText(filename);
        XmlDocument document = new XmlDocument();
        // With no resolver, external DTDs and entities named in the file are not fetched while
        // parsing.
        document.XmlResolver = null;
        // A truncated or malformed file counts as no save, so a new game starts.
        try {
            document.LoadXml(xmlString);
        } catch (XmlException) {
            return false;
        }

        XmlNode gamenode = document.SelectSingleNode("game");
        if (gamenode == null) {
            return false;
        }

        XmlNode achievementsnode = gamenode.SelectSingleNode("achievements");
        if (achievementsnode != null) {
            // Achievements are applied before the level is checked, so they stay loaded even when
            // a later step returns false.
            AchievementMgr.loadFromXml(achievementsnode);
        }

        XmlNode levelnode = gamenode.SelectSingleNode("level");
        if (levelnode == null) {
            return false;
        }

        Boolean levelParsed = Level.loadFromXmlData(levelnode);
        if (!levelParsed) {
            return false;
        }

        // Load ispy data
        XmlNode ispynode = gamenode.SelectSingleNode("ispydata");
        if (ispynode != null) {
            IspyData = new IspyData();
            // A failed ispy parse only drops the ispy data; the load as a whole still succeeds.
            if (!IspyData.loadFromXml(ispynode)) {
                IspyData = null;
            }
        }

        // Load state
        if (gamenode.Attributes["state"] != null) {
            State = string2state(gamenode.Attributes["state"].Value);
        }

        return true;
    }

    public void updateSoundVolume() {
        // The profile stores volume as a percentage, so a value of 75 becomes 0.75.
        SoundManager.Volume = ProfileMgr.getInt("sound") / 100.0f;
    }
    
    public bool HardMode {
        get { return ProfileMgr.getBool("hardmode"); }
        set { ProfileMgr.set("hardmode", value); }
    }

    public bool IsStarted {
        get {
            // A layout index of -1 counts as no game in progress.
            if (Level.CurrentLayoutIndex == -1) {
                return false;
            }

            // The game counts as started unless it sits at the very beginning: first level, first
            // layout, in DialogBefore.
            return (Level.LevelName != GamePlay.Levels[0] || Level.CurrentLayoutIndex != 0 || State != GameState.DialogBefore);
        }
    }

    public bool Cheater {
        // The profile name is upper-cased and trimmed before comparing, so letter case and
        // surrounding spaces do not matter.
        get { return ProfileMgr.CurrentProfileName.ToUpper().Trim() == "IWANTTOCHEAT"; }
    }
}
