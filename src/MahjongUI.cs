/*
 * Drives the in-game heads-up UI of the mahjong scene. Start finds MahjongScript on the object
 * named camera, creates a dimming fader under the canvas, and wires the menu,
 * shuffle-or-instructions, hint and skip buttons so their clicks forward to MahjongScript. Every
 * modal window follows the same steps: hide the current window, show the fader, create and show
 * the new window, subscribe onHide, then record it in mCurrentWindow and State. onHide reverses
 * this by hiding the fader and clearing both. Hint and skip are timed progress buttons whose
 * lengths come from the Cheater and HardMode flags, and game events toggle button visibility
 * through showButtons.
 */
using UnityEngine;
using System.Collections;

public class MahjongUI : MonoBehaviour
{
    #region constants
    public enum WindowState
    {
        None = 0,
        Options,
        Instructions,
        LevelComplete
    }

    /// <summary>
    /// Base timer values. The properties below replace or double them according to the game's
    /// Cheater and HardMode flags before they reach the progress buttons.
    /// </summary>
    private const int HINT_DURATION = 30;
    private const int HINT_INCREASE = 10;
    private const int SKIP_MAHJONG_DURATION = 120;
    private const int SKIP_ISPY_DURATION = 120;
    #endregion

    #region private members

    private Canvas mCanvas;
    private GameObject mFader;
    private UIFaderScript mFaderScript;
    private UIWindow mCurrentWindow;
    private WindowState mState;
    private MahjongScript MahjongScript;
    private SimpleButtonScript MenuButton;
    private SimpleButtonScript ShuffleButton;
    private ProgressButtonScript HintButton;
    private ProgressButtonScript SkipButton;
    /// <summary>
    /// Counts hints taken since the last resetHintDuration. Each hint lengthens the next hint wait
    /// by HintIncrease.
    /// </summary>
    private int HintCounter = 0;

    #endregion

    #region public properties

    /// <summary>
    /// Cheater mode replaces the base with 5, and HardMode doubles whichever value was chosen:
    /// normal 30, hard 60, cheater 5, cheater plus hard 10.
    /// </summary>
    public int HintDuration
    {
        get
        {
            int val = MahjongScript.GameScript.Cheater ? 5 : HINT_DURATION;
            if (MahjongScript.GameScript.HardMode)
            {
                val *= 2;
            }
            return val;
        }
    }

    /// <summary>
    /// Extra wait added for each hint already used. Cheater mode makes it 0, so hints never slow
    /// down, and HardMode doubles it: 10 normally, 20 in hard mode.
    /// </summary>
    public int HintIncrease
    {
        get
        {
            int val = MahjongScript.GameScript.Cheater ? 0 : HINT_INCREASE;
            if (MahjongScript.GameScript.HardMode)
            {
                val *= 2;
            }
            return val;
        }
    }

    /// <summary>
    /// Follows the same rule as HintDuration with a base of 120: normal 120, hard 240, cheater 5,
    /// cheater plus hard 10.
    /// </summary>
    public int SkipMahjongDuration
    {
        get
        {
            int val = MahjongScript.GameScript.Cheater ? 5 : SKIP_MAHJONG_DURATION;
            if (MahjongScript.GameScript.HardMode)
            {
                val *= 2;
            }
            return val;
        }
    }

    public int SkipIspyDuration
    {
        get
        {
            int val = MahjongScript.GameScript.Cheater ? 5 : SKIP_ISPY_DURATION;
            if (MahjongScript.GameScript.HardMode)
            {
                val *= 2;
            }
            return val;
        }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Making the fader the last sibling makes the canvas draw it above all earlier children, so it
    /// covers buttons and windows.
    /// </summary>
    public void bringFaderToFront()
    {
        if (mFaderScript != null)
        {
            mFaderScript.transform.SetAsLastSibling();
        }
    }

    public void fadeIn(float speed)
    {
        bringFaderToFront();
        if (mFaderScript != null)
        {
            // Starts from the fader's current visible level (Alpha scaled by MaxAlpha) rather than
            // 0, so a half-dimmed screen continues darkening instead of flashing clear.
            mFaderScript.startShowing(null, mFaderScript.Alpha*mFaderScript.MaxAlpha, 1f, speed);
        }
    }
    #endregion

    #region private methods

    private void showFader()
    {
        bringFaderToFront();
        if (mFaderScript != null)
        {
            // Dims from 0 to 0.5 at speed 4 and registers handleFaderClicked, so a click on the
            // dimmed area closes the top window.
            mFaderScript.startShowing(handleFaderClicked, 0, 0.5f, 4f);
        }
    }

    private void hideFader()
    {
        if (mFaderScript != null)
        {
            mFaderScript.startHiding();
        }
    }

    #endregion

    #region stages display

    public void showLevelComplete()
    {
        // The old window is hidden before the new one is stored. If that hide raises OnHide,
        // onHide clears mCurrentWindow before this method reassigns it, so the new window's
        // reference survives.
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader();
        LevelCompleteWindow window = new LevelCompleteWindow();
        window.TextData = MahjongScript.GameScript.Localization.getString("levelcomplete");
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.LevelComplete;
    }

    private void showInstructions(string key)
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader();
        InstructionsWindow window = new InstructionsWindow();
        window.TextData = MahjongScript.GameScript.Localization.getString(key);
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.Instructions;
    }

