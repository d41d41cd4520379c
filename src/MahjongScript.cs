/*
 * Runs one scene of a level that alternates tile-matching boards, object-search rounds and
 * character dialogs. The level's progress lives in a GameScript found at start-up, and doGameStep
 * reads or advances its state and launches the matching stage. Taps arrive through InputHandler in
 * LateUpdate and are routed to the open dialog first, then the search round, and only then to tile
 * picking. Coroutines animate tiles flying in and out, matched pairs flying apart and the
 * finishing effects; each stage's end calls doGameStep(true) again, which is how the level moves
 * forward.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class MahjongScript : MonoBehaviour
{
    /// <summary>
    /// Used both as the number of face sprites loaded in Start and as the modulus for periodic
    /// saves while pairs are removed.
    /// </summary>
    public const int SAVESTEPS = 20;

    /// <summary>
    /// Tile under the pointer when the tap began; a tap only counts if it ends on this same tile.
    /// </summary>
    private Tile TileOnTouchDown = null;
    /// <summary>
    /// Tile picked by the previous tap and waiting for a partner; null when nothing is picked.
    /// </summary>
    private Tile FocusedTile = null;

    /// <summary>
    /// Index i holds the face for FaceId i + 1.
    /// </summary>
    private List<Sprite> FaceSprites = new List<Sprite>();
    
    /// <summary>
    /// In hard mode this grey is used for both free and blocked tiles, so only the picked tile
    /// stands out.
    /// </summary>
    private static readonly Color ColorHard = new Color(0.75f, 0.75f, 0.75f, 1f);
    private static readonly Color ColorTouchable = new Color(0.9f, 0.9f, 0.9f, 1f);
    private static readonly Color ColorUntouchable = new Color(0.6f, 0.6f, 0.6f, 1f);
    private static readonly Color ColorSelected = new Color(1f, 1f, 1f, 1f);

    public GameScript GameScript = null;
    public MusicScript MusicScript = null;

    public MahjongUI MahjongUI = null;

    private InputHandler InputHandler = null;
    private CameraCtrl CameraCtrl = null;
    private Collider BackPlaneCollider = null;
    private GameObject TilePref = null;
    private MeshRenderer TileSelectMeshRenderer = null;
    private SkeletonAnimation TileSelectSkeleton = null;
    /// <summary>
    /// Local bounds of the tile prefab's sprite, read in Start and used to convert tile grid units
    /// into world units.
    /// </summary>
    private Bounds TileBounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
    private GameObject FaderPref = null;
    private GameObject IspyPref = null;
    private GameObject CharacterPref = null;
    private GameObject HintParticlesPref = null;
    
    public IspyScript IspyScript = null;
    private CharacterScript CharacterScript = null;

    /// <summary>
    /// Seconds spent in the current stage; compared with achievement time limits when a stage is
    /// finished.
    /// </summary>
    private float StateTimer = 0f;

    /// <summary>
    /// Stores a snapshot of the search round only while one is running. Otherwise it clears the
    /// snapshot, so an older one is not saved with a later state.
    /// </summary>
    public void saveGame()
    {
        if (GameScript.State == GameScript.GameState.Ispy && IspyScript != null)
        {
            GameScript.IspyData = IspyScript.makeIspyData();
        }
        else
        {
            GameScript.IspyData = null;
        }
        GameScript.saveGame();
    }

    /// <summary>
    /// Flies the tiles away and back in with new faces. If calcFaceIds reports failure, the board
    /// is skipped instead.
    /// </summary>
    public void shuffle()
    {
        if (GameScript.State != GameScript.GameState.Mahjong) return;
        
        // Marks the help as used, which blocks the no-shuffle achievement checked in doGameStep.
        GameScript.ProfileMgr.set("shuffleused", true);

        bool ok = GameScript.Level.CurrentLayout.calcFaceIds();
        if (ok) StartCoroutine(tilesFlyOutCoroutine(true));
        else StartCoroutine(skipCoroutine());
    }

    /// <summary>
    /// During a search round the hint is passed on. On the tile board it pulses one free pair for
    /// about one second, and if no pair exists it shuffles.
    /// </summary>
    public void hint()
    {
        GameScript.ProfileMgr.set("hintused", true);

        if (IspyScript != null)
        {
            IspyScript.hint();
        }
        else
        {
            Tile t1 = null;
            Tile t2 = null;
            bool ok = GameScript.Level.CurrentLayout.getRandomPair(out t1, out t2);
            if (ok)
            {
                StartCoroutine(beatCoroutine(t1.GameObject as GameObject, 1f, 0.25f, true, HintParticlesPref));
                StartCoroutine(beatCoroutine(t2.GameObject as GameObject, 1f, 0.25f, true, HintParticlesPref));
                SoundManager.playSound("mahjonghint");
            }
            else
            {
                shuffle();
            }
        }
    }

    /// <summary>
    /// Adds a minute to the stage timer and marks both helps as used, so a skipped stage cannot
    /// earn the no-help or speed achievements.
    /// </summary>
    public void skip()
    {
        StateTimer += 60f;

        GameScript.ProfileMgr.set("shuffleused", true);
        GameScript.ProfileMgr.set("hintused", true);

        if (GameScript.State == GameScript.GameState.Mahjong)
        {
            StartCoroutine(skipCoroutine());
        }
        else if (GameScript.State == GameScript.GameState.Ispy)
        {
            if (IspyScript != null)
            {
                StartCoroutine(skipIspyCoroutine());
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // The order below matters: the tile prefab is scaled before any tile is instantiated, and
        // the back plane collider must exist before input is mapped to the world.
        InputHandler = new InputHandler();

        TilePref = Resources.Load("prefabs/scene/tile_pref", typeof(GameObject)) as GameObject;
        GameObject tileSelectPref = Resources.Load("prefabs/scene/tile_select_pref", typeof(GameObject)) as GameObject;
        GameObject tileSelect = GameObject.Instantiate(tileSelectPref);
        TileSelectMeshRenderer = tileSelect.GetComponent<MeshRenderer>();
        TileSelectSkeleton = tileSelect.GetComponent<SkeletonAnimation>();
        TileSelectMeshRenderer.enabled = false;
        TileBounds = TilePref.GetComponent<SpriteRenderer>().sprite.bounds;
        FaderPref = Resources.Load("prefabs/ui/mahjong_fader_pref", typeof(GameObject)) as GameObject;
        IspyPref = Resources.Load("prefabs/scene/ispy_pref", typeof(GameObject)) as GameObject;
        CharacterPref = Resources.Load("prefabs/scene/character_pref", typeof(GameObject)) as GameObject;

        GameScript = GameObject.Find("game").GetComponent<GameScript>();

        GameObject camera = GameObject.Find("camera");
        Camera cameraCmp = camera.GetComponent<Camera>();
        CameraCtrl = new CameraCtrl(cameraCmp);

        float aspectDelta = CameraCtrl.getAspectDelta(cameraCmp);
        // The tile scale grows with the camera's aspect delta, for example a delta of 1 gives
        // 0.475 + 0.1 = 0.575. Setting it on the loaded prefab makes every later Instantiate copy
        // that scale.
        float tileScale = 0.475f + 0.1f * aspectDelta;
        TilePref.transform.localScale = new Vector3(tileScale, tileScale, tileScale);
        tileSelect.transform.localScale = new Vector3(tileScale, tileScale, tileScale);

        MahjongUI = camera.GetComponent<MahjongUI>();

        GameObject backPlanePref = Resources.Load("prefabs/scene/back_plane_pref", typeof(GameObject)) as GameObject;
        GameObject backPlane = GameObject.Instantiate(backPlanePref);
        // An empty background name keeps the prefab's own sprite.
        if (GameScript.Level.BackGround != string.Empty)
        {
            backPlane.GetComponent<SpriteRenderer>().sprite = Resources.Load("gfx/back/" + GameScript.Level.BackGround, typeof(Sprite)) as Sprite;
        }
        BackPlaneCollider = backPlane.GetComponent<Collider>();

        HintParticlesPref = Resources.Load("prefabs/scene/hint_particles_pref", typeof(GameObject)) as GameObject;

        // Loads faces numbered from 01 to 20 with two-digit names.
        for(int i = 1; i <= SAVESTEPS; i++) FaceSprites.Add(Resources.Load("gfx/tile/tile" + i.ToString("00"), typeof(Sprite)) as Sprite);
        
        // A restored state with nothing left to play, such as a search round with no objects or a
        // board with fewer than two tiles, is treated as finished so the level advances at once.
        bool isFinished = false;
        if (GameScript.State == GameScript.GameState.Ispy 
            && (GameScript.IspyData == null || GameScript.IspyData.Objects.Count == 0)) isFinished = true;
        else if (GameScript.State == GameScript.GameState.Mahjong 
            && GameScript.Level.CurrentLayout.Tiles.Count < 2) isFinished = true;

        doGameStep(isFinished);

        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
        MusicScript.selectGroup("game", string.Empty);
    }

    // Update is called once per frame
    void Update()
    {
        CameraCtrl.update(Time.deltaTime);

        StateTimer += Time.deltaTime;
    }

    void LateUpdate()
    {
        // Runs after Update so that CameraCtrl has already moved the camera this frame before
        // positions are mapped through it.
        InputHandler.update(processInputState);
    }

    void OnDestroy()
    {
        // Tiles live in GameScript and outlive this scene, so their object references are dropped.
        // updateTiles then creates new objects the next time the scene loads.
        if (GameScript.Level.CurrentLayout != null)
        {
            foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
            {
                tile.GameObject = null;
            }
        }
    }

    /// <summary>
    /// Called by InputHandler with the current and previous pointer states. A state change marks
    /// touch down (entering Navigate) or a tap release (Navigate back to None). An unchanged state
    /// drives dragging, panning and pinch zoom.
    /// </summary>
    void processInputState(InputHandler.InputState state, InputHandler.InputState lastState)
    {
        EventSystem evSystem = EventSystem.current;
        // Pointers over UI elements are ignored completely, so button presses never reach the
        // tiles.
        if (evSystem.IsPointerOverGameObject()) return;

        Vector2 position = hitBackPlane(InputHandler.Position);

        if (state != lastState)
        {
            switch (state)
            {
                case InputHandler.InputState.Navigate:
                    onSingleTouchDown();
                    break;

                case InputHandler.InputState.Scroll:
                    if (lastState == InputHandler.InputState.Navigate)
                    {
                    }
                    break;

                case InputHandler.InputState.None:
                    if (lastState == InputHandler.InputState.Navigate)
                    {
                        onSingleTouchUp();
                    }
                    else if (lastState == InputHandler.InputState.Scroll)
                    {
                    }
                    break;
            }
        }
        else
        {
            Vector2 positionLast = hitBackPlane(InputHandler.PositionLast);

            switch (state)
            {
                case InputHandler.InputState.Scroll:
                    if (SystemInfo.deviceType == DeviceType.Handheld)
                    {
                        // Panning uses the drag delta measured on the back plane and moves the
                        // camera the opposite way, so the board follows the finger.
                        Vector2 delta = position - positionLast;
                        CameraCtrl.translate(-delta.x, -delta.y);
                    }
                    break;

                case InputHandler.InputState.Navigate:
                    onSingleTouchMove();
                    break;
            }

            // Zoom applies only on handheld devices and only above a small dead zone of 0.001.
            if (SystemInfo.deviceType == DeviceType.Handheld)
                if (Mathf.Abs(InputHandler.RelativeZoom) > 0.001f)
            {
                CameraCtrl.zoom(InputHandler.RelativeZoom * 2f);
            }
        }
    }

    /// <summary>
    /// Maps a tile's grid cell and layer to a world position. bboxSize is one floor cell in world
    /// units, from the TileFloor rect in sprite pixels scaled by TileBounds and the prefab scale.
    /// The grid is centred on (0, -0.5), with x growing right and y growing down from the top-left
    /// corner lt. Each layer above 0 adds layerOffset, the TileCeil minus TileFloor shift, which
    /// moves higher tiles right and up.
    /// </summary>
    public Vector2 getTileTargetPosition(Tile tile)
    {
        Vector2 bboxSize = new Vector2((float)Tile.TileFloor.width / (float)Tile.Size.x * (TileBounds.size.x / Tile.TileSize.x) * TilePref.transform.localScale.x,
            (float)Tile.TileFloor.height / (float)Tile.Size.y * (TileBounds.size.y / Tile.TileSize.y) * TilePref.transform.localScale.y);
        Vector2 layerOffset = new Vector2((Tile.TileCeil.x - Tile.TileFloor.x) * (TileBounds.size.x / Tile.TileSize.x) * TilePref.transform.localScale.x,
            -(Tile.TileCeil.y - Tile.TileFloor.y) * (TileBounds.size.y / Tile.TileSize.y) * TilePref.transform.localScale.y);

        Vector2 center = new Vector2(0f, -0.5f);
        Vector2 lt = new Vector2(center.x - Layer.GridSize.x * bboxSize.x / 2f,
            center.y + Layer.GridSize.y * bboxSize.y / 2f);
        Vector2 targetPosition = new Vector2(lt.x + tile.Position.x * bboxSize.x, lt.y - tile.Position.y * bboxSize.y);

        return targetPosition + layerOffset * tile.Layer;
    }

    /// <summary>
    /// Creates missing tile objects at their target positions and applies faces. The object name
    /// encodes the tile id so getTouched can map colliders back to tiles. Sorting order rises along
    /// the Tiles list, so tiles later in the list draw above earlier ones.
    /// </summary>
    void updateTiles()
    {
        int sortingOrder = 100;

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            GameObject tileGObject = null;
            if (tile.GameObject == null)
            {
                tileGObject = GameObject.Instantiate(TilePref);
                tileGObject.name = Tile.uid2name(tile.TileId);

                Vector2 targetPosition = getTileTargetPosition(tile);
                tileGObject.transform.position = targetPosition;
                tile.GameObject = tileGObject;
            }
            else
            {
                tileGObject = tile.GameObject as GameObject;
            }

            SpriteRenderer tileSpriteRenderer = tileGObject.GetComponent<SpriteRenderer>();
            // FaceId 0 leaves the current sprite unchanged. Other values index FaceSprites from 1.
            if (tile.FaceId > 0)
            {
                tileSpriteRenderer.sprite = FaceSprites[tile.FaceId - 1];
            }

            tileSpriteRenderer.sortingOrder = sortingOrder++;
        }
    }

    /// <summary>
    /// Projects a screen point onto the back plane collider within 100 units and returns the hit's
    /// world x and y.
    /// </summary>
    public Vector2 hitBackPlane(Vector2 pos)
    {
        Ray ray = CameraCtrl.Camera.ScreenPointToRay(pos);

        RaycastHit hitInfo;
        BackPlaneCollider.Raycast(ray, out hitInfo, 100f);
        return hitInfo.point;
    }

	/// <summary>
	/// Lets the layout recompute which tiles are free, then tints each existing tile object: the
	/// focused free tile is white, other free tiles are light, and blocked tiles are dark (all grey
	/// in hard mode).
	/// </summary>
	void updateTouchableTiles()
	{
		GameScript.Level.CurrentLayout.updateTouchableTiles();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            if (tile.GameObject == null) continue;

            GameObject tileGObject = tile.GameObject as GameObject;

            SpriteRenderer tileSpriteRenderer = tileGObject.GetComponent<SpriteRenderer>();
            tileSpriteRenderer.color = tile.Touchable ? (tile == FocusedTile ? ColorSelected : TouchableColor) : UntouchableColor;
        }
    }

    void updateFocused()
    {
        FocusedTile = getTouched(InputHandler.WorldPosition);
    }

    /// <summary>
    /// Collects every free tile whose collider contains the point. Colliders whose names do not
    /// decode to a tile id (0) are skipped. When tiles overlap, the highest layer wins after a
    /// descending sort.
    /// </summary>
    Tile getTouched(Vector2 worldPosition)
    {
        Collider2D[] colls = Physics2D.OverlapPointAll(worldPosition);
        if (colls != null)
        {
            List<Tile> tilesTouched = new List<Tile>();

            foreach (Collider2D coll in colls)
            {
                int ownerId = Tile.name2uid(coll.name);
                if (ownerId != 0)
                {
                    Tile tile = GameScript.Level.CurrentLayout.getTile(ownerId);
                    if (tile != null && tile.Touchable) tilesTouched.Add(tile);
                }
            }

            if (tilesTouched.Count > 1) tilesTouched.Sort((a, b) => b.Layer.CompareTo(a.Layer));
            if (tilesTouched.Count > 0) return tilesTouched[0];
        }
        return null;
    }

    void removeIspy()
    {
        if (IspyScript != null)
        {
            Destroy(IspyScript);
            IspyScript = null;
        }
    }

    /// <summary>
    /// Only one search round exists at a time; any earlier one is removed before the prefab is
    /// instantiated. Its mode comes from the current layout.
    /// </summary>
    void launchIspy()
    {
        if (IspyScript != null)
        {
            removeIspy();
        }

        GameObject obj = GameObject.Instantiate(IspyPref);
        IspyScript = obj.GetComponent<IspyScript>();
        IspyScript.GameMode = GameScript.Level.CurrentLayout.IspyGameMode;

        MahjongUI.onIspyLaunched();       
    }

    /// <summary>
    /// Creates the talking character. While CharacterScript is set, onSingleTouchUp sends every tap
    /// to it.
    /// </summary>
    void launchDialog(DialogMgr.Dialog dialog, bool before, bool playAppear)
    {
        GameObject cs = GameObject.Instantiate(CharacterPref);
        CharacterScript = cs.GetComponent<CharacterScript>();
        CharacterScript.Dialog = dialog;
        CharacterScript.Before = before;
        CharacterScript.PlayAppear = playAppear;
        MahjongUI.onDialogLaunched();

        if (!string.IsNullOrEmpty(dialog.Sound))
        {
            SoundManager.playSound(dialog.Sound);
        }
    }

	/// <summary>
	/// Shows the looping selection animation over the focused tile and gives the tile a short pulse
	/// of about 0.25 s.
	/// </summary>
	void selectFocusedTile()
	{
		if (FocusedTile == null) return;
		
		GameObject tileGObject = FocusedTile.GameObject as GameObject;
		
		TileSelectMeshRenderer.enabled = true;
		TileSelectMeshRenderer.transform.position = tileGObject.transform.position;
		
		TileSelectSkeleton.loop = true;
        TileSelectSkeleton.AnimationName = "select_tile";
		
		StartCoroutine(beatCoroutine(tileGObject, 4f, 0.05f, false, HintParticlesPref));
	}

    /// <summary>
    /// Moves every tile object outward from the origin and returns the new positions by tile id.
    /// Distance becomes 16 + r + 4 * layer, where r is the tile's distance from the origin. For
    /// example, a layer-1 tile at (3, 4) has r = 5 and is scaled by 25 / 5 to (15, 20). The objects
    /// are moved immediately, so callers that need the old positions must read them first.
    /// </summary>
    Dictionary<int, Vector2> getTileFallFromPositions()
    {
        Vector2 center = new Vector2(0f, 0f);

        Dictionary<int, Vector2> result = new Dictionary<int, Vector2>();
        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            GameObject tileGObject = tile.GameObject as GameObject;

            Vector2 tpos = getTileTargetPosition(tile) - center;
            float rlen = tpos.magnitude;
            // A tile exactly at the origin has no direction, so it is sent straight down.
            if (rlen < 0.00001f)
            {
                tpos.Set(0, -1f);
                rlen = 1f;
            }
            tpos *= (16f + rlen + 4f * tile.Layer) / rlen;

            tileGObject.transform.position = center + tpos;
            result[tile.TileId] = new Vector2(tileGObject.transform.position.x, tileGObject.transform.position.y);
        }
        return result;
    }

    /// <summary>
    /// With switchToNext false, it re-enters the current state, for example after loading. With
    /// true, it first awards the achievements for the stage just finished, then asks GameScript for
    /// the next state and starts that stage.
    /// </summary>
    void doGameStep(bool switchToNext)
    {
        Debug.Log("doGameStep(" + switchToNext + "): " + StateTimer);

        if (switchToNext)
        {
            switch (GameScript.State)
            {
                case GameScript.GameState.Mahjong:
                    if (!GameScript.ProfileMgr.getBool("shuffleused")) GameScript.AchievementMgr.reach("intuitive");
                    if (!GameScript.ProfileMgr.getBool("hintused")) GameScript.AchievementMgr.reach("detective");
                    if (StateTimer < AchievementMgr.ProfessionalTime) GameScript.AchievementMgr.reach("professional");
                    break;

                case GameScript.GameState.Ispy:
                    if (!GameScript.ProfileMgr.getBool("hintused")) GameScript.AchievementMgr.reach("independent");
                    if (StateTimer < AchievementMgr.DashingTime) GameScript.AchievementMgr.reach("dashing");
                    if (GameScript.Level.LevelName == "13") GameScript.AchievementMgr.reach("watchful");
                    break;
            }
        }

        // nextStep is called only when advancing, so re-entering a state never changes progress.
        switch (switchToNext ? GameScript.nextStep() : GameScript.State)
        {
            case GameScript.GameState.DialogBefore:
                StartCoroutine(launchDialogCoroutine(true, switchToNext));
                if (switchToNext) saveGame();
                break;

            case GameScript.GameState.Mahjong:
                // Faces are assigned and the objects are created before the fly-in, because
                // tilesFlyInCoroutine needs every tile's object.
                GameScript.Level.CurrentLayout.calcFaceIds();
                updateTiles();
                updateTouchableTiles();
                StartCoroutine(tilesFlyInCoroutine(false));
                MahjongUI.resetHintDuration();
                MahjongUI.resetSkipDuration();

                if (switchToNext)
                {
                    // The help flags are reset only for a fresh board, so a resumed board keeps
                    // the help it already used.
                    GameScript.ProfileMgr.set("shuffleused", false);
                    GameScript.ProfileMgr.set("hintused", false);
                }
                break;

            case GameScript.GameState.DialogAfter:
                StartCoroutine(launchDialogCoroutine(false, switchToNext));
                if (switchToNext) saveGame();
                break;

            case GameScript.GameState.Ispy:
                StartCoroutine(launchIspyCoroutine());
                break;

            case GameScript.GameState.Finished:
                if (switchToNext)
                {
                    bool completed = false;
                    // The cut scene name is read before loadNextLevel runs.
                    string cutScene = GameScript.Level.CutScene;
                    // When loadNextLevel returns true, the completed flag makes reloadCoroutine
                    // load the final scene.
                    if (GameScript.loadNextLevel())
                    {
                        GameScript.AchievementMgr.reach("killer");
                        completed = true;
                    }
                    else
                    {
                        switch (GameScript.Level.LevelName)
                        {
                            case "02": GameScript.AchievementMgr.reach("brave"); break;
                            case "04": GameScript.AchievementMgr.reach("savior"); break;
                            case "06": GameScript.AchievementMgr.reach("explorer"); break;
                        }
                    }

                    saveGame();
                    StartCoroutine(reloadCoroutine(completed, cutScene));
                }
                break;
        }

        // A fresh stage starts its timer at 0. A resumed stage starts at 600 s, which is the value
        // the time limits in the achievement checks are compared against.
        StateTimer = switchToNext ? 0f : 600f;
    }

    void onSingleTouchDown()
    {
        if (IspyScript != null)
        {
            IspyScript.onSingleTouchDown(InputHandler.WorldPosition);
            return;
        }

        TileOnTouchDown = getTouched(InputHandler.WorldPosition);
    }

    /// <summary>
    /// Routes a completed tap. An open dialog takes it first, then a running search round. Only
    /// after that is it handled as a tile pick, where two different picked tiles with the same
    /// FaceId are removed as a pair.
    /// </summary>
    void onSingleTouchUp()
    {
		TileSelectMeshRenderer.enabled = false;

        if (CharacterScript != null)
        {
            bool finished = CharacterScript.onClick();
            if(finished)
            {
                MahjongUI.onDialogFinished();
                CharacterScript = null;

                doGameStep(true);
            } 
            return;
        }

        if (IspyScript != null)
        {
            bool finished = IspyScript.onSingleTouchUp(InputHandler.WorldPosition);
            if (finished)
            {
                IspyScript = null;

                MahjongUI.onIspyFinished();
                StartCoroutine(finishIspyCoroutine());
            }
            return;
        }

        Tile prevFocused = FocusedTile;

        updateFocused();

        // A tap that started on another tile, or on empty space, cancels the current pick.
        if (TileOnTouchDown != FocusedTile)
        {
            FocusedTile = null;
            return;
        }

        if (FocusedTile != null)
        {
            SoundManager.playSound("mahjongclick");
        }

        updateTouchableTiles();

        // Case 1: a second, different tile is picked. If the faces match, the pair is removed;
        // otherwise the new tile becomes the pick.
        if (prevFocused != null && FocusedTile != null && prevFocused != FocusedTile)
        {
            if (prevFocused.FaceId == FocusedTile.FaceId)
            {
                // Both tiles leave the layout before the touchable update, so neighbours they were
                // blocking become free at once.
                GameScript.Level.CurrentLayout.removeTile(prevFocused);
                GameScript.Level.CurrentLayout.removeTile(FocusedTile);

                SoundManager.playSound("mahjongdouble");
               
                StartCoroutine(flyApartCoroutine(prevFocused.GameObject as GameObject, FocusedTile.GameObject as GameObject, 1000));

                updateTouchableTiles();

                FocusedTile = null;

                if (GameScript.Level.CurrentLayout.Tiles.Count == 0)
                {
					StartCoroutine (finishMahjongCoroutine());
                }
                else if(GameScript.Level.CurrentLayout.Tiles.Count % SAVESTEPS == 10)
                {
                    saveGame();
                }
            }
            else
            {
                selectFocusedTile();
            }
        }
        else if (prevFocused != null && prevFocused == FocusedTile )
        {
            FocusedTile = null;
            updateTouchableTiles();
        }
        else if (FocusedTile != null)
        {
            selectFocusedTile();
        }
    }

    void onSingleTouchMove()
    {
        if (IspyScript != null)
        {
            IspyScript.onSingleTouchMove(InputHandler.WorldPosition);
            return;
        }
    }

    /// <summary>
    /// Fades a black image added to the canvas from opaque to clear over about one second, then
    /// destroys it.
    /// </summary>
    IEnumerator fadeOutCoroutine()
    {
        float progress = 1f;
        bool finished = false;

        GameObject canvas = GameObject.Find("Canvas");
        GameObject faderObject = GameObject.Instantiate(FaderPref);
        Image faderImage = faderObject.GetComponent<Image>();
        faderImage.transform.SetParent(canvas.transform, false);

        while (!finished)
        {
            progress -= Time.deltaTime * 1f;
            if (progress <= 0)
            {
                progress = 0f;
                finished = true;
            }

            faderImage.color = new Color(0, 0, 0, progress);

            yield return null;
        }

        Destroy(faderObject);
    }

    public IEnumerator launchDialogCoroutine(bool before, bool playAppear)
    {
        // When advancing, the dialog waits one second so the previous stage's effects can play.
        if (playAppear) yield return new WaitForSeconds(1f);

        // The dialog is looked up by the index stored on the current layout.
        DialogMgr.Dialog dialog = before ?
            GameScript.DialogMgr.Dialogs[GameScript.Level.CurrentLayout.DialogBefore] :
            GameScript.DialogMgr.Dialogs[GameScript.Level.CurrentLayout.DialogAfter];

        launchDialog(dialog, before, playAppear);
    }

    /// <summary>
    /// Waits a second, starts the round, and after another second shows instructions for the
    /// round's mode.
    /// </summary>
    public IEnumerator launchIspyCoroutine()
    {
        yield return new WaitForSeconds(1f);

        launchIspy();

        yield return new WaitForSeconds(1f);

        MahjongUI.showIspyInstructions(IspyScript.GameMode);
    }

    IEnumerator finishIspyCoroutine()
    {
        float duration = showMagic(true);

        yield return new WaitForSeconds(duration);

        doGameStep(true);
    }

    IEnumerator finishMahjongCoroutine()
    {
        float duration = showMagic(false);
        
        yield return new WaitForSeconds(duration);

        doGameStep(true);
    }

    /// <summary>
    /// Runs the fly-out without a fly-in; that coroutine also waits for the finishing effect. It
    /// then empties the layout and advances.
    /// </summary>
    IEnumerator skipCoroutine()
    {
        yield return tilesFlyOutCoroutine(false);

        GameScript.Level.CurrentLayout.clear();
        doGameStep(true);
    }

    /// <summary>
    /// Takes about 0.5 s. The power 0.7 makes tiles leave fast and slow down, while their scale
    /// grows from the base scale to four times it.
    /// </summary>
    IEnumerator tilesFlyOutCoroutine(bool doFlyIn)
    {
        MahjongUI.onTilesFlyOut();

		SoundManager.playSound("mahjongdisappear");
        
        FocusedTile = null;
        TileSelectMeshRenderer.enabled = false;

        // Current positions are stored before getTileFallFromPositions runs, because that call
        // moves the objects.
        Dictionary<int, Vector2> positionsFrom = new Dictionary<int, Vector2>();
        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            positionsFrom.Add(tile.TileId, (tile.GameObject as GameObject).transform.position);
        }

        Dictionary<int, Vector2> positionsTo = getTileFallFromPositions();

        float progress = 0f;
        bool finished = false;
        while (!finished)
        {
            progress += Time.deltaTime * 2f;
            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }

            float rprogress = Mathf.Pow(progress, 0.7f);

            float scale = TilePref.transform.localScale.x + 3f * TilePref.transform.localScale.x * rprogress;

            foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
            {
                GameObject tileGObject = tile.GameObject as GameObject;
                Vector2 posfrom = positionsFrom[tile.TileId];
                Vector2 posto = positionsTo[tile.TileId];

                tileGObject.transform.position = posfrom + (posto - posfrom) * rprogress;
                tileGObject.transform.localScale = new Vector3(scale, scale, scale);
            }

            yield return null;
        }

        // With doFlyIn set, as in shuffle, new faces are applied and the tiles fall back in.
        // Otherwise the finishing effect plays and its duration is awaited.
        if (doFlyIn)
        {
            updateTiles();
            yield return tilesFlyInCoroutine(false);
        }
        else
        {
            float duration = showMagic(false);

            yield return new WaitForSeconds(duration);
        }
    }

    /// <summary>
    /// Tiles fall from the outer positions to their targets in one second, shrinking from four
    /// times the base scale to 1. The power 1.5 makes the fall speed up. Smoke plays under and over
    /// each layer-0 tile on landing, and a short bounce follows.
    /// </summary>
    IEnumerator tilesFlyInCoroutine(bool fadeOut)
    {
        MahjongUI.onTilesFlyIn();

		SoundManager.playSound("mahjongappear");
		
        if (fadeOut) StartCoroutine(fadeOutCoroutine());

        Dictionary<int, Vector2> positionsFrom = getTileFallFromPositions();
        Dictionary<int, float> errorFall = new Dictionary<int, float>();
        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            // Each tile gets a random bounce size between 0 and 1.
            errorFall[tile.TileId] = Random.Range(0f, 1f);
        }

        List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        GameObject tileBottomSmokePref = Resources.Load("prefabs/scene/fall_bottom_particles_pref", typeof(GameObject)) as GameObject;
        GameObject tileTopSmokePref = Resources.Load("prefabs/scene/fall_top_particles_pref", typeof(GameObject)) as GameObject;
        foreach (Tile t in GameScript.Level.CurrentLayout.Tiles)
        {
            if (t.Layer != 0) continue;
            Vector2 pos = getTileTargetPosition(t);

            GameObject psGo = GameObject.Instantiate(tileBottomSmokePref);
            psGo.transform.position = pos;
            ParticleSystem ps = psGo.GetComponent<ParticleSystem>();
            // The bottom smoke draws behind the tiles (order 2). The top smoke, at order 20000,
            // draws above every tile order set by updateTiles.
            ps.GetComponent<ParticleSystemRenderer>().sortingOrder = 2;
            particleSystems.Add(ps);

            psGo = GameObject.Instantiate(tileTopSmokePref);
            psGo.transform.position = pos;
            ps = psGo.GetComponent<ParticleSystem>();
            ps.GetComponent<ParticleSystemRenderer>().sortingOrder = 20000;
            particleSystems.Add(ps);
        }

        float progress = 0f;
        bool finished = false;
        while (!finished)
        {
            progress += Time.deltaTime * 1f;
            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }

            float rprogress = Mathf.Pow(progress, 1.5f);

            float scale = TilePref.transform.localScale.x + 3f * TilePref.transform.localScale.x * (1f - rprogress);

            foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
            {
                GameObject tileGObject = tile.GameObject as GameObject;
                Vector2 posfrom = positionsFrom[tile.TileId];
                Vector2 posto = getTileTargetPosition(tile);

                tileGObject.transform.position = posfrom + (posto - posfrom) * rprogress;
                tileGObject.transform.localScale = new Vector3(scale, scale, scale);
            }

            yield return null;
        }

        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Play();
            Destroy(ps.gameObject, ps.main.duration);
        }

        // With i = 0 the bounce lasts 0.5 s. The cosine rises from 0 to 1 and back, so tiles lift
        // 1% of the way back toward their fall start and swell by up to 0.5 times the base scale
        // times their random size. At the end both position and scale are exactly on target.
        for (int i = 0; i < 1; i++)
        {
            finished = false;
            progress = 0f;
            while (!finished)
            {
                progress += Time.deltaTime * (2f + 1f * i);
                if (progress >= 1f)
                {
                    progress = 1f;
                    finished = true;
                }

                float rprogress = Mathf.Cos((progress - 0.5f) * Mathf.PI);
                
                foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
                {
                    GameObject tileGObject = tile.GameObject as GameObject;
                    Vector2 posfrom = positionsFrom[tile.TileId];
                    Vector2 posto = getTileTargetPosition(tile);

                    tileGObject.transform.position = posfrom + (posto - posfrom) * (0.99f + 0.003f * i + (1f - rprogress) * (0.01f - 0.003f * i));
                    float scale = TilePref.transform.localScale.x + (0.5f - 0.2f * i) * TilePref.transform.localScale.x * rprogress * errorFall[tile.TileId];
                    tileGObject.transform.localScale = new Vector3(scale, scale, scale);
                }

                yield return null;
            }
        }

        MahjongUI.onTilesFliedIn();

        // Tile instructions are shown only the first time a board ever finishes flying in, tracked
        // by a profile flag.
        if (!GameScript.ProfileMgr.getBool("mahjongstarted"))
        {
            MahjongUI.showMahjongInstructions();
            GameScript.ProfileMgr.set("mahjongstarted", true);
        }
    }

    /// <summary>
    /// Disables the colliders so the tiles can no longer be touched, then swaps the objects so go1
    /// is the left one. go1 flies left and go2 flies right. With no go2, the direction is random.
    /// The first half takes 0.25 s and rises one unit on the sine curve. The second half takes 1 s,
    /// and its height term sin * 16 - 15 drops from 1 to -15. Both objects scale up to double and
    /// spin in opposite directions before being destroyed.
    /// </summary>
    public static IEnumerator flyApartCoroutine(GameObject go1, GameObject go2, int sortingOrder)
    {
        Collider collider = go1.GetComponent<Collider>();
        if (collider) collider.enabled = false;
        if (go2 != null)
        {
            collider = go2.GetComponent<Collider>();
            if (collider) collider.enabled = false;
        }

        if (go2 != null)
        {
            if (go1.transform.position.x > go2.transform.position.x)
            {
                GameObject tmp = go1;
                go1 = go2;
                go2 = tmp;
            }
        }

        bool invertDirections = go2 == null ? Random.Range(0, 100) < 50 : false;

        SpriteRenderer spriteRenderer = go1.GetComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = sortingOrder;
        spriteRenderer.color = ColorSelected;

        SpriteRenderer spriteRenderer2 = go2 != null ? go2.GetComponent<SpriteRenderer>() : null;
        if (spriteRenderer2 != null)
        {
            spriteRenderer2.sortingOrder = sortingOrder;
            spriteRenderer2.color = ColorSelected;
        }

        bool finished = false;
        float progress = 0f;
        Vector2 go1init = go1.transform.position;
        Vector2 go2init = go2 != null ? go2.transform.position : new Vector3(0f, 0f, 0f);

        Vector3 initScale = go1.transform.localScale;

        float seedL = Random.Range(0.5f, 1.5f);
        float seedR = Random.Range(0.5f, 1.5f);

        while (!finished)
        {
            if (progress < 0.5f)
                progress += Time.deltaTime * 2f;
            else
                progress += Time.deltaTime * 0.5f;

            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }
            
            // Both branches equal 1 at progress 0.5, so the path has no jump between the halves.
            float sf = progress < 0.5f ? Mathf.Sin(progress * Mathf.PI) : Mathf.Sin(progress * Mathf.PI) * 16f - 15f;
            float xs = progress < 0.5f ? progress : 0.5f + (progress - 0.5f) * 2f;
            if (invertDirections) xs = -xs;

            go1.transform.position = new Vector3(go1init.x - xs * seedL, go1init.y + sf, 0f);

            if (go2 != null)
            {
                go2.transform.position = new Vector3(go2init.x + xs * seedR, go2init.y + sf, 0f);
            }

            float sc = Mathf.Sin(progress * Mathf.PI / 2f);
            go1.transform.localScale = initScale * (1f + sc);

            if (go2 != null)
            {
                go2.transform.localScale = initScale * (1f + sc);
            }

            // Spin starts at 300 degrees per second and slows to 210 as the scale term reaches 1.
            float rt = Time.deltaTime * 300f * (1f - sc * 0.3f);
            if (invertDirections) rt = -rt;
            go1.transform.Rotate(0f, 0f, rt);
            if (go2 != null) go2.transform.Rotate(0f, 0f, -rt);
            
            yield return null;
        }
        
        Destroy(go1);
        Destroy(go2);
    }

    /// <summary>
    /// Pulses an object's scale by up to scaleinc along half a sine wave lasting 1 / speed seconds,
    /// then returns to its original size. With bringToFront set, the sprite is raised to order 1000
    /// and its order is restored afterwards. Optional particles attached to the object draw at 1001
    /// and are destroyed a second after stopping.
    /// </summary>
    public static IEnumerator beatCoroutine(GameObject obj, float speed, float scaleinc, bool bringToFront, GameObject particlesPref)
    {
        float progress = 0f;
        bool finished = false;

        ParticleSystem particles = null;
        if (particlesPref != null)
        {
            GameObject particlesGo = GameObject.Instantiate(particlesPref);
            particlesGo.transform.SetParent(obj.transform, false);
            particles = particlesGo.GetComponent<ParticleSystem>();
            particles.Play();
            particlesGo.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;
        }
            
        Vector3 scale = obj.transform.localScale;

        SpriteRenderer spriteRenderer = bringToFront ? obj.GetComponent<SpriteRenderer>() : null;
        int sortingOrder = bringToFront ? spriteRenderer.sortingOrder : 0;
        if (bringToFront) spriteRenderer.sortingOrder = 1000;

        while (!finished)
        {
            progress += Time.deltaTime * speed;

            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }
            float sf = Mathf.Sin(progress * Mathf.PI);

            obj.transform.localScale = new Vector3(scale.x + sf * scaleinc, scale.y + sf * scaleinc, scale.z + sf * scaleinc);
            
            yield return null;
        }

        if (bringToFront) spriteRenderer.sortingOrder = sortingOrder;

        if (particles != null)
        {
            particles.Stop();
            Destroy(particles.gameObject, 1f);
        }
    }

    /// <summary>
    /// Ends the search round at once and plays the same finish as a completed round.
    /// </summary>
    IEnumerator skipIspyCoroutine()
    {
        IspyScript.explodeAll();
        IspyScript = null;
        
        MahjongUI.onIspyFinished();
        
        float duration = showMagic(true);
        yield return new WaitForSeconds(duration);

        doGameStep(true);
    }

    /// <summary>
    /// The flag picks both the sound and the particle prefab. The returned 3.75 s matches the
    /// effect's lifetime and is what callers wait for before advancing.
    /// </summary>
    float showMagic(bool pentagram)
    {
        if (pentagram)
        {
            SoundManager.playSound("mahjongfinish");
        }
        else
        {
            SoundManager.playSound("hogfinish");
        }

        GameObject magicPref = pentagram ?
            Resources.Load("creepycat/psmagic_18_pref", typeof(GameObject)) as GameObject :
            Resources.Load("creepycat/psmagic_02_pref", typeof(GameObject)) as GameObject;
        GameObject magicGo = GameObject.Instantiate(magicPref);
        ParticleSystem magic = magicGo.GetComponent<ParticleSystem>();
        magic.Play();
        magic.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;

        Destroy(magicGo, 3.75f);

        return 3.75f;
    }

	/// <summary>
	/// Unless the final scene is next, the level-complete window is shown and the routine waits
	/// until the UI returns to no window. After a one-second fade, it loads the cut scene if there
	/// is one, otherwise the map, or the final scene.
	/// </summary>
	IEnumerator reloadCoroutine(bool loadFinal, string scene)
    {
        if (!loadFinal)
        {
            MahjongUI.showLevelComplete();
            while (MahjongUI.State != MahjongUI.WindowState.None) yield return null;
        }

        MahjongUI.fadeIn(1f);

        // Music is muffled only when the next scene is the map or the final scene, not a cut
        // scene.
        if (loadFinal || scene == string.Empty)
        {
            MusicScript.muffleDown();
        }
        
        yield return new WaitForSeconds(1f);

        if (!loadFinal && scene != string.Empty)
        {
            SceneManager.LoadScene(scene);
        }
        else
        {
            SceneManager.LoadScene(loadFinal ? "final" : "map");
        }
    }

    Color UntouchableColor { get { return GameScript.HardMode ? ColorHard : ColorUntouchable; } }
    Color TouchableColor { get { return GameScript.HardMode ? ColorHard : ColorTouchable; } }
}
