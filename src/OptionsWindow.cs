/*
 * Builds the options dialog from a prefab and binds its volume sliders, fullscreen and
 * custom-cursor toggles, optional main-menu button and close button to settings held in
 * GameScript.ProfileMgr. Moving a slider writes the new level into the profile and applies it at
 * once, but the profile is saved only when the drag ends. The toggles save immediately. The sound
 * slider also plays a looping preview clip on the panel's AudioSource from its first change until
 * the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsWindow : UIWindow
{
    /// <summary>
    /// True from the first sound-slider change until the drag ends; it keeps the preview loop from
    /// being restarted on every change.
    /// </summary>
    private bool SfxDragMode;

    private MahjongUI MahjongUI;
    private GameScript GameScript;
    private MusicScript MusicScript;
    private AudioSource AudioSource;
    private AudioClip MagicLoopClip;
    private Slider SfxSlider;
    private Slider MusicSlider;
    private Toggle FullscreenToggle;
    private Toggle CursorToggle;
    private bool EnableMainMenuButton;

    /// <summary>
    /// Only stores whether the main-menu button should be kept; the panel itself is built in show.
    /// </summary>
    public OptionsWindow(bool enableMainMenuButton)
    {
        EnableMainMenuButton = enableMainMenuButton;
    }

    public void show()
    {
        // An existing panel means the dialog is already open, so a second call does nothing
        // instead of stacking another copy.
        if (CurrentPanel != null)
        {
            return;
        }

        GameObject camera = GameObject.Find("camera");
        MahjongUI = camera.GetComponent<MahjongUI>();
        GameScript = GameObject.Find("game").GetComponent<GameScript>();
        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
        MagicLoopClip = Resources.Load("sfx/magicloop1") as AudioClip;

        var canvasObject = GameObject.Find("Canvas");

        var prefab = (GameObject)Resources.Load("prefabs/ui/dialog_options_pref", typeof(GameObject));
        CurrentPanel = Object.Instantiate(prefab);
        CurrentPanel.transform.SetParent(canvasObject.transform, false);

        AudioSource = CurrentPanel.GetComponent<AudioSource>();

        SfxSlider = CurrentPanel.transform.Find("sfx_slider").gameObject.GetComponent<Slider>();
        // The value is set before the listener is attached, so opening the dialog does not start
        // the preview sound.
        SfxSlider.value = SoundManager.Volume;
        SfxSlider.onValueChanged.AddListener(handleSfxSliderChanged);
        var sfxSliderListenerScript = SfxSlider.GetComponent<SliderListenerScript>();
        sfxSliderListenerScript.EndDrag += handleSfxSliderEndDrag;
        sfxSliderListenerScript.BeginDrag += handleSfxSliderBeginDrag;

        MusicSlider = CurrentPanel.transform.Find("music_slider").gameObject.GetComponent<Slider>();
        MusicSlider.onValueChanged.AddListener(handleMusicSliderChanged);
        // Here the listener is attached first, so if the stored level differs from the slider's
        // initial value the change handler runs once, writing the level back and updating the
        // music volume.
        MusicSlider.value = GameScript.ProfileMgr.getInt("music") / 100.0f;
        var musicSliderListenerScript = MusicSlider.GetComponent<SliderListenerScript>();
        musicSliderListenerScript.EndDrag += handleMusicSliderEndDrag;
        musicSliderListenerScript.BeginDrag += handleMusicSliderBeginDrag;

        var loc = GameScript.Localization;
        CurrentPanel.transform.Find("caption").gameObject.GetComponent<Text>().text = loc.getString("options");
        CurrentPanel.transform.Find("sfx_label").gameObject.GetComponent<Text>().text = loc.getString("sfx_volume");
        CurrentPanel.transform.Find("music_label").gameObject.GetComponent<Text>().text = loc.getString("music_volume");

        var mainmenu_button = CurrentPanel.transform.Find("mainmenu_button").gameObject;
        // Without the flag the button is removed from the panel rather than left on screen
        // unwired.
        if (EnableMainMenuButton)
        {
            var scriptComponent = mainmenu_button.GetComponent<SimpleButtonScript>();
            scriptComponent.addListener(handleMainMenuClick);
            scriptComponent.setText(loc.getString("main_menu"));
        }
        else
        {
            Object.Destroy(mainmenu_button);
        }

        FullscreenToggle = CurrentPanel.transform.Find("fullscreen_toggle").gameObject.GetComponent<Toggle>();
        FullscreenToggle.transform.Find("Label").gameObject.GetComponent<Text>().text = loc.getString("full_screen");
        // The stored state is applied before listening, so opening the dialog neither saves the
        // profile nor refreshes the resolution.
        FullscreenToggle.isOn = GameScript.ProfileMgr.getBool("fullscreen");
        FullscreenToggle.onValueChanged.AddListener(handleFullscreenToggleValueChanged);

        CursorToggle = CurrentPanel.transform.Find("cursor_toggle").gameObject.GetComponent<Toggle>();
        CursorToggle.transform.Find("Label").gameObject.GetComponent<Text>().text = loc.getString("custom_cursor");
        CursorToggle.isOn = GameScript.ProfileMgr.getBool("customcursor");
        CursorToggle.onValueChanged.AddListener(handleCursorToggleValueChanged);

        CurrentPanel.transform.Find("close_button").GetComponent<Button>().onClick.AddListener(handleCloseClick);

        applyAppear(true, false);
    }

    private void handleCloseClick()
    {
        hide(false);
    }

    private void handleMusicSliderChanged(float value)
    {
        // The 0..1 slider value is stored as a whole percentage, truncated and clamped, so 0.734
        // becomes 73.
        GameScript.ProfileMgr.set("music", Mathf.Clamp((int)(value * 100), 0, 100));
        MusicScript.updateVolume(1.0f);
    }

    private void handleMusicSliderBeginDrag(float value)
    {

    }

    private void handleMusicSliderEndDrag(float value)
    {
        handleMusicSliderChanged(value);
        GameScript.ProfileMgr.save();
    }

    private void handleSfxSliderChanged(float value)
    {
        // The level is written as a percentage, while the preview source below gets the raw 0..1
        // value so it sounds at the chosen level.
        GameScript.ProfileMgr.set("sound", Mathf.Clamp((int)(value * 100), 0, 100));

        if (!SfxDragMode)
        {
            SfxDragMode = true;
            AudioSource.clip = MagicLoopClip;
            AudioSource.loop = true;
            AudioSource.Play();
        }

        AudioSource.volume = value;
        GameScript.updateSoundVolume();
    }

    private void handleSfxSliderBeginDrag(float value)
    {
        handleSfxSliderChanged(value);
    }

    private void handleSfxSliderEndDrag(float value)
    {
        // Stopping here ends the preview loop started by the first change, and resetting the flag
        // lets the next drag start it again.
        AudioSource.Stop();
        SfxDragMode = false;
        GameScript.ProfileMgr.save();
    }

    private void handleMainMenuClick()
    {
        // The dialog is hidden before the menu loads. MahjongUI is null when the camera object has
        // no such component.
        hide(true);
        if (MahjongUI != null)
        {
            MahjongUI.loadMainMenu();
        }
    }

    private void handleFullscreenToggleValueChanged(bool fullscreen)
    {
        // Unlike the sliders, this is saved right away, and then the display mode is switched to
        // match.
        GameScript.ProfileMgr.set("fullscreen", fullscreen);
        GameScript.ProfileMgr.save();
        RenderHelper.refreshResolution(fullscreen);
    }

    private void handleCursorToggleValueChanged(bool customcursor)
    {
        GameScript.ProfileMgr.set("customcursor", customcursor);
        GameScript.ProfileMgr.save();
        CursorScript.checkCursorVisible(GameScript);
    }
}
