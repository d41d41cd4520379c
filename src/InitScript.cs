/*
 * Boot script: it loads the splash scene and applies the profile's fullscreen setting through
 * RenderHelper.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // SceneManager.LoadScene completes only after the current frame, so the lookup of "game"
        // below still finds it in this scene.
        StartCoroutine(loadCoroutine());

        GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();
        RenderHelper.refreshResolution(gameScript.ProfileMgr.getBool("fullscreen"));
    }
	
	// Update is called once per frame
	void Update () {
	}

    private IEnumerator loadCoroutine() {
        SceneManager.LoadScene("splash");
        yield break;
    }
}
