/*
 * Plays the demon cutscene. Start looks up scene objects by name, sets the music group and starts
 * one coroutine. After the intro sound and the fader hide, a black-and-white overlay sprite goes
 * through three phases of about four seconds each. First it fades in over the colour demon. The
 * colour demon is then hidden, and the overlay loses its red and green to turn blue. Finally it
 * fades to transparent. As in the death cutscene, smoke then stops, the fader shows and the "map"
 * scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DemonCutScene : MonoBehaviour {

    private UIFaderScript Fader;
    private SpriteRenderer Demon;
    private SpriteRenderer DemonBw;

    public MusicScript MusicScript;
    private CameraCtrl CameraCtrl;
    // Use this for initialization
    void Start () {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject fader = canvas.transform.Find("ui_fader").gameObject;
        Fader = fader.GetComponent<UIFaderScript>();

        GameObject camera = GameObject.Find("camera");
        Camera cameraComp = camera.GetComponent<Camera>();
        
        CameraCtrl = new CameraCtrl(cameraComp);

        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
        MusicScript.selectGroup("game", string.Empty);

        Demon = GameObject.Find("demon_1").GetComponent<SpriteRenderer>();
        DemonBw = GameObject.Find("demon_1_bw").GetComponent<SpriteRenderer>();

        StartCoroutine(demonCoroutine());
    }

    // Update is called once per frame
    void Update () {
		
	}

    IEnumerator demonCoroutine() {
        SoundManager.playSound("cutscene_demon");
        DemonBw.enabled = false;
        yield return new WaitForSeconds(0.5f);

        Fader.startHiding(1, 1);
        yield return new WaitForSeconds(0.5f);

        DemonBw.enabled = true;
        float progress = 0;
        bool finished = false;
        while (!finished) {
            progress += Time.deltaTime * 0.25f;

            if (progress >= 1) {
                progress = 1;
                finished = true;
            }

            // Only alpha changes here, so the black-and-white version is blended in on top of the
            // colour sprite until it covers it.
            DemonBw.color = new Color(1, 1, 1, progress);

            yield return null;
        }

        // The overlay is fully opaque by now, so hiding the colour sprite underneath causes no
        // visible jump.
        Demon.enabled = false;
        yield return new WaitForSeconds(1);

        progress = 0;
        finished = false;
        while (!finished) {
            progress += Time.deltaTime * 0.25f;

            if (progress >= 1) {
                progress = 1;
                finished = true;
            }

            // Red and green drop from 1 to 0 while blue and alpha stay at 1, tinting the overlay
            // toward pure blue.
            DemonBw.color = new Color(1 - progress, 1 - progress, 1, 1);

            yield return null;
        }

        yield return new WaitForSeconds(1);

        progress = 0;
        finished = false;
        while (!finished) {
            progress += Time.deltaTime * 0.25f;

            if (progress >= 1) {
                progress = 1;
                finished = true;
            }

            // Blue and alpha both drop to 0, so the blue figure darkens and disappears together.
            DemonBw.color = new Color(0, 0, 1 - progress, 1 - progress);

            yield return null;
        }
        GameObject.Find("smoke_particles").GetComponent<ParticleSystem>().Stop();

        yield return new WaitForSeconds(4);
        Fader.startShowing(null, 0, 1, 0.5f);
        
        yield return new WaitForSeconds(2);
        SceneManager.LoadScene("map");
    }
}
