/*
 * Runs the main menu scene. Start creates a fader under the canvas, finds GameScript on the object
 * named game, fills in localized titles and labels, and wires each button to a handler. Every menu
 * window follows one sequence: hide the current window, show the fader, create and show the new
 * window, subscribe onHide, then store it in mCurrentWindow and State. onHide reads State to
 * decide follow-up work, such as creating a profile after a name request, then hides the fader,
 * clears the window and refreshes the new game label. Scene changes go through coroutines that
 * fade to full cover and load the next scene after one second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MainMenuUI : MonoBehaviour
{
    #region public properties

    public enum WindowState
    {
        None = 0,
        SelectLanguage,
        AlertQuit,
        Profiles,
        NameRequest,
        Options,
        MoreGames,
        Difficulty
    }
    #endregion

    #region private members
    private GameScript GameScript;
    public MusicScript MusicScript;
    private Canvas mCanvas;
    private GameObject mFader;
    private UIFaderScript mFaderScript;
    private WindowState mState;
    private CameraCtrl CameraCtrl;
    private Button LanguageButton;
    private SimpleButtonScript NewGameButton;
    private SimpleButtonScript SelectProfileButton;
    private Text ProfileTitleText;
    private SimpleButtonScript MoreGamesButton;
    private SimpleButtonScript OptionsButton;
    private SimpleButtonScript QuitButton;
    private UIWindow mCurrentWindow;
    #endregion

    #region private methods

    /// <summary>
    /// Dims from 0 to 0.5 at speed 4. Passing false leaves the fader with no click listener, so
    /// clicking it closes nothing.
    /// </summary>
    private void showFader(bool doHandleClick)
    {
        UIFaderScript.FuncFaderClicked listener = null;
        if(doHandleClick)
        {
            listener = handleFaderClicked;
        }
        mFaderScript.startShowing(listener, 0f, 0.5f, 4f);
    }

    private void hideFader()
    {
        mFaderScript.startHiding();
    }
    #endregion

    #region stages and menu display

    public void showLanguageWindow()
    {
        // An open window is hidden before the new one is stored. If that hide raises OnHide,
        // onHide runs while the old window is still current and cannot clear the new reference.
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader(true);
        LanguageWindow window = new LanguageWindow();
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.SelectLanguage;
    }

    public void showAlertQuit()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader(true);
        AlertQuitWindow window = new AlertQuitWindow();
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.MoreGames;
    }

    public void showDifficulty()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader(true);
        DifficultyWindow window = new DifficultyWindow();
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.Difficulty;
    }

    public void showMoreGames()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader(true);
        MoreGamesWindow window = new MoreGamesWindow();
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.AlertQuit;
    }

    public void showOptions()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader(true);
        OptionsWindow window = new OptionsWindow(false);
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.Options;
    }

    public void showProfileSelectWindow()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader(true);
        ProfileSelectWindow window = new ProfileSelectWindow();
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.Profiles;
    }

    public void showNameRequestWindow()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        // Clicks on the fader are ignored here, so clicking outside the name window does not close
        // it.
        showFader(false);
        // The window is prefilled with a free player name from ProfileMgr.
        NameRequestWindow window = new NameRequestWindow(GameScript.ProfileMgr.getFreePlayerName());
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.NameRequest;
    }

    public void updateProfileTitle()
    {
        if (ProfileTitleText != null)
        {
            ProfileTitleText.text = GameScript.ProfileMgr.CurrentProfileName;
        }
    }

    public void updateNewGameButtonText()
    {
        // Called from Start and after every window closes, so the label switches between continue
        // and new game as GameScript.IsStarted changes.
        NewGameButton.setText(GameScript.Localization.getString(GameScript.IsStarted ? "main_menu.continue" : "main_menu.new_game"));
    }
    #endregion

    /// Start 
    void Start()
    {
        // get canvas
        mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        // fader
        GameObject prefab_fader = (GameObject)Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject));
        mFader = GameObject.Instantiate(prefab_fader);
        mFader.transform.SetParent(mCanvas.transform, false);
        mFader.name = "ui_fader";
        mFaderScript = mFader.GetComponent<UIFaderScript>();
        mFaderScript.Speed = 1f;

        GameObject gameCamera = GameObject.Find("camera");
        Camera camera = gameCamera.GetComponent<Camera>();
        CameraCtrl = new CameraCtrl(camera);

        // GameScript must be found before the localized text and buttons below, since they all
        // read from it.
        GameScript = GameObject.Find("game").GetComponent<GameScript>();

        // ui
        mCanvas.transform.Find("game_title1").GetComponent<Text>().text = GameScript.Localization.getString("gametitle1");
        mCanvas.transform.Find("game_title2").GetComponent<Text>().text = GameScript.Localization.getString("gametitle2");

        // buttons
        NewGameButton = mCanvas.transform.Find("buttons").Find("newgame_button").GetComponent<SimpleButtonScript>();
        NewGameButton.addListener(handleNewGameClick);
        // Needs NewGameButton to be assigned just above.
        updateNewGameButtonText();
        LanguageButton = mCanvas.transform.Find("buttons").Find("language_button").GetComponent<Button>();
        // With one language or fewer, the language button is made non-interactive and its image is
        // hidden, so it neither shows nor responds.
        if (GameScript.BuildSettings.Languages.Length > 1)
        {
            LanguageButton.onClick.AddListener(handleLanguageClick);
        }
        else
        {
            LanguageButton.interactable = false;
            LanguageButton.GetComponent<Image>().enabled = false;
        }
        if (GameScript.Localization.CurrentLanguage != "")
        {
            // The sprite path is built from the current language code. If no sprite exists there,
            // the button keeps its existing image.
            Sprite sprite = Resources.Load("gfx/ui/flag_" + GameScript.Localization.CurrentLanguage, typeof(Sprite)) as Sprite;
            if (sprite != null)
            {
                LanguageButton.GetComponent<Image>().sprite = sprite;
            }
        }
        SelectProfileButton = mCanvas.transform.Find("buttons").Find("profile_button").GetComponent<SimpleButtonScript>();
        SelectProfileButton.setText(GameScript.Localization.getString("main_menu.select_profile"));
        SelectProfileButton.addListener(handleSelectProfileClick);
        Button profileTitleButton = mCanvas.transform.Find("buttons").Find("profile_title_button").GetComponent<Button>();
        ProfileTitleText = profileTitleButton.transform.Find("text").GetComponent<Text>();
        updateProfileTitle();
        // The profile name itself opens the profile window too, like the select profile button.
        profileTitleButton.onClick.AddListener(handleSelectProfileClick);
        OptionsButton = mCanvas.transform.Find("buttons").Find("options_button").GetComponent<SimpleButtonScript>();
        OptionsButton.addListener(handleOptionsClick);
        QuitButton = mCanvas.transform.Find("buttons").Find("quit_button").GetComponent<SimpleButtonScript>();
        QuitButton.addListener(handleQuitClick);
        MoreGamesButton = mCanvas.transform.Find("buttons").Find("moregames_button").GetComponent<SimpleButtonScript>();
        MoreGamesButton.addListener(handleMoreGamesClick);
        MoreGamesButton.setText(GameScript.Localization.getString("main_menu.moregames"));

        if (GameScript.ProfileMgr.getProfileCount() == 0)
        {
            // With no profiles yet, the name request opens after 0.1 seconds. Invoke looks the
            // method up by this string, so renaming showNameRequestWindow breaks the call.
            Invoke("showNameRequestWindow", 0.1f);
        }

        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
        MusicScript.selectGroup("menu", "");

        CursorScript.checkCursorVisible(GameScript);
        // While the promo service is still loading, the more games button is hidden and
        // onPromoLoaded fades it in later. If the service is ready or absent, the button keeps its
        // scene visibility.
        if(PromoServiceScript.Instance != null && !PromoServiceScript.Instance.IsReady)
        {
            MoreGamesButton.setVisible(false);
            PromoServiceScript.Instance.start(GameScript, "http://promo.example/promo2.xml", onPromoLoaded);
        }
    }
	
    /// Update
	void Update()
    {
    }

    public void newGame()
    {
        StartCoroutine(newGameCoroutine());
    }


    #region ui callbacks

    private void onHide(bool successfully)
    {
        // State is read before it is reset because it identifies the window that closed.
        WindowState oldState = State;

        if (oldState == WindowState.NameRequest)
        {
            // mCurrentWindow still holds the name window at this point, so its NameText can become
            // the new profile before the reference is cleared.
            GameScript.ProfileMgr.createProfile((mCurrentWindow as NameRequestWindow).NameText);
            updateProfileTitle();
        }
        else if (oldState == WindowState.Profiles)
        {
            updateProfileTitle();
        }

        hideFader();

        mCurrentWindow = null;

        State = WindowState.None;
        updateNewGameButtonText();
    }

    #endregion
    #region ui handlers

    private void handleFaderClicked()
    {
        // returning from stages or options menu 
        UIWindow wnd = mCurrentWindow;
        if (wnd == null)
        {
            return;
        }
        // Follows Overlap links to the window stacked on top and hides only that one, so each
        // click closes one layer.
        while(wnd.Overlap != null)
        {
            wnd = wnd.Overlap;
        }
        if (wnd != null)
        {
            wnd.hide(false);
        }
    }

    private void handleLanguageClick()
    {
        showLanguageWindow();
    }

    private void handleNewGameClick()
    {
        // A fresh game asks for difficulty first; a started game goes straight to the fade and
        // scene load.
        if(!GameScript.IsStarted)
        {
            showDifficulty();
        }
        else
        {
            newGame();
        }
    }

    private void handleSelectProfileClick()
    {
        showProfileSelectWindow();
    }

    private void handleOptionsClick()
    {
        showOptions();
    }

    private void handleQuitClick()
    {
        showAlertQuit();
    }

    private void handleMoreGamesClick()
    {
        showMoreGames();
    }
    #endregion

    #region handlers

    private void onPromoLoaded()
    {
        StartCoroutine(showMoreGamesButtonCoroutine());
    }
    #endregion

    #region coroutines

    private IEnumerator showMoreGamesButtonCoroutine()
    {
        // Before a game has started, the button appears only after 5 seconds.
        if(!GameScript.IsStarted)
        {
            yield return new WaitForSeconds(5f);
        }
        MoreGamesButton.setVisible(true);
        MoreGamesButton.setAlpha(0f);
        // Waits for the end of the frame so the fully transparent button is drawn before the fade
        // begins.
        yield return new WaitForEndOfFrame();
        bool finished = false;
        float alpha = 0f;
        while (!finished)
        {
            // Alpha rises by half of deltaTime each frame, so it reaches full in about two
            // seconds. It is clamped at 1 so the loop ends exactly opaque.
            alpha += Time.deltaTime*0.5f;
            if (alpha >= 1f)
            {
                alpha = 1f;
                finished = true;
            }
            MoreGamesButton.setAlpha(alpha);
            yield return null;
        }
    }

    private IEnumerator newGameCoroutine()
    {
        // Fades from the current fader level to full cover. A new game also muffles the music and
        // loads intro, while a started game loads map. Both wait one second so the fade completes
        // first.
        mFaderScript.startShowing(null, mFaderScript.Alpha, 1f, 1f);
        if (!GameScript.IsStarted)
        {            
            MusicScript.muffleDown();
            yield return new WaitForSeconds(1f);
            UnityEngine.SceneManagement.SceneManager.LoadScene("intro");
        }
        else
        {
            yield return new WaitForSeconds(1f);
            UnityEngine.SceneManagement.SceneManager.LoadScene("map");
        }
    }

    private IEnumerator continueGameCoroutine()
    {
        // Fades from clear to full cover and loads the mahjong scene one second later.
        mFaderScript.startShowing(null, 0f, 1f, 1f);
        yield return new WaitForSeconds(1f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("mahjong");
    }
    #endregion

    #region properties

    /// <summary>
    /// onHide depends on this value naming the window that is currently open.
    /// </summary>
    public WindowState State
    {
        get { return mState; }
        set { mState = value; }
    }
    #endregion
}
