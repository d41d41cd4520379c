/*
 * Drives the level map screen. Start looks up scene objects, wires the menu, play, instructions
 * and difficulty buttons, loads the three level marker sprites, and reads the highest unlocked
 * level and the current level from the game state. Update animates a pulsing light over the
 * selected level and four drifting fog sprites. LateUpdate polls InputHandler, and its state
 * changes select or launch levels or show achievement hints. Instruction and difficulty windows
 * open over a fader, and closing one, by its own controls or by clicking the fader, hides the
 * fader through onHide. Leaving the screen fades out for one second before the main menu or game
 * scene loads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class MapUI : MonoBehaviour
{
  private GameScript GameScript;
  private MusicScript MusicScript;
  private Canvas mCanvas;
  private SimpleButtonScript DifficultyButton;
  private Sprite LevelOnSprite;
  private Sprite LevelOffSprite;
  private Sprite LevelSelSprite;
  private SpriteRenderer LightingSpriteRenderer;
  /// <summary>
  /// Phase of the light pulse, kept in [0, 1); it advances 0.25 per second, so one pulse lasts four
  /// seconds.
  /// </summary>
  private float LightingProgress;
  /// <summary>
  /// Fog animation time, wrapped at 720, which is a whole multiple of every fog period (2, 3, 4 and
  /// 6), so the wrap causes no visible jump.
  /// </summary>
  private float FogProgress;
  private GameObject mFader;
  private UIFaderScript mFaderScript;
  /// <summary>
  /// Highest level index the profile has unlocked; levels above it draw as off and can't be
  /// selected by tapping.
  /// </summary>
  private int MaxLevel;
  /// <summary>
  /// Index into GameScript.GamePlay.Levels of the highlighted level; Start clamps it to at least 0.
  /// </summary>
  private int SelectedIndex;
  private InputHandler InputHandler;
  private AchievementHintScript AchievementHintScript;
  private SpriteRenderer[] Fogs;
  /// <summary>
  /// Fog positions captured in Start, so each frame's offset is applied to the starting point
  /// instead of piling up.
  /// </summary>
  private Vector3[] FogInitPositions;
  /// <summary>
  /// Window currently open over the fader, or null; onHide clears it when that window closes.
  /// </summary>
  private UIWindow mCurrentWindow;

  /// <summary>
  /// Moving the fader to the last child of its parent makes it draw above the other canvas
  /// children.
  /// </summary>
  public void bringFaderToFront()
  {
    // no need to create a canvas, because Map scene already has it
    if(mFaderScript != null) {
      mFaderScript.transform.SetAsLastSibling();
    }
  }

  private void showFader()
  {
    bringFaderToFront();
    if(mFaderScript != null) {
      // handleFaderClicked is passed as the fader's callback, which closes the topmost window.
      mFaderScript.startShowing(handleFaderClicked, 0.0f, 0.5f, 4.0f);
    } // if
  }

  private void hideFader()
  {
    if(mFaderScript != null) {
      mFaderScript.startHiding();
    } // if
  }

  public void showInstructions()
  {
    // Only one window is tracked at a time, so any open one is closed before it is replaced.
    if(mCurrentWindow != null) {
      mCurrentWindow.hide(false);
    } // if
    showFader();
    InstructionsWindow InstructionsWindow = new InstructionsWindow();
    InstructionsWindow.TextData = GameScript.Localization.getString("instructions.map");
    InstructionsWindow.show();
    // onHide runs when the window closes, hiding the fader and clearing mCurrentWindow.
    InstructionsWindow.OnHide += onHide;
    mCurrentWindow = InstructionsWindow;
  }

  public void showDifficulty()
  {
    if(mCurrentWindow != null) {
      mCurrentWindow.hide(false);
    } // if
    showFader();
    DifficultyWindow DifficultyWindow = new DifficultyWindow();
    DifficultyWindow.show();
    DifficultyWindow.OnHide += onHide;
    mCurrentWindow = DifficultyWindow;
  }

  /// <summary>
  /// Each level name is looked up as a child of the "levels" object, and names with no child are
  /// skipped. The selected level gets the selected sprite even if locked; otherwise indices above
  /// MaxLevel are off and the rest on. Example: MaxLevel 2 and SelectedIndex 1 give on, sel, on,
  /// off for levels 0 to 3.
  /// </summary>
  private void updateLevels()
  {
    // The light stays hidden unless the selected level's marker is found in the loop.
    LightingSpriteRenderer.enabled = false;
    Transform LevelsTransform = GameObject.Find("levels").transform;
    for(int LevelIndex = 0; LevelIndex < GameScript.GamePlay.Levels.Length; ++LevelIndex) {
      string LevelName = GameScript.GamePlay.Levels[LevelIndex];
      Transform LevelTransform = LevelsTransform.Find(LevelName);
      if(LevelTransform == null) continue;
      SpriteRenderer LevelSpriteRenderer = LevelTransform.GetComponent<SpriteRenderer>();
      if(SelectedIndex == LevelIndex) {
        LevelSpriteRenderer.sprite = LevelSelSprite;
        LightingSpriteRenderer.enabled = true;
        LightingSpriteRenderer.transform.position = LevelTransform.position;
      } else
      if(LevelIndex > MaxLevel) {
        LevelSpriteRenderer.sprite = LevelOffSprite;
      } else {
        LevelSpriteRenderer.sprite = LevelOnSprite;
      } // if
    } // for LevelIndex
  }

  /// <summary>
  /// Child "stella" + index is shown only when that achievement is reached; a missing "stellas"
  /// object or child is skipped. showAchievementHint parses the same name pattern back into an
  /// index.
  /// </summary>
  private void updateStellas()
  {
    GameObject StellasGameObject = GameObject.Find("stellas");
    if(StellasGameObject == null) {
      return;
    } // if
    for(int AchievementIndex = 0; AchievementIndex < GameScript.AchievementMgr.Achievements.Length; ++AchievementIndex) {
      string AchievementName = GameScript.AchievementMgr.Achievements[AchievementIndex];
      Transform StellaTransform = StellasGameObject.transform.Find("stella" + AchievementIndex);
      if(StellaTransform == null) continue;
      SpriteRenderer StellaSpriteRenderer = StellaTransform.GetComponent<SpriteRenderer>();
      StellaSpriteRenderer.enabled = GameScript.AchievementMgr.isReached(AchievementName);
    } // for AchievementIndex
  }

  void Start()
  {
    InputHandler = new InputHandler();
    GameScript = GameObject.Find("game").GetComponent<GameScript>();
    mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
    GameObject Prefab = (GameObject)Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject));
    mFader = Object.Instantiate<GameObject>(Prefab);
    mFader.transform.SetParent(mCanvas.transform, false);
    mFader.name = "ui_fader";
    mFaderScript = mFader.GetComponent<UIFaderScript>();
    mFaderScript.Speed = 1.0f;
    SimpleButtonScript MenuButton = GameObject.Find("menu_button").GetComponent<SimpleButtonScript>();
    MenuButton.setText(GameScript.Localization.getString("menu"));
    MenuButton.addListener(handleMenuClick);
    SimpleButtonScript PlayButton = GameObject.Find("play_button").GetComponent<SimpleButtonScript>();
    PlayButton.setText(GameScript.Localization.getString("play"));
    PlayButton.addListener(handlePlayClick);
    SimpleButtonScript InstructionsButton = GameObject.Find("instructions_button").GetComponent<SimpleButtonScript>();
    InstructionsButton.setText(GameScript.Localization.getString("instructions"));
    InstructionsButton.addListener(handleInstructionsClick);
    DifficultyButton = GameObject.Find("difficulty_button").GetComponent<SimpleButtonScript>();
    updateDifficultyButtonText();
    DifficultyButton.addListener(handleDifficultyClick);
    AchievementHintScript = GameObject.Find("achievement_hint").GetComponent<AchievementHintScript>();
    LevelOnSprite = Resources.Load("gfx/ui/level-on", typeof(Sprite)) as Sprite;
    LevelOffSprite = Resources.Load("gfx/ui/level-off", typeof(Sprite)) as Sprite;
    LevelSelSprite = Resources.Load("gfx/ui/level-sel", typeof(Sprite)) as Sprite;
    MaxLevel = GameScript.ProfileMgr.getInt("maxlevel");
    // getLevelIndex gives -1 for an unknown name, and Mathf.Max turns that into the first level.
    SelectedIndex = Mathf.Max(0, GameScript.GamePlay.getLevelIndex(GameScript.Level.LevelName));
    LightingSpriteRenderer = GameObject.Find("levels").transform.Find("light").GetComponent<SpriteRenderer>();
    updateLevels();
    updateStellas();
    // Fogs[3] is the fog that scales in updateFogColor; the first three move.
    Fogs = new SpriteRenderer[4];
    Fogs[0] = GameObject.Find("map-fog1").GetComponent<SpriteRenderer>();
    Fogs[1] = GameObject.Find("map-fog2").GetComponent<SpriteRenderer>();
    Fogs[2] = GameObject.Find("map-fog3").GetComponent<SpriteRenderer>();
    Fogs[3] = GameObject.Find("map-fog4").GetComponent<SpriteRenderer>();
    FogInitPositions = new Vector3[4];
    FogInitPositions[0] = Fogs[0].transform.position;
    FogInitPositions[1] = Fogs[1].transform.position;
    FogInitPositions[2] = Fogs[2].transform.position;
    FogInitPositions[3] = Fogs[3].transform.position;
    // The flag is saved at once, so the instructions open automatically only on the first visit,
    // even if the scene is left before the 0.25 second delay ends.
    if(!GameScript.ProfileMgr.getBool("mapshown")) {
      StartCoroutine(showInstructionsCoroutine());
      GameScript.ProfileMgr.set("mapshown", true);
    } // if
    MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
    MusicScript.selectGroup("menu");
  }
  
  void Update()
  {
    LightingProgress += Time.deltaTime * 0.25f;
    // Subtracting whole cycles keeps the phase in [0, 1) even when one frame's delta spans more
    // than a cycle.
    while(LightingProgress >= 1.0f) {
      LightingProgress -= 1.0f;
    } // while
    updateLightingColor();
    FogProgress += Time.deltaTime * 0.25f;
    while(FogProgress > 720.0f) {
      FogProgress -= 720.0f;
    } // while
    updateFogColor();
  }

  void LateUpdate()
  {
    InputHandler.update(processInputState);
  }

  private void updateDifficultyButtonText()
  {
    DifficultyButton.setText(GameScript.HardMode ? GameScript.Localization.getString("difficulty.hard") : GameScript.Localization.getString("difficulty.easy"));
  }

  private void updateLightingColor()
  {
    // The cosine term makes k rise from 0 at phase 0 to 1 at phase 0.5 and fall back; it is then
    // scaled into 0.25 to 0.75. Phase 0 gives 0.25, phase 0.25 gives 0.5, phase 0.5 gives 0.75.
    float k = 1.0f - (Mathf.Cos(LightingProgress * Mathf.PI * 2.0f) + 1.0f) / 2.0f;
    k *= 0.5f;
    k += 0.25f;
    LightingSpriteRenderer.color = new Color(k, k, k);
  }

  /// <summary>
  /// Each fog gets a grey tint between 0.5 and 1 from its own sine or cosine, so the four brighten
  /// and dim out of step. At 0.25 progress per second, a period of 3 lasts 12 seconds. The first
  /// two fogs slide left by 0 to 0.5 units, the third sways 0.125 units either way, and the fourth
  /// scales.
  /// </summary>
  private void updateFogColor()
  {
    float k = (Mathf.Cos(FogProgress / 3.0f * Mathf.PI * 2.0f) + 1.0f)/ 4.0f + 0.5f;
    Fogs[0].color = new Color(k, k, k);
    float d = (Mathf.Sin(FogProgress / 6.0f * Mathf.PI * 2.0f) + 1.0f) / 4.0f;
    Fogs[0].transform.position = new Vector3(FogInitPositions[0].x - d, FogInitPositions[0].y, FogInitPositions[0].z);
    k = (Mathf.Sin(FogProgress / 3.0f * Mathf.PI * 2.0f) + 1.0f) / 4.0f + 0.5f;
    Fogs[1].color = new Color(k, k, k);
    d = (Mathf.Cos(FogProgress / 6.0f * Mathf.PI * 2.0f) + 1.0f) / 4.0f;
    Fogs[1].transform.position = new Vector3(FogInitPositions[1].x - d, FogInitPositions[1].y, FogInitPositions[1].z);
    k = (Mathf.Cos(FogProgress / 2.0f * Mathf.PI * 2.0f) + 1.0f) / 4.0f + 0.5f;
    Fogs[2].color = new Color(k, k, k);
    d = Mathf.Cos(FogProgress / 6.0f * Mathf.PI * 2.0f) / 8.0f;
    Fogs[2].transform.position = new Vector3(FogInitPositions[2].x + d, FogInitPositions[2].y, FogInitPositions[2].z);
    k = (Mathf.Sin(FogProgress / 2.0f * Mathf.PI * 2.0f) + 1.0f) / 4.0f + 0.5f;
    Fogs[3].color = new Color(k, k, k);
    d = Mathf.Cos(FogProgress / 4.0f * Mathf.PI * 2.0f) / 8.0f;
    // Scale is rebuilt each frame from the unchanged z scale, so x and y swing between z - 0.125
    // and z + 0.125 instead of drifting.
    Fogs[3].transform.localScale = new Vector3(Fogs[3].transform.localScale.z + d, Fogs[3].transform.localScale.z + d, Fogs[3].transform.localScale.z);
  }

  /// <summary>
  /// InputHandler.update calls this each LateUpdate with the new and previous states. While the
  /// pointer is over a UI object it does nothing, so presses on buttons or windows don't also hit
  /// the map.
  /// </summary>
  private void processInputState(InputHandler.InputState state, InputHandler.InputState lastState)
  {
    // is the pointer now over the ui
    EventSystem EventSystem = EventSystem.current;
    if(EventSystem.IsPointerOverGameObject()) {
      return;
    } // if
    // Entering Navigate counts as a press; leaving Navigate for Scroll or None counts as a
    // release. Other transitions are ignored.
    if(state != lastState) {
      switch(state) {
        case InputHandler.InputState.Navigate: {
          onSingleTouchDown();
        } break;
        case InputHandler.InputState.Scroll: {
          if(lastState == InputHandler.InputState.Navigate) onSingleTouchUp();
        } break;
        case InputHandler.InputState.None: {
          if(lastState == InputHandler.InputState.Navigate) {
            onSingleTouchUp();
          } // if
        } break;
      } // switch
    } else
    if(SystemInfo.deviceType == DeviceType.Desktop && state == InputHandler.InputState.None) {
      // On desktop, hovering with nothing pressed shows the hint for the stella under the cursor,
      // or hides the hint when there is none.
      showAchievementHint(focusStella());
    } // if
  }

  /// <summary>
  /// The first collider under the pointer that names an unlocked level wins. A different level
  /// becomes selected and its light pulse restarts from dim, while tapping the already selected
  /// level starts it. Locked levels and other colliders fall through; if nothing matched, handhelds
  /// show the hint for a tapped stella.
  /// </summary>
  private void onSingleTouchDown()
  {
    Collider2D[] Colliders = Physics2D.OverlapPointAll(InputHandler.WorldPosition);
    if(Colliders != null) {
      foreach(Collider2D Collider in Colliders) {
        int LevelIndex = GameScript.GamePlay.getLevelIndex(Collider.name);
        if(LevelIndex != -1 && LevelIndex <= MaxLevel) {
          if(SelectedIndex != LevelIndex) {
            SelectedIndex = LevelIndex;
            updateLevels();
            LightingProgress = 0.0f;
            updateLightingColor();
          } else {
            handlePlayClick();
          } // if
          SoundManager.playSound("click");
          return;
        } // if
      } // foreach
      if(SystemInfo.deviceType == DeviceType.Handheld) showAchievementHint(focusStella());
    } // if
  }

  /// <summary>
  /// Returns the first collider under the pointer whose name begins with "stella", or null.
  /// </summary>
  private Collider2D focusStella()
  {
    Collider2D[] Colliders = Physics2D.OverlapPointAll(InputHandler.WorldPosition);
    if(Colliders == null) return null;
    foreach(Collider2D Collider in Colliders) {
      if(Collider.name.IndexOf("stella") == 0) {
        return Collider;
      } // if
    } // foreach
    return null;
  }

  /// <summary>
  /// On a handheld, lifting the finger closes the hint the tap opened.
  /// </summary>
  private void onSingleTouchUp()
  {
    if(SystemInfo.deviceType == DeviceType.Handheld) {
      hideAchievementHint();
    } // if
  }

  /// <summary>
  /// The difficulty label is refreshed because the window that just closed may have changed
  /// GameScript.HardMode.
  /// </summary>
  void onHide(bool successfully)
  {
    hideFader();
    mCurrentWindow = null;
    updateDifficultyButtonText();
  }

  void showAchievementHint(Collider2D stella)
  {
    if(stella != null) {
      // The index comes from the name suffix: "stella3" gives 3, which selects the achievement and
      // the "ach3.title" and "ach3.descr" strings.
      int AchievementIndex = int.Parse(stella.name.Substring("stella".Length));
      // Re-showing is skipped when the same hint is already visible, so hovering over one stella
      // every frame doesn't restart it.
      if(!AchievementHintScript.Visible || AchievementHintScript.AchievementIndex != AchievementIndex) {
        string AchievementName = GameScript.AchievementMgr.Achievements[AchievementIndex];
        string Title = GameScript.Localization.getString("ach" + AchievementIndex + ".title");
        string Description = GameScript.Localization.getString("ach" + AchievementIndex + ".descr");
        bool Reached = GameScript.AchievementMgr.isReached(AchievementName);
        AchievementHintScript.show(Title, Description, Reached, stella.transform.position);
        AchievementHintScript.AchievementIndex = AchievementIndex;
      } // if
    } else {
      hideAchievementHint();
    } // if
  }

  void hideAchievementHint()
  {
    if(AchievementHintScript.Visible) {
      AchievementHintScript.hide();
    } // if
  }

  void handleMenuClick()
  {
    StartCoroutine(mainMenuCoroutine());
  }

  void handlePlayClick()
  {
    int CurrentIndex = GameScript.GamePlay.getLevelIndex(GameScript.Level.LevelName);
    // The level switches, GameScript.IspyData is dropped and the game is saved only when the
    // selection differs from the current level; replaying the current level keeps IspyData.
    if(SelectedIndex != -1 && SelectedIndex != CurrentIndex) {
      GameScript.selectLevel(SelectedIndex);
      GameScript.IspyData = null;
      GameScript.saveGame();
    } // if
    StartCoroutine(playCoroutine());
  }

  void handleInstructionsClick()
  {
    showInstructions();
  }

  void handleDifficultyClick()
  {
    showDifficulty();
  }

  /// <summary>
  /// Starts the fader with no callback, then loads the main menu after a fixed one-second wait.
  /// </summary>
  IEnumerator mainMenuCoroutine()
  {
    mFaderScript.startShowing(null, 0.0f, 1.0f, 1.0f);
    yield return new WaitForSeconds(1);
    SceneManager.LoadScene("mainmenu");
  }

  IEnumerator playCoroutine()
  {
    // The music fades out along with the screen before the game scene loads.
    MusicScript.muffleDown();
    mFaderScript.startShowing(null, 0.0f, 1.0f, 1.0f);
    yield return new WaitForSeconds(1);
    SceneManager.LoadScene("mahjong");
  }

  /// <summary>
  /// Follows each window's Overlap link to the end of the chain and hides that window, so a fader
  /// click closes only the one on top.
  /// </summary>
  void handleFaderClicked()
  {
    UIWindow CurrentWindow = mCurrentWindow;
    if(CurrentWindow != null) {
      while(CurrentWindow.Overlap != null) {
        CurrentWindow = CurrentWindow.Overlap;
      } // while
    } // if
    if(CurrentWindow != null) {
      CurrentWindow.hide(false);
    }
  }

  /// <summary>
  /// Waits a quarter second before the first-visit instructions open.
  /// </summary>
  IEnumerator showInstructionsCoroutine()
  {
    yield return new WaitForSeconds(0.25f);
    showInstructions();
  }
}
