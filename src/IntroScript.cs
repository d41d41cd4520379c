/*
 * Plays a scripted intro sequence and then loads the "mahjong" scene. Start looks up the scene
 * objects, hides the girl sprite, selects the music and launches introCoroutine, which runs the
 * steps in order. The steps are localized comments, a screen fade, a particle effect, the girl
 * fading in, a two-line dialog, the departure of intro_death and a closing comment. LateUpdate
 * polls input, and a release after Navigate is routed by onSingleTouchUp to whichever comment
 * field is non-null. The coroutine nulls those fields when a stage ends, which decides where taps
 * go.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using static InputHandler;

public class IntroScript : MonoBehaviour
{
    private CameraCtrl CameraCtrl;
    private GameScript GameScript;

    private SpriteRenderer Girl;
    private IntroDeathGoAwayScript Death;
    private SimpleCommentScript EdwardComment;

    private Image MaryDialog;
    private SimpleCommentScript MaryComment;

    private InputHandler InputHandler;
    private MusicScript MusicScript;

    private void Start()
    {
        GameObject cameraObj = GameObject.Find("camera");
        Camera cam = cameraObj.GetComponent<Camera>();

        CameraCtrl = new CameraCtrl(cam);
        InputHandler = new InputHandler();

        Death = GameObject.Find("intro_death").GetComponent<IntroDeathGoAwayScript>();
        Girl = GameObject.Find("intro_girl").GetComponent<SpriteRenderer>();
        // The girl stays invisible until the coroutine fades her in after the particle effect.
        Girl.enabled = false;

        GameScript = GameObject.Find("game").GetComponent<GameScript>();
        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
        MusicScript.selectGroup("game", "19_dark_cemetery");

        StartCoroutine(introCoroutine());
    }

    private void Update()
    {
    }

    private void LateUpdate()
    {
        // The callback sees the current and previous input state, so only transitions are acted
        // on.
        InputHandler.update((state, lastState) =>
        {
            if (state != lastState)
            {
                // Fires once when a Navigate gesture ends, acting as a tap-release that skips the
                // visible comment.
                if (state == InputState.None && lastState == InputState.Navigate)
                {
                    onSingleTouchUp();
                }
            }
        });
    }

    /// <summary>
    /// Each wait loop polls once per frame, so every stage lasts as long as its comment stays shown
    /// unless a tap skips it.
    /// </summary>
    IEnumerator introCoroutine()
    {
        showEdwardComment(GameScript.Localization.getString("intro.01.edward"), 5f);
        while (!EdwardComment.Hidden)
        {
            yield return null;
        }
        Destroy(EdwardComment);

        showEdwardComment(GameScript.Localization.getString("intro.02.edward"), 5f);
        while (!EdwardComment.Hidden)
        {
            yield return null;
        }
        Destroy(EdwardComment);

        showEdwardComment(GameScript.Localization.getString("intro.03.edward"), 5f);
        while (!EdwardComment.Hidden)
        {
            yield return null;
        }
        Destroy(EdwardComment);

        showEdwardComment(GameScript.Localization.getString("intro.04.edward"), 15f);
        while (!EdwardComment.Hidden)
        {
            yield return null;
        }
        Destroy(EdwardComment);
        // Nulling the field stops taps from reaching Edward while the girl's stage runs, so they
        // go to MaryComment once it exists.
        EdwardComment = null;

        UIFaderScript fader = GameObject.Find("ui_fader").GetComponent<UIFaderScript>();
        fader.startHiding(1f, 0.5f);

        yield return new WaitForSeconds(1.0f);

        GameObject psmagicPref = Resources.Load("creepycat/psmagic_04_pref", typeof(GameObject)) as GameObject;
        GameObject psmagicObject = Instantiate(psmagicPref);
        ParticleSystem psmagicParticles = psmagicObject.GetComponent<ParticleSystem>();
        psmagicParticles.Play();
        // The 3.75 s delay covers the 1.75 s wait below plus the 2 s fade-in of the girl.
        Destroy(psmagicParticles, 3.75f);

        SoundManager.playSound("introappear");
        yield return new WaitForSeconds(1.75f);

        Girl.enabled = true;
        Vector3 origGirlScale = Girl.transform.localScale;
        bool finished;

        finished = false;
        float alpha = 0f;
        while (!finished)
        {
            // At 0.5 per second the fade takes 2 s. Alpha is clamped to exactly 1 so the final
            // frame shows the sprite fully opaque.
            alpha += Time.deltaTime * 0.5f;
            if (alpha >= 1.0f)
            {
                finished = true;
                alpha = 1.0f;
            }

            // Grows from 85% to 100% of the original scale along with alpha, so at alpha 0.5 the
            // scale is 0.925.
            float scale = 0.85f + 0.15f * alpha;
            Girl.transform.localScale = new Vector3(scale * origGirlScale.x, scale * origGirlScale.y, scale * origGirlScale.z);
            Girl.color = new Color(1f, 1f, 1f, alpha);

            yield return null;
        }

        yield return new WaitForSeconds(1f);

        // Creates the dialog on first use. Its alpha is then driven from 0 to 1 over about 1 s by
        // the loop below.
        showMaryComment(GameScript.Localization.getString("intro.05.mary"), 10f);

        finished = false;
        alpha = 0f;
        while (!finished)
        {
            alpha += Time.deltaTime * 1.0f;
            if (alpha >= 1.0f)
            {
                finished = true;
                alpha = 1.0f;
            }

            MaryDialog.color = new Color(1f, 1f, 1f, alpha);

            yield return null;
        }

        // Waits until the first line is fully hidden before replacing it with the second.
        while (!MaryComment.Hidden)
        {
            yield return null;
        }

        showMaryComment(GameScript.Localization.getString("intro.06.mary"), 10f);

        // Waits only until the second line starts hiding, so the dialog fade-out overlaps the
        // comment's own hide.
        while (!MaryComment.HiddenOrHiding)
        {
            yield return null;
        }

        finished = false;
        alpha = 1.0f;
        while (!finished)
        {
            alpha -= Time.deltaTime * 1.0f;
            if (alpha <= 0f)
            {
                finished = true;
                alpha = 0f;
            }

            MaryDialog.color = new Color(1f, 1f, 1f, alpha);

            yield return null;
        }

        Destroy(MaryDialog);
        MaryDialog = null;
        // With both comment fields null, taps do nothing until Edward's last comment appears.
        MaryComment = null;

        yield return new WaitForSeconds(1f);

        SoundManager.playSound("introdisappear");
        Death.goAway();

        yield return new WaitForSeconds(5f);

        // Brings the fader back and then waits 2 s before the final comment.
        fader.startShowing(null, 0f, 1f, 0.5f);

        yield return new WaitForSeconds(2f);

        showEdwardComment(GameScript.Localization.getString("intro.07.edward"), 15f);
        while (!EdwardComment.Hidden)
        {
            yield return null;
        }
        Destroy(EdwardComment);
        EdwardComment = null;

        // Runs only after the last comment has hidden, ending the intro.
        SceneManager.LoadScene("mahjong");
    }

    /// <summary>
    /// Each call creates a new comment under the Canvas and overwrites EdwardComment. The caller
    /// destroys the previous one first.
    /// </summary>
    private void showEdwardComment(string text, float shownDuration)
    {
        GameObject canvasObject = GameObject.Find("Canvas");
        GameObject commentPref = (GameObject)Resources.Load("prefabs/ui/simple_comment_pref", typeof(GameObject));
        GameObject commentObj = Instantiate(commentPref);
        EdwardComment = commentObj.GetComponent<SimpleCommentScript>();
        EdwardComment.transform.SetParent(canvasObject.transform, false);

        EdwardComment.ShownDuration = shownDuration;
        EdwardComment.setText(text);
    }

    private void showMaryComment(string text, float shownDuration)
    {
        // The dialog and its child comment are built once and reused for the second line.
        if (MaryDialog == null)
        {
            GameObject canvasObject = GameObject.Find("Canvas");
            GameObject girlDialogPref = (GameObject)Resources.Load("prefabs/ui/intro_dialog_pref", typeof(GameObject));
            MaryDialog = Instantiate(girlDialogPref).GetComponent<Image>();
            MaryDialog.transform.SetParent(canvasObject.transform, false);

            MaryComment = MaryDialog.transform.Find("comment").GetComponent<SimpleCommentScript>();
        }

        MaryComment.ShownDuration = shownDuration;
        MaryComment.setText(text);
        // Forcing the show restarts display of the reused comment after its first line had hidden.
        MaryComment.forceShow();
    }

    private void onSingleTouchUp()
    {
        // Edward takes priority, and Mary is checked only when no Edward comment is active.
        if (EdwardComment != null)
        {
            EdwardComment.trySkip();
        }
        else if (MaryComment != null)
        {
            MaryComment.trySkip();
        }
    }
}
