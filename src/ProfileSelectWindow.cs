/*
 * Shows the profile picker, with one button per profile slot plus create, remove, OK and close
 * buttons, all driven by GameScript.ProfileMgr. updateButtons redraws the slots from the manager
 * after every change. Create and remove each open a second window held in Overlap and hide this
 * one. They act in handleOverlapHide once that window reports how it closed. Whenever the active
 * profile changes, onProfileSelected reapplies that profile's display, cursor and volume settings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProfileSelectWindow : UIWindow
{
    private GameScript GameScript;
    private MusicScript MusicScript;

    /// <summary>
    /// One entry per slot, filled in show from children named profile_button_1 upward.
    /// </summary>
    private SimpleButtonScript[] ProfileButtons = new SimpleButtonScript[ProfileMgr.MAXPROFILES];
    private SimpleButtonScript CreateButton;
    private SimpleButtonScript RemoveButton;
    private SimpleButtonScript OkButton;

    public ProfileSelectWindow() : base()
    {

    }

    /// <summary>
    /// Slots past the profile count are hidden. Shown slots get the profile name, with the current
    /// profile at full brightness and the rest dimmed to 0.4. For example, with three profiles
    /// slots 0 to 2 are shown and the others are hidden.
    /// </summary>
    public void updateButtons()
    {        
        int profileCount = GameScript.ProfileMgr.getProfileCount();
        for (int i = 0; i < ProfileMgr.MAXPROFILES; ++i)
        {
            var btn = ProfileButtons[i];
            if (i >= profileCount)
            {
                btn.setVisible(false);
            }
            else
            {
                var pdata = GameScript.ProfileMgr.getProfile(i);
                btn.setVisible(true);
                btn.setText(pdata.Name);

                if (pdata.FileName == GameScript.ProfileMgr.CurrentProfileFileName)
                {
                    btn.GetComponent<Image>().color = new Color(1, 1, 1);
                }
                else
                {
                    btn.GetComponent<Image>().color = new Color(0.4f, 0.4f, 0.4f);
                }
            }
        }

        // Create is allowed only while a free slot remains, and remove only while some profile is
        // current.
        CreateButton.setEnabled(profileCount < ProfileMgr.MAXPROFILES);

        RemoveButton.setEnabled(GameScript.ProfileMgr.CurrentProfileName != string.Empty);
    }

    public void show()
    {
        var canvasObject = GameObject.Find("Canvas");

        var prefab = (GameObject)Resources.Load("prefabs/ui/dialog_profileselect_pref", typeof(GameObject));
        CurrentPanel = Object.Instantiate(prefab);
        CurrentPanel.transform.SetParent(canvasObject.transform, false);

        GameScript = GameObject.Find("game").GetComponent<GameScript>();
        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();


        CreateButton = CurrentPanel.transform.Find("create_button").GetComponent<SimpleButtonScript>();
        CreateButton.setText(GameScript.Localization.getString("create_profile"));
        CreateButton.addListener(handleCreateClick);

        RemoveButton = CurrentPanel.transform.Find("remove_button").GetComponent<SimpleButtonScript>();
        RemoveButton.setText(GameScript.Localization.getString("remove_profile"));
        RemoveButton.addListener(handleRemoveClick);

        OkButton = CurrentPanel.transform.Find("ok_button").GetComponent<SimpleButtonScript>();
        OkButton.setText(GameScript.Localization.getString("ok"));
        OkButton.addListener(handleOkClick);

        for (int i = 0; i < ProfileMgr.MAXPROFILES; ++i)
        {
            ProfileButtons[i] = CurrentPanel.transform.Find("profile_button_" + (i + 1).ToString()).GetComponent<SimpleButtonScript>();
            ProfileButtons[i].addListener(handleProfileClick);
        }
        
        // Runs after the loop because it touches every slot button as well as the create and
        // remove buttons.
        updateButtons();

        CurrentPanel.transform.Find("close_button").GetComponent<Button>().onClick.AddListener(handleCloseClick);

        
        applyAppear(true, false);
    }

    /// <summary>
    /// All slot buttons share this handler, so the slot is found from the object the event system
    /// has selected. Its parent must be named profile_button followed by the slot number.
    /// </summary>
    private void handleProfileClick()
    {
        var selectedButton = EventSystem.current.currentSelectedGameObject;

        if (selectedButton.transform.parent == null)
        {
            return;
        }

        if (selectedButton.transform.parent.name.IndexOf("profile_button") != 0)
        {
            return;
        }

        int index = 0;
        // Only the final character of the parent's name is parsed, as a one-based number:
        // profile_button_3 gives 3 and selects index 2. A non-digit leaves everything unchanged.
        if (int.TryParse(selectedButton.transform.parent.name.Substring(selectedButton.transform.parent.name.Length - 1), out index))
        {
            GameScript.ProfileMgr.selectProfile(index - 1);
            onProfileSelected();
            updateButtons();
        }
    }

    private void handleCreateClick()
    {
        NameRequestWindow overlap = new NameRequestWindow(GameScript.ProfileMgr.getFreePlayerName());
        overlap.show();
        Overlap = overlap;
        overlap.OnHide += handleOverlapHide;
        // This window stays hidden while the name prompt is open and is shown again in
        // handleOverlapHide.
        applyAppear(false, false);
    }

    private void handleRemoveClick()
    {
        AlertRemoveProfile overlap = new AlertRemoveProfile();
        overlap.show();
        Overlap = overlap;
        overlap.OnHide += handleOverlapHide;
        applyAppear(false, false);
    }

    private void handleOkClick()
    {
        // OK closes the window only once a profile is current, so the player cannot leave without
        // one.
        if (GameScript.ProfileMgr.CurrentProfileName != string.Empty)
        {
            hide(true);
        }
    }

    private void handleOverlapHide(bool successfully)
    {
        // The action is chosen by the type of Overlap, so it must still point to the closed window
        // here; it is cleared only after the buttons are redrawn. A cancelled window leads to
        // nothing but the redraw.
        if (successfully)
        {
            if (Overlap is NameRequestWindow)
            {
                string name = (Overlap as NameRequestWindow).NameText;
                GameScript.ProfileMgr.createProfile(name);
                // A new profile starts with the achievement list cleared.
                GameScript.AchievementMgr.clear();         
                onProfileSelected();
            }
            else if (Overlap is AlertRemoveProfile)
            {
                GameScript.ProfileMgr.removeSelectedProfile();
                onProfileSelected();
            }
        }

        updateButtons();

        Overlap = null;
        applyAppear(true, false);
    }

    /// <summary>
    /// Reapplies the now current profile's settings: resolution, music level, cursor and sound
    /// level.
    /// </summary>
    void onProfileSelected()
    {
        GameScript.onProfileSelected();
        RenderHelper.refreshResolution(GameScript.ProfileMgr.getBool("fullscreen"));
        MusicScript.updateVolume(1.0f);
        CursorScript.checkCursorVisible(GameScript);
        GameScript.updateSoundVolume();
    }

    void handleCloseClick()
    {
        hide(false);
    }
}
