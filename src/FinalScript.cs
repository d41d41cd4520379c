/*
 * Drives the ending scene. Start creates its own fader from a prefab under the canvas, then starts
 * one coroutine. The coroutine plays the final sound and spawns the vampire ending skeleton, which
 * plays its "boom" animation once at half speed. After 4 seconds the titles fade from transparent
 * black to opaque black, then from black to white, 2 seconds each. The titles are then moved above
 * the fader, the fader is shown, and after 5 seconds the titles fade out. The coroutine then
 * reloads the profile's game state and opens the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Spine.Unity;

public class FinalScript : MonoBehaviour {

    private Canvas mCanvas;
    private UIFaderScript mFaderScript;
    private CameraCtrl CameraCtrl;
    private GameScript GameScript;

    // Use this for initialization
    void Start () {
        mCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();

        GameObject faderPref = (GameObject)Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject));
        GameObject faderObject = Instantiate<GameObject>(faderPref);
        faderObject.transform.SetParent(mCanvas.transform, false);
        // It is given the same name that the cutscenes look up under the canvas.
        faderObject.name = "ui_fader";
        mFaderScript = faderObject.GetComponent<UIFaderScript>();
        // Speed is set before the first startShowing call, so that call uses it.
        mFaderScript.Speed = 1;

        GameObject camera = GameObject.Find("camera");
        Camera cameraComp = camera.GetComponent<Camera>();

        CameraCtrl = new CameraCtrl(cameraComp);

        GameScript = GameObject.Find("game").GetComponent<GameScript>();

        StartCoroutine(disappearCoroutine());
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void bringFaderToFront() {
        // SetAsLastSibling makes the fader the last child of the canvas, so it draws over the
        // other UI there.
        mFaderScript.transform.SetAsLastSibling();
    }

    private void showFader() {
        mFaderScript.startShowing(null, 0, 1, 0.5f);
    }

    private void hideFader() {
        mFaderScript.startHiding();
    }

    private IEnumerator disappearCoroutine() {
        SoundManager.playSound("final");

        Text gameTitle1 = mCanvas.transform.Find("game_title1").GetComponent<Text>();
        Text gameTitle2 = mCanvas.transform.Find("game_title2").GetComponent<Text>();

        gameTitle1.text = GameScript.Localization.getString("gametitle1");
        gameTitle2.text = GameScript.Localization.getString("gametitle2");

        gameTitle1.enabled = false;
        gameTitle2.enabled = false;

        GameObject vampireEndPref = Resources.Load("prefabs/scene/vampire_end_pref", typeof(GameObject)) as GameObject;
        GameObject vampirePrefObject = Instantiate<GameObject>(vampireEndPref);
        MeshRenderer vampireEndRenderer = vampirePrefObject.GetComponent<MeshRenderer>();
        SkeletonAnimation vampireEndSkeleton = vampirePrefObject.GetComponent<SkeletonAnimation>();
        // The high sorting order draws the skeleton mesh above sprites with lower orders.
        vampireEndRenderer.sortingOrder = 5000;
        vampireEndSkeleton.loop = false;
        vampireEndSkeleton.AnimationName = "boom";
        vampireEndSkeleton.timeScale = 0.5f;

        // The fader goes in front first; the titles are moved in front of it later, just before it
        // is shown.
        bringFaderToFront();

        yield return new WaitForSeconds(4);

        gameTitle1.enabled = true;
        gameTitle2.enabled = true;

        float titleAlpha = 0;
        bool finished = false;
        while (!finished) {
            // The 0.5 rate makes each title fade take about 2 seconds.
            titleAlpha += Time.deltaTime * 0.5f;

            if (titleAlpha >= 1) {
                titleAlpha = 1;
                finished = true;
            }

            // RGB stays 0, so this loop only fades the black titles in; the next loop changes them
            // from black to white.
            Color color = new Color(0, 0, 0, titleAlpha);
            gameTitle1.color = color;
            gameTitle2.color = color;

            yield return null;
        }

        float colorAlpha = 0;
        finished = false;
        while (!finished) {
            colorAlpha += Time.deltaTime * 0.5f;

            if (colorAlpha >= 1) {
                colorAlpha = 1;
                finished = true;
            }

            Color color = new Color(colorAlpha, colorAlpha, colorAlpha, 1);
            gameTitle1.color = color;
            gameTitle2.color = color;

            yield return null;
        }

        // The titles are put after the fader so they stay visible on top while the fader shows.
        gameTitle1.transform.SetAsLastSibling();
        gameTitle2.transform.SetAsLastSibling();

        showFader();

        yield return new WaitForSeconds(5);

        colorAlpha = 1;
        finished = false;
        while (!finished) {
            // This counts down from 1 to 0 at the same 2 second rate, fading the white titles out.
            colorAlpha -= Time.deltaTime * 0.5f;

            if (colorAlpha <= 0) {
                colorAlpha = 0;
                finished = true;
            }

            Color color = new Color(1, 1, 1, colorAlpha);
            gameTitle1.color = color;
            gameTitle2.color = color;

            yield return null;
        }
        
        yield return new WaitForSeconds(1);

        // onProfileSelected reloads the saved game, or sets up a new game at the first level,
        // before the main menu loads.
        GameScript.onProfileSelected();
        SceneManager.LoadScene("mainmenu");
    }
}