    public void showIspyInstructions(Layout.IspyMode ispyMode)
    {
        // The key is built from IspyScript.GameMode in the form instructions.<mode>, using
        // Layout.mode2str.
        string key = "instructions." + Layout.mode2str(MahjongScript.IspyScript.GameMode);
        showInstructions(key);
    }

    public void showMahjongInstructions()
    {
        showInstructions("instructions.mahjong");
    }

    public void showOptions()
    {
        if (mCurrentWindow != null)
        {
            mCurrentWindow.hide(false);
        }
        showFader();
        // The true argument marks the in-game options window; the main menu passes false.
        OptionsWindow window = new OptionsWindow(true);
        window.show();
        window.OnHide += onHide;
        mCurrentWindow = window;
        State = WindowState.Options;
    }

    #endregion

    #region scene load

    public void loadMainMenu()
    {
        // Progress is saved first because LoadScene in the coroutine replaces this scene.
        if (MahjongScript != null)
        {
            MahjongScript.saveGame();
        }
        StartCoroutine(mainMenuCoroutine());
    }

    IEnumerator mainMenuCoroutine()
    {
        MahjongScript.MusicScript.muffleDown();
        // UIFaderScript here is this class's property, not the type, by C#'s rule for a member
        // named like its type. The fade runs from half to full cover, and the one-second wait lets
        // it finish before the scene loads.
        UIFaderScript.startShowing(null, 0.5f, 1f, 1f);
        yield return new WaitForSeconds(1f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("mainmenu");
    }

    #endregion

    void Start ()
    {
        // Depends on scene objects named camera and Canvas and on the named children found below.
        // A missing name makes Find return null and the chained call throw.
        GameObject camera = GameObject.Find("camera");
        MahjongScript = camera.GetComponent<MahjongScript>();
        // get canvas
        mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        GameObject prefab_fader = (GameObject)(Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject)));
        mFader = GameObject.Instantiate(prefab_fader);
        // Passing false keeps the prefab's local layout instead of its world position, so the
        // fader fits the canvas.
        mFader.transform.SetParent(mCanvas.transform, false);
        mFader.name = "ui_fader";
        mFaderScript = mFader.GetComponent<UIFaderScript>();
        mFaderScript.Speed = 1f;
        // buttons
        MenuButton = mCanvas.transform.Find("menu_button").GetComponent<SimpleButtonScript>();
        MenuButton.setText(MahjongScript.GameScript.Localization.getString("menu"));
        MenuButton.addListener(handleMenuClick);
        // All four buttons start hidden until showButtons(true), for example from onTilesFliedIn
        // or onIspyLaunched.
        MenuButton.setVisible(false);
        ShuffleButton = mCanvas.transform.Find("shuffle_button").GetComponent<SimpleButtonScript>();
        // In Ispy state the shuffle button serves as an instructions button, matching the branch
        // in handleShuffleClick.
        if (MahjongScript.GameScript.State != GameScript.GameState.Ispy)
        {
            ShuffleButton.setText(MahjongScript.GameScript.Localization.getString("shuffle"));
        }
        else
        {
            ShuffleButton.setText(MahjongScript.GameScript.Localization.getString("instructions"));
        }
        ShuffleButton.addListener(handleShuffleClick);
        ShuffleButton.setVisible(false);
        HintButton = mCanvas.transform.Find("hint_button").GetComponent<ProgressButtonScript>();
        HintButton.setText(MahjongScript.GameScript.Localization.getString("hint"));
        HintButton.Duration = HintDuration;
        // The countdown starts after Duration is set so it uses the new length. Every timer
        // restart repeats this pair in the same order.
        HintButton.State = ProgressButtonScript.ProgressState.InProgress;
        HintButton.addListener(handleHintClick);
        HintButton.show(false);
        SkipButton = mCanvas.transform.Find("skip_button").GetComponent<ProgressButtonScript>();
        SkipButton.setText(MahjongScript.GameScript.Localization.getString("skip"));
        SkipButton.Duration = SkipMahjongDuration;
        SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        SkipButton.addListener(handleSkipClick);
        SkipButton.show(false);
    }
	
	void Update ()
    {
	}

    #region buttons handlers

    public void resetHintDuration()
    {
        // Resets the hint count so the next wait returns to the base HintDuration.
        HintCounter = 0;
        if (HintButton != null)
        {
            HintButton.Duration = HintDuration;
            HintButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
    }

    public void resetSkipDuration()
    {
        if (ShuffleButton != null)
        {
            SkipButton.Duration = (MahjongScript.GameScript.State == GameScript.GameState.Ispy) ? SkipIspyDuration : SkipMahjongDuration;
            SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
    }

    private void handleMenuClick()
    {
        showOptions();
    }

    private void handleShuffleClick()
    {
        if (MahjongScript != null)
        {
            // When an Ispy game exists the button shows its instructions; otherwise it reshuffles
            // the tiles.
            if (MahjongScript.IspyScript != null)
            {
                showIspyInstructions(MahjongScript.IspyScript.GameMode);
            }
            else
            {
                MahjongScript.shuffle();
            }
        }
    }

    private void handleHintClick()
    {
        if (MahjongScript != null)
        {
            MahjongScript.hint();
            // The counter is incremented before the multiply. In normal mode the first hint sets
            // the next wait to 30 + 1*10 = 40 and the second to 50; in hard mode the first gives
            // 60 + 1*20 = 80.
            HintButton.Duration = HintDuration + ++HintCounter * HintIncrease;
            HintButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
    }

    private void handleSkipClick()
    {
        if (MahjongScript != null)
        {
            MahjongScript.skip();
            SkipButton.Duration = SkipMahjongDuration;
            SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        }
    }

    private void handleFaderClicked()
    {
        // returning from stages or options menu 
        UIWindow wnd = mCurrentWindow;
        if (wnd == null)
        {
            return;
        }
        // Follows Overlap links to the window stacked on top and hides only that one, so each
        // click closes a single layer.
        while (wnd.Overlap != null)
        {
            wnd = wnd.Overlap;
        }
        if (wnd != null)
        {
            wnd.hide(false);
        }
    }
    #endregion

    #region listeners

    public void onIspyLaunched()
    {
        // Entering Ispy switches the skip timer to the Ispy length (120, or 240 in hard mode) and
        // relabels the shuffle button before showing all buttons.
        SkipButton.Duration = SkipIspyDuration;
        SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        ShuffleButton.setText(MahjongScript.GameScript.Localization.getString("instructions"));
        showButtons(true);
    }

    public void onIspyFinished()
    {
        SkipButton.Duration = SkipMahjongDuration;
        SkipButton.State = ProgressButtonScript.ProgressState.InProgress;
        showButtons(false);
    }

    public void showButtons(bool visible)
    {
        // Does nothing until Start has found all four buttons, so events that arrive earlier are
        // ignored.
        if (MenuButton != null && HintButton != null && SkipButton != null && ShuffleButton != null)
        {
            MenuButton.setVisible(visible);
            HintButton.show(visible);
            SkipButton.show(visible);
            ShuffleButton.setVisible(visible);
        }
    }

    public void onDialogLaunched()
    {
        showButtons(false);
    }

    public void onDialogFinished()
    {
    }

    /// <summary>
    /// Buttons stay hidden while tiles move and return only through onTilesFliedIn.
    /// </summary>
    public void onTilesFlyOut()
    {
        showButtons(false);
    }

    public void onTilesFlyIn()
    {
        showButtons(false);
    }

    public void onTilesFliedIn()
    {
        showButtons(true);
    }
    #endregion

    #region properties

    public WindowState State
    {
        get { return mState; }
        set { mState = value; }
    }

    public UIFaderScript UIFaderScript
    {
        get { return mFaderScript; }
    }
    #endregion

    #region ui callbacks

    /// <summary>
    /// Subscribed to each window's OnHide. It removes the dimming and forgets the window so the
    /// next show call starts with no window open.
    /// </summary>
    private void onHide(bool successfully)
    {
        hideFader();
        
        mCurrentWindow = null;

        State = WindowState.None;
    }
        
	#endregion
}
