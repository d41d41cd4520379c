/*
 * Runs a hidden-object minigame inside a framed play area: Start reads the owning MahjongScript
 * and GameScript from the "camera" object, builds the frame's background ring and the field
 * bounds, then places objects from saved IspyData or from fresh random data. Touches go through
 * onSingleTouchDown, onSingleTouchMove and onSingleTouchUp. These either drag the topmost captured
 * object, or call onClick, which matches a pair (pairs modes) or an object shown in an icon slot
 * (single modes) and removes it from Objects. An empty Objects list means the game is won and the
 * board fades out. In single modes a self-restarting coroutine swaps one icon every
 * CHANGEICONDURATION seconds. makeIspyData and saveToXml write the current names, positions and
 * angles back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class IspyScript: MonoBehaviour
{
    /// <summary>
    /// Base uniform scale of every object; the selection pulse, the beat animation and deselection
    /// all start from or return to this value.
    /// </summary>
    public const float ISPYSCALE = 1.2f;
    /// <summary>
    /// Number of icon slots; matches the six entries of IspyIcons and the "slot1" to "slot6"
    /// children that createSlotIcon and appearCoroutine look up.
    /// </summary>
    public const int MAXICONS = 6;
    /// <summary>
    /// Twelve; sets the save cadence in onClick and caps how many candidate names getWantedIcons
    /// collects.
    /// </summary>
    public const int SAVESTEPS = MAXICONS * 2;
    /// <summary>
    /// Seconds between automatic icon swaps; highlightObject also uses it as the half-width of its
    /// particle sampling square.
    /// </summary>
    public const float CHANGEICONDURATION = 10f;

    /// <summary>
    /// Static, so Start overwrites them from the current layout and any other instance sees the
    /// latest values.
    /// </summary>
    private static Color UnselectedColor;
    private static Color SelectedColor;

    /// <summary>
    /// Phase of the focused object's pulse in Update, wrapped into the range 0 to 1.
    /// </summary>
    private float SelectionProgress = 0f;

    private MahjongScript MahjongScript = null;
    private GameScript GameScript = null;
    /// <summary>
    /// Object chosen by the last tap; in pairs modes it is the first half of a pending match, and
    /// null means nothing is selected.
    /// </summary>
    private GameObject FocusedObject = null;
    /// <summary>
    /// Set once a touch moves past the drag threshold; it decides on release whether the touch was
    /// a drag or a tap.
    /// </summary>
    private bool DragEnabled = false;

    private GameObject IspySlots = null;

    private GameObject IspyIconPref = null;
    private GameObject HintParticlesPref = null;

    public Layout.IspyMode GameMode;

    private Coroutine ChangeIconCoroutine = null;

    /// <summary>
    /// Base names of the 100 objects; sprites load from "gfx/object/" plus the name and a "1" or
    /// "2" suffix.
    /// </summary>
    private string[] ObjNames = new string[] {
        "acorn",
        "anchor",
        "apple",
        "axe",
        "ball",
        "banana",
        "barrel",
        "battery",
        "bell",
        "bird",
        "bomb",
        "book",
        "boot",
        "bottle",
        "bow",
        "bowlingball",
        "bowlingpin",
        "box",
        "brick",
        "brush",
        "bucket",
        "budda",
        "bulb",
        "burger",
        "butterfly",
        "calculator",
        "camera",
        "canopener",
        "cap",
        "carrot",
        "cauliflower",
        "cd",
        "cheese",
        "cherry",
        "chess",
        "chicken",
        "christmas",
        "clock",
        "coconut",
        "coin",
        "coral",
        "crab",
        "cup",
        "diamond",
        "dumbbell",
        "fish",
        "flashlight",
        "flask",
        "floppy",
        "flower",
        "gift",
        "glasses",
        "glove",
        "hat",
        "headphones",
        "helmet",
        "hook",
        "hummer",
        "iceskate",
        "key",
        "kiwi",
        "knife",
        "lantern",
        "leaf",
        "lemon",
        "lock",
        "mask",
        "microphone",
        "microscheme",
        "milkshake",
        "mirror",
        "mushroom",
        "onion",
        "phone",
        "pillow",
        "pingpong",
        "pot",
        "potato",
        "pump",
        "pumpkin",
        "radio",
        "rubik",
        "sausage",
        "scissors",
        "shovel",
        "skull",
        "sock",
        "spinner",
        "sponge",
        "spoon",
        "starfish",
        "tap",
        "tape",
        "teapot",
        "turtle",
        "vial",
        "wateringcan",
        "wheel",
        "wrench"
    };

    /// <summary>
    /// Renderers keyed by object name, filled in initObjects; matched objects stay in here, so
    /// getTouched also checks Objects to skip them.
    /// </summary>
    private Dictionary<string, SpriteRenderer> ObjectSpriteRenderers = new Dictionary<string, SpriteRenderer>();
    /// <summary>
    /// Live board entries: Key holds the side whose sprite ends in "1" and Value the side whose
    /// sprite ends in "2". A null side is already found in identical mode, or absent in single
    /// modes. The list being empty is the win condition.
    /// </summary>
    private List<KeyValuePair<GameObject, GameObject>> Objects = new List<KeyValuePair<GameObject, GameObject>>();

    /// <summary>
    /// Area, inset from the picture, where random positions are drawn and dragged objects are
    /// clamped; it is only set when initBackPlane finds a picture.
    /// </summary>
    private Rect FieldBounds = new Rect();

    /// <summary>
    /// Object and renderer under the finger at touch down, or a pair of nulls when nothing was hit.
    /// </summary>
    private KeyValuePair<GameObject, SpriteRenderer> CapturedObject = new KeyValuePair<GameObject, SpriteRenderer>(null, null);
    /// <summary>
    /// The touch-down point and the object's position when dragging begins; together they keep the
    /// finger's offset from the object constant while moving.
    /// </summary>
    private Vector2 WorldPositionOnTouchDown = new Vector2(0f, 0f);
    private Vector2 ObjectPositionOnBeginDrag = new Vector2(0f, 0f);

    /// <summary>
    /// One entry per icon slot holding the wanted object name and its Image; an empty string with a
    /// null Image marks a free slot that checkSlotIcons can fill.
    /// </summary>
    private KeyValuePair<string, Image>[] IspyIcons = new KeyValuePair<string, Image>[]{
        new KeyValuePair<string, Image>(string.Empty, null),
        new KeyValuePair<string, Image>(string.Empty, null),
        new KeyValuePair<string, Image>(string.Empty, null),
        new KeyValuePair<string, Image>(string.Empty, null),
        new KeyValuePair<string, Image>(string.Empty, null),
        new KeyValuePair<string, Image>(string.Empty, null)
    };

    /// <summary>
    /// Gets the owning game from the "camera" object first, because the colors and initGameplay
    /// both read the current level and layout from it.
    /// </summary>
    void Start()
    {
        GameObject mcam = GameObject.Find("camera");
        MahjongScript = mcam.GetComponent<MahjongScript>();
        GameScript = MahjongScript.GameScript;

        IspyIconPref = Resources.Load("prefabs/ui/ispy_icon_pref", typeof(GameObject)) as GameObject;
        HintParticlesPref = Resources.Load("prefabs/scene/hint_ispy_particles_pref", typeof(GameObject)) as GameObject;

        // Both colors are multiplied component by component with the layout tint. For example,
        // with TransparentIspy and a white tint, unselected objects are (0.8, 0.8, 0.8, 0.75) and
        // selected ones are opaque white.
        Color baseColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        SelectedColor = new Color(1f, 1f, 1f, 1f);
        UnselectedColor = GameScript.Level.CurrentLayout.TransparentIspy ? new Color(baseColor.r, baseColor.g, baseColor.b, 0.75f) : new Color(baseColor.r, baseColor.g, baseColor.b, 1f);
        SelectedColor *= GameScript.Level.CurrentLayout.Color;
        UnselectedColor *= GameScript.Level.CurrentLayout.Color;

        initGameplay();

        // Only single modes swap icons over time; the handle is kept so hint can restart the
        // timer.
        if (GameMode == Layout.IspyMode.SingleNormal || GameMode == Layout.IspyMode.SingleSilhouette) ChangeIconCoroutine = StartCoroutine(changeIconCoroutine());
    }

    /// <summary>
    /// Pulses the selected object in pairs modes. The phase advances 2 per second, so one cycle
    /// lasts 0.5 s, and the scale swings between 1.2 and 1.25.
    /// </summary>
    void Update()
    {
        if (GameMode == Layout.IspyMode.PairsNormal || GameMode == Layout.IspyMode.PairsIdentical)
        {
            if (FocusedObject != null)
            {
                SelectionProgress += Time.deltaTime * 2f;
                while (SelectionProgress >= 1f) SelectionProgress -= 1f;
                float scale = ISPYSCALE + (Mathf.Sin(SelectionProgress * Mathf.PI * 2f) + 1f) * 0.025f;
                FocusedObject.transform.localScale = new Vector3(scale, scale, scale);
            }
        }
    }

    /// <summary>
    /// Highlights one findable object or pair using beatCoroutine's particles and scale pulse. The
    /// search starts from the last entry in Objects and plays a hint sound.
    /// </summary>
    public void hint()
    {
        if (GameMode == Layout.IspyMode.PairsNormal)
        {
            // Pairs normal: the first entry from the end that still has both sides gets both sides
            // pulsed, then returns. If there is none, only the closing sound plays.
            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                if (Objects[i].Key == null) continue;
                else if (Objects[i].Value == null) continue;
                StartCoroutine(beatCoroutine(Objects[i].Key, 0.5f, 0.5f));
                StartCoroutine(beatCoroutine(Objects[i].Value, 0.5f, 0.5f));
                SoundManager.playSound("hoghint");
                return;
            }
        }
        else if (GameMode == Layout.IspyMode.PairsIdentical)
        {
            // Identical pairs: a match is the same parsed name on the same side of two different
            // entries, so each Key is compared with the Keys of earlier entries, and each Value
            // with earlier Values.
            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                for (int side = 0; side < 2; side++)
                {
                    GameObject obj1 = (side == 0) ? Objects[i].Key : Objects[i].Value;
                    if (obj1 == null) continue;
                    bool outBool1, outBool2;
                    string objName1 = IspyData.parseObjectName(obj1.name, out outBool1, out outBool2);
                    for (int j = i - 1; j >= 0; j--)
                    {
                        GameObject obj2 = (side == 0) ? Objects[j].Key : Objects[j].Value;
                        if (obj2 == null) continue;
                        string objName2 = IspyData.parseObjectName(obj2.name, out outBool1, out outBool2);
                        if (objName1 != objName2) continue;
                        StartCoroutine(beatCoroutine(obj1, 0.5f, 0.5f));
                        StartCoroutine(beatCoroutine(obj2, 0.5f, 0.5f));
                        SoundManager.playSound("hoghint");
                        return;
                    }
                }
            }
        }
        else
        {
            // Single modes: pulses the first object, searching from the end, whose name currently
            // sits in an icon slot.
            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                GameObject obj = (Objects[i].Key != null) ? Objects[i].Key : Objects[i].Value;
                if (obj == null) continue;
                bool wanted = false;
                foreach (KeyValuePair<string, Image> icon in IspyIcons)
                {
                    if (icon.Key == obj.name) wanted = true;
                }
                if (!wanted) continue;
                if (Objects[i].Key != null)
                {
                    StartCoroutine(beatCoroutine(Objects[i].Key, 0.5f, 0.5f));
                }
                else
                {
                    StartCoroutine(beatCoroutine(Objects[i].Value, 0.5f, 0.5f));
                }
                break;
            }

            // Restarting the timer gives the player a full CHANGEICONDURATION seconds before any
            // icon, including the hinted one, can be swapped.
            if (ChangeIconCoroutine != null)
            {
                StopCoroutine(ChangeIconCoroutine);
                ChangeIconCoroutine = StartCoroutine(changeIconCoroutine());
            }
        }

        SoundManager.playSound("hoghint");
    }

    /// <summary>
    /// Sends every remaining object flying, drawn just above the frame, then empties the board and
    /// fades it out; the icon slots are destroyed at the end of that fade.
    /// </summary>
    public void explodeAll()
    {
        SpriteRenderer frameSpriteRenderer = transform.Find("frame").GetComponent<SpriteRenderer>();
        int mainSortingOrder = frameSpriteRenderer.sortingOrder + 1;
        foreach (KeyValuePair<GameObject, GameObject> pair in Objects)
        {
            for (int i = 0; i < 2; i++)
            {
                GameObject obj = (i == 0) ? pair.Key : pair.Value;
                if (obj == null) continue;
                StartCoroutine(MahjongScript.flyApartCoroutine(obj, null, mainSortingOrder));
            }
        }
        // Clearing Objects makes later touches find nothing, because getTouched only accepts
        // objects still listed here.
        Objects.Clear();

        StartCoroutine(disappearCoroutine());
    }

    /// <summary>
    /// Writes each entry's Key before its Value. initObjects depends on this order to attach a
    /// "2"-side object to the entry just before it. Returns null once the board is empty.
    /// </summary>
    public IspyData makeIspyData()
    {
        if (Objects.Count == 0) return null;

        IspyData outData = new IspyData();
        outData.GameMode = GameMode;

        foreach (KeyValuePair<GameObject, GameObject> pair in Objects)
        {
            for (int i = 0; i < 2; i++)
            {
                bool extended = (i == 1);
                GameObject obj = (extended) ? pair.Value : pair.Key;
                if (obj == null) continue;
                // World position and the z angle only, matching what initObjects reapplies on
                // load.
                Vector2 pos = obj.transform.position;
                Vector3 angles = obj.transform.rotation.eulerAngles;
                float angle = angles.z;
                outData.Objects.Add(new IspyData.ObjectData(obj.name, pos, angle));
            }
        }

        return outData;
    }

    public void saveToXml(XmlTextWriter textWriter)
    {
        IspyData data = makeIspyData();
        data.saveToXml(textWriter);
    }

    /// <summary>
    /// Only records where the touch started and what it hit; release decides whether that was a tap
    /// or a drag.
    /// </summary>
    public void onSingleTouchDown(Vector2 worldPosition)
    {
        WorldPositionOnTouchDown = worldPosition;
        CapturedObject = getTouched(worldPosition);
    }

    /// <summary>
    /// A drag ends by clamping the object into FieldBounds. A touch that never became a drag is a
    /// tap, even on empty space, where it clears the selection. Returns true when that tap emptied
    /// the board.
    /// </summary>
    public bool onSingleTouchUp(Vector2 worldPosition)
    {
        bool gameWon = false;
        if (CapturedObject.Key != null && DragEnabled) fitObjectInBounds(CapturedObject.Key);
        else if (!DragEnabled) gameWon = onClick();
        // Capture and drag state are reset on every release so the next touch starts clean.
        CapturedObject = new KeyValuePair<GameObject, SpriteRenderer>(null, null);
        DragEnabled = false;
        if (gameWon)
        {
            StartCoroutine(disappearCoroutine());
        }
        return gameWon;
    }

    /// <summary>
    /// Does nothing unless an object was captured at touch down. Dragging starts once the finger
    /// moves 0.1 world units on either axis.
    /// </summary>
    public void onSingleTouchMove(Vector2 worldPosition)
    {
        if (CapturedObject.Key == null) return;
        if (!DragEnabled)
        {
            float dragThreshold = 0.1f;
            if (!DragEnabled && Mathf.Abs(WorldPositionOnTouchDown.x - worldPosition.x) >= dragThreshold || Mathf.Abs(WorldPositionOnTouchDown.y - worldPosition.y) >= dragThreshold)
            {
                DragEnabled = true;
                ObjectPositionOnBeginDrag = CapturedObject.Key.transform.position;
            }
        }
        if (DragEnabled)
        {
            // Moves by the finger's offset: touch down at (1, 1) on an object at (1.2, 0.9),
            // finger at (1.5, 1) puts the object at (1.7, 0.9). The Vector2 result sets z to 0.
            CapturedObject.Key.transform.position = ObjectPositionOnBeginDrag + worldPosition - WorldPositionOnTouchDown;
        }
    }

    /// <summary>
    /// Applies one tap: updates the focus, tests a match, updates Objects and the icon slots, and
    /// may save. Returns true when no entries remain.
    /// </summary>
    public bool onClick()
    {
        // master method, executes when gameobject clicked.
        GameObject lastFocusedObject = FocusedObject;
        // Tapping a new object focuses it; tapping the focused object again or empty space clears
        // the focus.
        if (CapturedObject.Key != null && CapturedObject.Key != FocusedObject)
        {
            FocusedObject = CapturedObject.Key;
            if (GameMode == Layout.IspyMode.PairsNormal || GameMode == Layout.IspyMode.PairsIdentical)
            {
                CapturedObject.Value.color = SelectedColor;
                SelectionProgress = 0f;
            }
        }
        else FocusedObject = null;

        bool clicked = false;

        if (GameMode == Layout.IspyMode.PairsNormal || GameMode == Layout.IspyMode.PairsIdentical)
        {
            // A match needs two different objects tapped one after the other; a lone tap only
            // changes the selection.
            if (FocusedObject != null && lastFocusedObject != null && FocusedObject != lastFocusedObject)
            {
                bool secondObj1, secondObj2;
                bool identicalObj1, identicalObj2;
                string objName1 = IspyData.parseObjectName(FocusedObject.name, out secondObj1, out identicalObj1);
                string objName2 = IspyData.parseObjectName(lastFocusedObject.name, out secondObj2, out identicalObj2);
                // Names must parse equal. The first out flag, the one initObjects uses to pick the
                // "2" sprite, must differ in pairs normal and be equal in identical pairs.
                if ((objName1 == objName2) && (secondObj1 != secondObj2) == (GameMode == Layout.IspyMode.PairsNormal))
                {
                    SpriteRenderer frameSpriteRenderer = transform.Find("frame").GetComponent<SpriteRenderer>();
                    int mainSortingOrder = frameSpriteRenderer.sortingOrder + 1;
                    StartCoroutine(MahjongScript.flyApartCoroutine(FocusedObject, lastFocusedObject, mainSortingOrder));

                    SoundManager.playSound("hogdouble");

                    clicked = true;
                    // In pairs normal both halves live in one entry, so that entry is removed as a
                    // whole.
                    if (GameMode == Layout.IspyMode.PairsNormal)
                    {
                        for (int i = 0; i < Objects.Count; i++)
                        {
                            GameObject firstObj = Objects[i].Key;
                            GameObject extendedObj = Objects[i].Value;
                            if ((firstObj == FocusedObject && extendedObj == lastFocusedObject) || (firstObj == lastFocusedObject && extendedObj == FocusedObject))
                            {
                                Objects.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // In identical pairs the two objects sit in different entries, so only the
                        // matched sides are cleared, and an entry is dropped once both of its
                        // sides are gone.
                        for (int i = Objects.Count - 1; i >= 0; i--)
                        {
                            GameObject obj1 = Objects[i].Key;
                            GameObject obj2 = Objects[i].Value;
                            if (obj1 == FocusedObject || obj1 == lastFocusedObject)
                            {
                                if (obj2 == null) Objects.RemoveAt(i);
                                else Objects[i] = new KeyValuePair<GameObject, GameObject>(null, obj2);
                            }
                            else if (obj2 == FocusedObject || obj2 == lastFocusedObject)
                            {
                                if (obj1 == null) Objects.RemoveAt(i);
                                else Objects[i] = new KeyValuePair<GameObject, GameObject>(obj1, null);
                            }
                        }
                    }
                    // Clearing focus after a match prevents the closing block from recoloring the
                    // matched objects and stops the click sound.
                    FocusedObject = null;
                }
            }
        }
        else if (GameMode == Layout.IspyMode.SingleNormal || GameMode == Layout.IspyMode.SingleSilhouette)
        {
            // Single modes: a tap counts only if the object's name is shown in one of the icon
            // slots.
            if (FocusedObject != null)
            {
                int focusedIconIndex = -1;
                for (int i = 0; i < MAXICONS; i++)
                {
                    if (IspyIcons[i].Key == FocusedObject.name)
                    {
                        focusedIconIndex = i;
                        break;
                    }
                }
                if (focusedIconIndex != -1)
                {
                    SpriteRenderer frameSpriteRenderer = transform.Find("frame").GetComponent<SpriteRenderer>();
                    int mainSortingOrder = frameSpriteRenderer.sortingOrder + 1;

                    StartCoroutine(MahjongScript.flyApartCoroutine(FocusedObject, null, mainSortingOrder));

                    SoundManager.playSound("hogdouble");

                    clicked = true;
                    for (int i = 0; i < Objects.Count; i++)
                    {
                        GameObject firstObj = Objects[i].Key;
                        GameObject extendedObj = Objects[i].Value;
                        if (firstObj == FocusedObject || extendedObj == FocusedObject)
                        {
                            Objects.RemoveAt(i);
                            break;
                        }
                    }

                    // The old Image is kept so it can fade and grow after its slot is marked free
                    // and checkSlotIcons refills the slots.
                    Image exImage = IspyIcons[focusedIconIndex].Value;
                    IspyIcons[focusedIconIndex] = new KeyValuePair<string, Image>(string.Empty, null); // make empty slot

                    checkSlotIcons();

                    StartCoroutine(iconDisappearCoroutine(exImage, true));
                }
            }
        }

        if (GameMode == Layout.IspyMode.PairsNormal || GameMode == Layout.IspyMode.PairsIdentical)
        {
            // After a miss or a deselection, the previously focused object goes back to the
            // unselected tint and base scale, so only the latest pick stays highlighted.
            if (!clicked && lastFocusedObject != null && FocusedObject != lastFocusedObject)
            {
                if (ObjectSpriteRenderers.ContainsKey(lastFocusedObject.name))
                {
                    ObjectSpriteRenderers[lastFocusedObject.name].color = UnselectedColor;
                    lastFocusedObject.transform.localScale = new Vector3(ISPYSCALE, ISPYSCALE, ISPYSCALE);
                }
            }
        }

        // Checked after removal, so the tap that clears the last entry wins the game.
        bool gameWon = (Objects.Count == 0);

        if (!gameWon && clicked)
        {
            // Saves when the remaining entry count is 6 more than a multiple of 12. In pairs
            // normal, starting from 50 entries, this happens at 42, 30, 18 and 6.
            if (Objects.Count % SAVESTEPS == MAXICONS) MahjongScript.saveGame();
        }

        if (FocusedObject != null) SoundManager.playSound("hogclick");

        return gameWon;
    }

    /// <summary>
    /// Returns the topmost listed object under the point, or a pair of nulls.
    /// </summary>
    private KeyValuePair<GameObject, SpriteRenderer> getTouched(Vector2 worldPosition)
    {
        Collider2D[] touchedColliders = Physics2D.OverlapPointAll(worldPosition);
        if (touchedColliders == null) return new KeyValuePair<GameObject, SpriteRenderer>(null, null);

        List<KeyValuePair<GameObject, SpriteRenderer>> outPairs = new List<KeyValuePair<GameObject, SpriteRenderer>>();
        foreach (Collider2D touchedCollider in touchedColliders)
        {
            bool meetsConditions = false;
            // Matches colliders by name against objects still in Objects, so matched objects that
            // are still flying away cannot be grabbed.
            foreach (KeyValuePair<GameObject, GameObject> pair in Objects)
            {
                if ((pair.Key != null && pair.Key.name == touchedCollider.name) || (pair.Value != null && pair.Value.name == touchedCollider.name))
                {
                    meetsConditions = true;
                    break;
                }
            }
            if (!meetsConditions) continue;
            if (ObjectSpriteRenderers.ContainsKey(touchedCollider.gameObject.name)) outPairs.Add(new KeyValuePair<GameObject, SpriteRenderer>(touchedCollider.gameObject, ObjectSpriteRenderers[touchedCollider.gameObject.name]));
        }

        //sort for only visible object in case of overlap
        if (outPairs.Count > 1)
        {
            outPairs.Sort(delegate (KeyValuePair<GameObject, SpriteRenderer> x, KeyValuePair<GameObject, SpriteRenderer> y)
            {
                // Sorts by descending sortingOrder, so the object drawn on top comes first.
                return y.Value.sortingOrder.CompareTo(x.Value.sortingOrder);
            });
        }
        if (outPairs.Count > 0) return outPairs[0];
        return new KeyValuePair<GameObject, SpriteRenderer>(null, null);
    }

    /// <summary>
    /// Clamps each axis independently into FieldBounds; an object dropped at x = 7 with xMax = 4.6
    /// ends at 4.6.
    /// </summary>
    private void fitObjectInBounds(GameObject obj)
    {
        Vector3 pos = obj.transform.position;
        if (pos.x < FieldBounds.xMin) pos.x = FieldBounds.xMin;
        if (pos.x > FieldBounds.xMax) pos.x = FieldBounds.xMax;
        if (pos.y < FieldBounds.yMin) pos.y = FieldBounds.yMin;
        if (pos.y > FieldBounds.yMax) pos.y = FieldBounds.yMax;
        obj.transform.position = pos;
    }

    // --------------------------------------------------

    private void initGameplay()
    {
        // The back plane must be built first, because it sets the FieldBounds that initRandomData
        // draws positions from.
        SpriteRenderer planeSpriteRenderer = initBackPlane();

        // With no saved board, a random board is created, the "hintused" profile flag is reset,
        // and the game is saved right away so the new layout can be restored.
        if (GameScript.IspyData == null)
        {
            initObjects(initRandomData(GameMode));
            GameScript.ProfileMgr.set("hintused", false);
            MahjongScript.saveGame();
        }
        else
        {
            initObjects(GameScript.IspyData);
        }

        // Slots are built after the objects because checkSlotIcons picks names from Objects.
        if (GameMode == Layout.IspyMode.SingleNormal || GameMode == Layout.IspyMode.SingleSilhouette) initSlots();

        // Without a picture there is no frame fade-in.
        if (planeSpriteRenderer != null)
        {
            SpriteRenderer frameSpriteRenderer = transform.Find("frame").GetComponent<SpriteRenderer>();
            StartCoroutine(appearCoroutine(planeSpriteRenderer, frameSpriteRenderer));
        }
    }

    /// <summary>
    /// Adds the slot strip under the UI canvas, then fills the free slots.
    /// </summary>
    private void initSlots()
    {
        GameObject canvasObject = GameObject.Find("Canvas");

        GameObject spotsPref = Resources.Load("prefabs/ui/ispy_slots_pref", typeof(GameObject)) as GameObject;
        IspySlots = Instantiate(spotsPref);
        IspySlots.transform.SetParent(canvasObject.transform, false);

        checkSlotIcons();
    }

    /// <summary>
    /// Puts the named object's sprite into slot index (0-based; the child is named "slot" plus
    /// index + 1). If the sprite is missing, the slot stays free.
    /// </summary>
    private void createSlotIcon(int index, string name)
    {
        Sprite sprite = Resources.Load("gfx/object/" + name, typeof(Sprite)) as Sprite;
        if (sprite == null) return;

        GameObject o = Instantiate(IspyIconPref);
        Image icon = o.GetComponent<Image>();
        Transform tr = IspySlots.transform.Find("slot" + (index + 1).ToString()).transform.Find("spot");
        icon.transform.SetParent(tr, false);

        // Silhouette mode shows a half-transparent black shape; the normal mode shows the sprite
        // at 0.75 alpha.
        if (GameMode == Layout.IspyMode.SingleSilhouette)
        {
            icon.color = new Color(0f, 0f, 0f, 0.5f);
        }
        else
        {
            icon.color = new Color(1f, 1f, 1f, 0.75f);
        }

        icon.sprite = sprite;

        // proportional fitting.
        float ratio = (icon.sprite.bounds.size.x / icon.sprite.bounds.size.y + 1) / 2;
        // The ratio lies halfway between the aspect ratio and 1. A 2:1 sprite gives 1.5, so the
        // height is divided by 1.5; a 1:2 sprite gives 0.75, so the width is multiplied by 0.75.
        if (ratio > 1) icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, icon.rectTransform.rect.height / ratio);
        else icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, icon.rectTransform.rect.width * ratio);

        IspyIcons[index] = new KeyValuePair<string, Image>(name, icon);
    }

    /// <summary>
    /// Returns candidate names for free slots: names taken from up to 12 entries at the end of
    /// Objects (the ones initObjects gave the highest sorting orders), minus the names already
    /// shown.
    /// </summary>
    private List<string> getWantedIcons()
    {
        List<string> wantedNames = new List<string>();
        foreach (KeyValuePair<string, Image> pack in IspyIcons)
        {
            if (pack.Key != string.Empty && pack.Value != null) wantedNames.Add(pack.Key);
        }

        List<string> availableNames = new List<string>();
        // Uses whichever side of the entry still exists.
        for (int i = Objects.Count - 1; i >= 0; i--)
        {
            string name = string.Empty;
            if (Objects[i].Key != null)
            {
                name = Objects[i].Key.name;
            }
            else if (Objects[i].Value != null)
            {
                name = Objects[i].Value.name;
            }
            if (name != string.Empty)
            {
                availableNames.Add(name);
                if (availableNames.Count >= SAVESTEPS) break;
            }
        }

        // Names shown but not among the collected ones are simply not found by Remove, which
        // leaves the list unchanged.
        foreach (string name in wantedNames)
        {
            availableNames.Remove(name);
        }

        return availableNames;
    }

    /// <summary>
    /// Shuffles the candidates, then fills free slots in index order until there are no candidates
    /// or no free slots left.
    /// </summary>
    private void checkSlotIcons()
    {
        List<string> availableNames = getWantedIcons();

        // make available names randomly ordered
        for (int i = 0; i < availableNames.Count; i++)
        {
            // Swaps each position with a random index, including itself.
            int index = UnityEngine.Random.Range(0, availableNames.Count);
            if (i == index) continue;
            string name = availableNames[index];
            availableNames[index] = availableNames[i];
            availableNames[i] = name;
        }

        foreach (string name in availableNames)
        {
            bool isSetted = false;
            for (int i = 0; i < MAXICONS; i++)
            {
                if (IspyIcons[i].Key == string.Empty && IspyIcons[i].Value == null)
                {
                    createSlotIcon(i, name);
                    isSetted = true;
                    break;
                }
            }
            // Stops as soon as a name finds no free slot, since no later name would find one
            // either.
            if (!isSetted) break;
        }
    }

    /// <summary>
    /// Replaces a random slot's icon with a random name not currently shown; returns false to end
    /// the swap cycle.
    /// </summary>
    private bool changeRandomIcon()
    {
        if (GameMode != Layout.IspyMode.SingleNormal && GameMode != Layout.IspyMode.SingleSilhouette) return false;
        // With at least seven entries and at most six names shown, getWantedIcons always returns
        // at least one name.
        if (Objects.Count < MAXICONS + 1) return false;

        List<string> availableNames = getWantedIcons();

        int randomSlotIndex = UnityEngine.Random.Range(0, MAXICONS);
        int randomAvailableNamesIndex = UnityEngine.Random.Range(0, availableNames.Count);

        StartCoroutine(iconDisappearCoroutine(IspyIcons[randomSlotIndex].Value, false));
        createSlotIcon(randomSlotIndex, availableNames[randomAvailableNamesIndex]);

        return true;
    }

    /// <summary>
    /// Builds a new board description without creating objects. Pairs normal gives 50 base names,
    /// each with a "1" and a "2" object. Identical pairs gives 25 names with "1", "2", "1-" and
    /// "2-". Single modes give 50 names, each with one object whose suffix is chosen at random.
    /// </summary>
    private IspyData initRandomData(Layout.IspyMode gameMode)
    {
        string[] objs = makeRandomObjectList((gameMode == Layout.IspyMode.PairsIdentical) ? 25 : 50);
        IspyData outData = new IspyData();
        outData.GameMode = gameMode;
        bool singleMode = (gameMode == Layout.IspyMode.SingleNormal || gameMode == Layout.IspyMode.SingleSilhouette);
        foreach (string obj in objs)
        {
            for (int i = 0; i < 2; i++)
            {
                int extMax = 2;
                // In single modes a coin flip skips to 2, and the break after one object means
                // only one variant per name is placed.
                for (int j = 1; j <= extMax; j++)
                {
                    if (singleMode && UnityEngine.Random.Range(0, 100) < 50) j++;
                    string name = obj + j.ToString();
                    // The "-" suffix marks the second copy in identical pairs, keeping names
                    // unique as dictionary keys.
                    if (i == 1) name += "-";
                    Vector2 pos = new Vector2(UnityEngine.Random.Range(FieldBounds.xMin, FieldBounds.xMax), UnityEngine.Random.Range(FieldBounds.yMin, FieldBounds.yMax));
                    float angle = UnityEngine.Random.Range(-180f, 180f);
                    outData.Objects.Add(new IspyData.ObjectData(name, pos, angle));
                    if (singleMode) break;
                }
                // Only identical pairs runs the outer loop twice.
                if (gameMode != Layout.IspyMode.PairsIdentical) break;
            }
        }
        return outData;
    }

    /// <summary>
    /// Instantiates one object per saved item, rebuilds the entries of Objects in saved order, and
    /// registers each renderer under the item's name.
    /// </summary>
    private void initObjects(IspyData ispyData)
    {
        SpriteRenderer planeSpriteRenderer = transform.Find("plane").GetComponent<SpriteRenderer>();
        // Each object gets the next sorting order above the plane, so items later in the data draw
        // on top.
        int mainSortingOrder = planeSpriteRenderer.sortingOrder;
        GameObject orig = Resources.Load("prefabs/scene/ispy_obj_pref", typeof(GameObject)) as GameObject;
        bool singleMode = (ispyData.GameMode == Layout.IspyMode.SingleNormal || ispyData.GameMode == Layout.IspyMode.SingleSilhouette);
        foreach (IspyData.ObjectData item in ispyData.Objects)
        {
            bool extended;
            bool identical;
            string objName = IspyData.parseObjectName(item.Name, out extended, out identical);
            // The sprite depends only on the parsed name and the first flag, so the "-" copy
            // reuses the same picture; items whose sprite is missing are skipped.
            string loadName = (extended) ? objName + "2" : objName + "1";
            Sprite sprite = Resources.Load("gfx/object/" + loadName, typeof(Sprite)) as Sprite;
            if (sprite == null) continue;

            GameObject obj = Instantiate(orig);
            obj.name = item.Name;
            obj.transform.SetParent(transform, false);
            if (!extended)
            {
                Objects.Add(new KeyValuePair<GameObject, GameObject>(obj, null));
            }
            else if (singleMode || Objects.Count == 0 || Objects[Objects.Count - 1].Value != null)
            {
                // Alone too in identical mode when no entry before it waits for a second side: the
                // first side of its own entry was found before the save.
                Objects.Add(new KeyValuePair<GameObject, GameObject>(null, obj));
            }
            else
            {
                // A "2"-side object completes the entry just before it when that entry still lacks
                // a Value.
                Objects[Objects.Count - 1] = new KeyValuePair<GameObject, GameObject>(Objects[Objects.Count - 1].Key, obj);
            }

            SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            if (ispyData.GameMode == Layout.IspyMode.PairsNormal || ispyData.GameMode == Layout.IspyMode.PairsIdentical)
            {
                spriteRenderer.color = UnselectedColor;
            }
            else
            {
                spriteRenderer.color = SelectedColor;
            }
            spriteRenderer.sortingOrder = ++mainSortingOrder;
            // Dictionary.Add throws on a repeated key, so item names must be unique.
            ObjectSpriteRenderers.Add(item.Name, spriteRenderer);

            // The collider is added after the sprite is assigned, so its outline is generated from
            // that sprite; both touches and the hint particles rely on it.
            obj.AddComponent<PolygonCollider2D>();

            obj.transform.position = item.Position;
            obj.transform.Rotate(0f, 0f, item.Rotation);
            obj.transform.localScale = new Vector3(ISPYSCALE, ISPYSCALE, ISPYSCALE);
        }
    }

    private void initObjectsRandom()
    {
        SpriteRenderer planeSpriteRenderer = transform.Find("plane").GetComponent<SpriteRenderer>();
        int mainSortingOrder = planeSpriteRenderer.sortingOrder;

        string[] objs = makeRandomObjectList((GameMode == Layout.IspyMode.PairsIdentical) ? 25 : 50);

        int count = 0;
        GameObject orig = Resources.Load("prefabs/scene/ispy_obj_pref", typeof(GameObject)) as GameObject;
        bool singleMode = (GameMode == Layout.IspyMode.SingleNormal || GameMode == Layout.IspyMode.SingleSilhouette);
        foreach (string obj in objs)
        {
            for (int i = 0; i < 2; i++)
            {
                int extMax = 2;
                for (int j = 1; j <= extMax; j++)
                {
                    if (singleMode && UnityEngine.Random.Range(0, 100) < 50) j++;
                    string name = obj + j.ToString();
                    Sprite sprite = Resources.Load("gfx/object/" + name, typeof(Sprite)) as Sprite;
                    if (sprite == null) continue;

                    if (i == 1) name += "-";
                    GameObject o = Instantiate(orig);
                    o.name = name;
                    o.transform.SetParent(this.transform, false);

                    bool extended = (j == 2);

                    count++;

                    if (!extended)
                    {
                        Objects.Add(new KeyValuePair<GameObject, GameObject>(o, null));
                    }
                    else if (singleMode)
                    {
                        Objects.Add(new KeyValuePair<GameObject, GameObject>(null, o));
                    }
                    else
                    {
                        Objects[Objects.Count - 1] = new KeyValuePair<GameObject, GameObject>(Objects[Objects.Count - 1].Key, o);
                    }

                    SpriteRenderer spriteRenderer = o.GetComponent<SpriteRenderer>();
                    spriteRenderer.sprite = sprite;
                    if (GameMode == Layout.IspyMode.PairsNormal || GameMode == Layout.IspyMode.PairsIdentical)
                    {
                        spriteRenderer.color = UnselectedColor;
                    }
                    else
                    {
                        spriteRenderer.color = SelectedColor;
                    }
                    spriteRenderer.sortingOrder = ++mainSortingOrder;
                    ObjectSpriteRenderers.Add(name, spriteRenderer);

                    o.AddComponent<PolygonCollider2D>();

                    o.transform.position = new Vector2(UnityEngine.Random.Range(FieldBounds.xMin, FieldBounds.xMax), UnityEngine.Random.Range(FieldBounds.yMin, FieldBounds.yMax));
                    o.transform.Rotate(0f, 0f, UnityEngine.Random.Range(-180f, 180f));

                    o.transform.localScale = new Vector3(ISPYSCALE, ISPYSCALE, ISPYSCALE);

                    if (singleMode) break;
                }
                if (GameMode != Layout.IspyMode.PairsIdentical) break;
            }
        }

        Debug.Log("ISPY CREATED OBJECTS " + count);
    }

    /// <summary>
    /// Shows the layout's picture on the plane and sizes FieldBounds from it. It also builds a
    /// textured ring mesh filling the space between the frame's outer edge and the picture. Returns
    /// null, with no bounds and no mesh, when the layout names no picture or it fails to load.
    /// </summary>
    private SpriteRenderer initBackPlane()
    {
        SpriteRenderer planeSpriteRenderer = null;

        string ispyName = GameScript.Level.CurrentLayout.Ispy;

        if (ispyName != string.Empty)
        {
            Sprite ispySprite = Resources.Load("gfx/ispy/" + ispyName, typeof(Sprite)) as Sprite;
            if (ispySprite != null)
            {
                planeSpriteRenderer = transform.Find("plane").GetComponent<SpriteRenderer>();
                planeSpriteRenderer.sprite = ispySprite;
            }
        }

        if (planeSpriteRenderer == null) return planeSpriteRenderer;

        // Sizes are divided by the object's scale to get unscaled units for the mesh vertices and
        // bounds.
        Vector3 scale = transform.localScale;
        SpriteRenderer spriteRendFrame = transform.Find("frame").GetComponent<SpriteRenderer>();
        Vector3 frameSizes = spriteRendFrame.bounds.size;
        frameSizes.x /= scale.x;
        frameSizes.y /= scale.y;
        frameSizes.z /= scale.z;
        SpriteRenderer spriteRendPlane = transform.Find("plane").GetComponent<SpriteRenderer>();
        Vector3 planeSizes = spriteRendPlane.bounds.size;
        planeSizes.x /= scale.x;
        planeSizes.y /= scale.y;
        planeSizes.z /= scale.z;
        // Insets the picture by 0.4 on every side; a 10 by 8 picture gives x from -4.6 to 4.6 and
        // y from -3.6 to 3.6.
        FieldBounds.Set(-planeSizes.x / 2f + 0.4f, -planeSizes.y / 2f + 0.4f, planeSizes.x - 0.8f, planeSizes.y - 0.8f);

        // Eight vertices: the frame's top corners, the picture's four corners, then the frame's
        // bottom corners.
        Vector3[] vertices = new Vector3[] {
            // UPPER
            new Vector3(-frameSizes.x / 2f, frameSizes.y / 2f, 0f),
            new Vector3(frameSizes.x / 2f, frameSizes.y / 2f, 0f),
            new Vector3(-planeSizes.x / 2f, planeSizes.y / 2f, 0f),
            new Vector3(planeSizes.x / 2f, planeSizes.y / 2f, 0f),
            //MIDDLE
            new Vector3(-planeSizes.x / 2f, -planeSizes.y / 2f, 0f),
            new Vector3(planeSizes.x / 2f, -planeSizes.y / 2f, 0f),
            //LOWER
            new Vector3(-frameSizes.x / 2f, -frameSizes.y / 2f, 0f),
            new Vector3(frameSizes.x / 2f, -frameSizes.y / 2f, 0f)
        };

        //middle percent
        Vector2 centerPercent = new Vector2(planeSizes.x / frameSizes.x / 2f, planeSizes.y / frameSizes.y / 2f);

        // The frame corners map to 0 and 1 and the picture corners to a centered fraction, so the
        // texture spans the frame proportionally. A 10-wide picture in a 12-wide frame puts the
        // inner u values at about 0.083 and 0.917.
        Vector2[] uv = new Vector2[] {
            new Vector2(0f, 1f),
            new Vector2(1f, 1f),
            new Vector2(0.5f - centerPercent.x, 0.5f + centerPercent.y),
            new Vector2(0.5f + centerPercent.x, 0.5f + centerPercent.y),
            new Vector2(0.5f - centerPercent.x, 0.5f - centerPercent.y),
            new Vector2(0.5f + centerPercent.x, 0.5f - centerPercent.y),
            new Vector2(0f, 0f),
            new Vector2(1f, 0f)
        };

        // Two triangles each for the top, left, right and bottom bands, leaving the picture area
        // open.
        int[] triangles = new int[] {
            0, 1, 2,
            2, 1, 3,
            6, 0, 2,
            2, 4, 6,
            3, 1, 5,
            1, 7, 5,
            4, 5, 7,
            7, 6, 4
        };

        GameObject outMesh = transform.Find("outmesh").gameObject;
        Mesh mesh = new Mesh();
        MeshFilter mf = outMesh.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.RecalculateNormals();

        // The level's background texture is used, falling back to "01" when it does not load.
        Material mat = Resources.Load("material/ispy_out", typeof(Material)) as Material;
        Texture matTex = Resources.Load("gfx/back/" + GameScript.Level.BackGround) as Texture;
        if (matTex == null) matTex = Resources.Load("gfx/back/01") as Texture;
        mat.mainTexture = matTex;
        MeshRenderer meshRend = outMesh.AddComponent<MeshRenderer>();
        meshRend.material = mat;

        SpriteRenderer frameSpriteRenderer = transform.Find("frame").GetComponent<SpriteRenderer>();
        // Drawn just under the frame.
        meshRend.sortingOrder = frameSpriteRenderer.sortingOrder - 1;

        return planeSpriteRenderer;
    }

    /// <summary>
    /// Spawns particle emitters on a 0.5-unit grid over a 20 by 20 square centered on the object
    /// (40 by 40 sample points), keeping only the points inside its collider.
    /// </summary>
    private ParticleSystem[] highlightObject(GameObject obj)
    {
        PolygonCollider2D targetCollider = obj.GetComponent<PolygonCollider2D>();

        SpriteRenderer planeSpriteRenderer = transform.Find("plane").GetComponent<SpriteRenderer>();
        // Sorted 800 above the plane so the particles draw over the objects.
        int sortingOrder = planeSpriteRenderer.sortingOrder + 800;

        float scatterInterval = 0.5f;

        Vector2 halfScale = new Vector2(CHANGEICONDURATION, CHANGEICONDURATION);
        Vector2Int scatters = new Vector2Int((int)(halfScale.x * 2 / scatterInterval), (int)(halfScale.y * 2 / scatterInterval));

        Vector2 firstScatterPosition = new Vector2(obj.transform.position.x, obj.transform.position.y) - halfScale;

        List<ParticleSystem> particleSystems = new List<ParticleSystem>();

        for (int y = 0; y < scatters.y; y++)
        {
            for (int x = 0; x < scatters.x; x++)
            {
                Vector2 pos = new Vector2(firstScatterPosition.x + scatterInterval * x, firstScatterPosition.y + scatterInterval * y);
                if (!targetCollider.OverlapPoint(pos)) continue;

                GameObject particleObject = Instantiate(HintParticlesPref);
                particleObject.transform.position = pos;
                // Parenting with world position kept makes the particles move and scale with the
                // object.
                particleObject.transform.SetParent(obj.transform, true);
                ParticleSystem particleSystem = particleObject.GetComponent<ParticleSystem>();
                particleSystem.Play();

                particleObject.GetComponent<ParticleSystemRenderer>().sortingOrder = sortingOrder;

                particleSystems.Add(particleSystem);
            }
        }

        return particleSystems.ToArray();
    }

    /// <summary>
    /// Returns count shuffled base names; with 100 names, both callers' counts (25 or 50) trim the
    /// list.
    /// </summary>
    private string[] makeRandomObjectList(int count)
    {
        List<string> names = new List<string>(ObjNames);

        // shuffle
        for (int i = 0; i < names.Count; i++)
        {
            int from = UnityEngine.Random.Range(0, names.Count);
            if (from == i) continue;
            string t = names[from];
            names[from] = names[i];
            names[i] = t;
        }

        // A count at or above the list size returns all names.
        if (count < names.Count) names.RemoveRange(count, names.Count - count);

        return names.ToArray();
    }

    /// <summary>
    /// Starts the board, objects and slots fully transparent, then fades them in over about one
    /// second.
    /// </summary>
    private IEnumerator appearCoroutine(SpriteRenderer planeSpriteRenderer, SpriteRenderer frameSpriteRenderer)
    {
        SoundManager.playSound("hogappear");

        KeyValuePair<Image, Image>[] imageSlots = null;
        if (IspySlots != null)
        {
            imageSlots = new KeyValuePair<Image, Image>[MAXICONS];
            for (int i = 0; i < MAXICONS; i++)
            {
                Image slotImage = IspySlots.transform.Find("slot" + (i + 1).ToString()).GetComponent<Image>();
                Image iconImage = IspyIcons[i].Value;
                imageSlots[i] = new KeyValuePair<Image, Image>(slotImage, iconImage);
                Color imageColor = imageSlots[i].Key.color;
                imageColor.a = 0f;
                imageSlots[i].Key.color = imageColor;
                if (imageSlots[i].Value != null)
                {
                    imageColor = imageSlots[i].Value.color;
                    imageColor.a = 0f;
                    imageSlots[i].Value.color = imageColor;
                }
            }
        }

        // Icons end at half alpha in silhouette mode and fully opaque otherwise.
        float initAlpha = (GameMode == Layout.IspyMode.SingleSilhouette) ? 0.5f : 1f;

        foreach (KeyValuePair<string, SpriteRenderer> entry in ObjectSpriteRenderers)
        {
            entry.Value.enabled = true;
            entry.Value.color = new Color(entry.Value.color.r, entry.Value.color.g, entry.Value.color.b, 0f);
        }

        frameSpriteRenderer.color = new Color(1f, 1f, 1f, 0f);
        planeSpriteRenderer.color = new Color(1f, 1f, 1f, 0f);

        // Waits for the end of the frame so the zero alpha takes effect before the fade begins.
        yield return new WaitForEndOfFrame();

        bool finished = false;
        float progress = 0f;

        while (!finished)
        {
            progress += Time.deltaTime * 1f;
            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }

            float alpha = progress;

            Color color = new Color(1f, 1f, 1f, alpha);
            frameSpriteRenderer.color = color;
            planeSpriteRenderer.color = color;

            if (imageSlots != null)
            {
                foreach (KeyValuePair<Image, Image> imageSlot in imageSlots)
                {
                    imageSlot.Key.color = new Color(imageSlot.Key.color.r, imageSlot.Key.color.g, imageSlot.Key.color.b, alpha);
                    if (imageSlot.Value != null)
                    {
                        imageSlot.Value.color = new Color(imageSlot.Value.color.r, imageSlot.Value.color.g, imageSlot.Value.color.b, alpha * initAlpha);
                    }
                }
            }

            foreach (KeyValuePair<string, SpriteRenderer> entry in ObjectSpriteRenderers)
            {
                // In every mode, objects end at UnselectedColor's alpha, which is 0.75 for
                // transparent layouts.
                entry.Value.color = new Color(entry.Value.color.r, entry.Value.color.g, entry.Value.color.b, alpha * UnselectedColor.a);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Shows particles on the object, waits one second, then swells and shrinks its scale once.
    /// With speed 0.5 and scaleinc 0.5 this takes two seconds and peaks 0.5 above the starting
    /// scale.
    /// </summary>
    public IEnumerator beatCoroutine(GameObject obj, float speed, float scaleinc)
    {
        float progress = 0f;
        bool finished = false;

        Vector3 scale = obj.transform.localScale;

        ParticleSystem[] particleSystems = highlightObject(obj);

        yield return new WaitForSeconds(1);

        while (!finished)
        {
            progress += Time.deltaTime * speed;
            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }

            // The sine rises from 0 to 1 and back, so the scale returns to where it began.
            float ef = Mathf.Sin(progress * Mathf.PI);

            obj.transform.localScale = new Vector3(scale.x + ef * scaleinc, scale.y + ef * scaleinc, scale.z + ef * scaleinc);

            yield return null;
        }

        foreach (ParticleSystem particleSystem in particleSystems)
        {
            particleSystem.Stop();
            // Stops emission, then removes its object after 1 s so live particles can fade.
            Destroy(particleSystem.gameObject, 1f);
        }
    }

    /// <summary>
    /// Fades an icon out from its current alpha over about 0.9 s; when scaleOut is true it also
    /// grows the icon to double size.
    /// </summary>
    public IEnumerator iconDisappearCoroutine(Image icon, bool scaleOut)
    {
        // Moving it to the last sibling draws it above any new icon placed in the same spot.
        icon.transform.SetAsLastSibling();
        float progress = 0f;
        bool finished = false;

        float initAlpha = icon.color.a;

        while (!finished)
        {
            progress += Time.deltaTime * 1.1f;
            if (progress >= 1f)
            {
                progress = 1f;
                finished = true;
            }

            float alpha = (1f - progress) * initAlpha;
            icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, alpha);

            if (scaleOut)
            {
                float newscale = 1f + progress * 1f;
                icon.transform.localScale = new Vector3(newscale, newscale, newscale);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Removes the ring mesh at once, fades the picture and frame over about one second, then
    /// removes the slot strip.
    /// </summary>
    private IEnumerator disappearCoroutine()
    {
        SoundManager.playSound("hogdisappear");

        Destroy(transform.Find("outmesh").gameObject);

        SpriteRenderer planeSpriteRenderer = transform.Find("plane").GetComponent<SpriteRenderer>();
        SpriteRenderer frameSpriteRenderer = transform.Find("frame").GetComponent<SpriteRenderer>();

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
            float alpha = 1f - progress;
            planeSpriteRenderer.color = new Color(planeSpriteRenderer.color.r, planeSpriteRenderer.color.g, planeSpriteRenderer.color.b, alpha);
            frameSpriteRenderer.color = new Color(frameSpriteRenderer.color.r, frameSpriteRenderer.color.g, frameSpriteRenderer.color.b, alpha);
            yield return null;
        }

        if (IspySlots != null) Destroy(IspySlots);
    }

    /// <summary>
    /// Waits CHANGEICONDURATION seconds, swaps one icon, and starts itself again. The stored handle
    /// is set to null once a swap is refused, so hint no longer restarts it.
    /// </summary>
    private IEnumerator changeIconCoroutine()
    {
        yield return new WaitForSeconds(CHANGEICONDURATION);
        if (changeRandomIcon())
        {
            ChangeIconCoroutine = StartCoroutine(changeIconCoroutine());
        }
        else
        {
            ChangeIconCoroutine = null;
        }
    }
}
