/*
 * Plays the death cutscene. Start looks up the fader, camera, music and sprite objects by name,
 * switches the music to the "game" group, then starts one coroutine that runs the whole sequence.
 * The coroutine plays a sound, hides the fader, and then runs three phases of about four seconds
 * each. First the two lights brighten while spinning. Next they grow while the death sprite bobs
 * and fades out. Last they shrink and darken. Finally it stops the smoke, waits, shows the fader
 * and loads the "map" scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeathCutScene : MonoBehaviour {

    private UIFaderScript Fader;
    private SpriteRenderer Death;
    private SpriteRenderer Light1;
    private SpriteRenderer Light2;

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

        Death = GameObject.Find("death").GetComponent<SpriteRenderer>();
        Light1 = Death.transform.Find("death_light_1").GetComponent<SpriteRenderer>();
        Light2 = Death.transform.Find("death_light_2").GetComponent<SpriteRenderer>();

        StartCoroutine(deathCoroutine());
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Each loop adds deltaTime*0.25 to progress, so a phase lasts about 4 seconds; at 60 fps that
    /// is roughly 0.0042 per frame. Clamping to 1 makes the last frame write the exact end values.
    /// </summary>
    IEnumerator deathCoroutine() {
        SoundManager.playSound("cutscene_death");

        Light1.enabled = false;
        Light2.enabled = false;
        yield return new WaitForSeconds(0.5f);

        Fader.startHiding(1, 1);
        yield return new WaitForSeconds(0.5f);

        Light1.enabled = true;
        Light2.enabled = true;

        bool finished = false;
        float progress = 0;
        while (!finished) {
            progress += Time.deltaTime * 0.25f;

            if (progress >= 1) {
                progress = 1;
                finished = true;
            }

            // The lights spin in opposite directions at 20 degrees per second, and all three
            // phases keep this up.
            Light1.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 20));
            Light2.transform.Rotate(new Vector3(0, 0, -Time.deltaTime * 20));

            // The grey level equals progress, so both lights go from black to full white with
            // alpha held at 1.
            Light1.color = new Color(progress, progress, progress, 1);
            Light2.color = new Color(progress, progress, progress, 1);

            yield return null;
        }
        
        Vector3 initPos = Death.transform.position;
        // Phases two and three both scale from Light1's z scale, and apply it to both lights on
        // all three axes.
        Vector3 initScale = Light1.transform.localScale;

        finished = false;
        progress = 0;
        while (!finished) {
            progress += Time.deltaTime * 0.25f;

            if (progress >= 1) {
                progress = 1;
                finished = true;
            }

            Light1.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 20));
            Light2.transform.Rotate(new Vector3(0, 0, -Time.deltaTime * 20));

            // With initScale.z of 1, the scale goes from 1 at the start to 26 at progress 1.
            float scale = initScale.z + progress * 25;
            Light1.transform.localScale = new Vector3(scale, scale, scale);
            Light2.transform.localScale = new Vector3(scale, scale, scale);

            // Sin(progress*4) covers 0 to 4 radians. The sprite rises to 0.5 above its start near
            // progress 0.39 and ends about 0.38 below it.
            Death.transform.position = new Vector3(initPos.x, initPos.y + Mathf.Sin(progress * 4) * 0.5f, initPos.z);
            // Alpha runs from 1 to 0, so the death sprite fully vanishes by the end of this phase.
            Death.color = new Color(1f, 1f, 1f, 1f - progress);

            yield return null;
        }

        finished = false;
        progress = 0;
        while (!finished) {
            progress += Time.deltaTime * 0.25f;

            if (progress >= 1) {
                progress = 1;
                finished = true;
            }

            Light1.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 20));
            Light2.transform.Rotate(new Vector3(0, 0, -Time.deltaTime * 20));

            // This mirrors phase two, so the lights shrink from initScale.z+25 back to initScale.z
            // while the colour goes from white to black.
            float scale = initScale.z + (1 - progress) * 25;
            Light1.transform.localScale = new Vector3(scale, scale, scale);
            Light2.transform.localScale = new Vector3(scale, scale, scale);

            Light1.color = new Color(1 - progress, 1 - progress, 1 - progress, 1);
            Light2.color = new Color(1 - progress, 1 - progress, 1 - progress, 1);

            yield return null;
        }
        // The smoke is found by name at this point; Stop halts emission.
        GameObject.Find("smoke_particles").GetComponent<ParticleSystem>().Stop();

        yield return new WaitForSeconds(4);
        Fader.startShowing(null, 0, 1, 0.5f);

        yield return new WaitForSeconds(2);
        // The 2 second wait gives the fader time to run before the scene is replaced.
        SceneManager.LoadScene("map");
    }
}
