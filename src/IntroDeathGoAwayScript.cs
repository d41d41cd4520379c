/*
 * Controls the death figure in the intro. Start hides the figure and its hand and turns its
 * Animator off. goAway fades the body in over about a second, then shows the hand and turns the
 * Animator on. An "attach_girl" animation event then makes the girl a child of this object, so she
 * follows its motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroDeathGoAwayScript : MonoBehaviour {

    private Animator Animator;

    private GameObject Girl;

    private SpriteRenderer DeathRenderer;
    private SpriteRenderer HandRenderer;

    // Use this for initialization
    void Start () {
        Girl = GameObject.Find("intro_girl");

        Animator = GetComponent<Animator>();
        // The Animator stays off until the fade finishes, so the animation begins only after the
        // figure is fully visible.
        Animator.enabled = false;

        DeathRenderer = GetComponent<SpriteRenderer>();

        HandRenderer = transform.Find("death_hand").GetComponent<SpriteRenderer>();

        // setVisible uses both renderers, so it must run after they are fetched above.
        setVisible(false);
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void goAway() {
        StartCoroutine(goawayCoroutine());
    }

    IEnumerator goawayCoroutine() {
        DeathRenderer.enabled = true;
        HandRenderer.enabled = false;

        bool finished = false;
        float alpha = 0;
        while (!finished) {
            // A rate of 1 per second makes the fade last about one second.
            alpha += Time.deltaTime * 1.0f;

            if (alpha >= 1) {
                finished = true;
                alpha = 1;
            }

            DeathRenderer.color = new Color(1.0f, 1.0f, 1.0f, alpha);

            yield return null;
        }

        HandRenderer.enabled = true;

        Animator.enabled = true;
    }

    void setVisible(bool visible) {
        DeathRenderer.enabled = visible;
        HandRenderer.enabled = visible;
    }

    // handling animation events
    public void AnimationEvent(string param) {
        if (param == "attach_girl") {
            // Passing true keeps the girl's world position when she is attached, so she does not
            // jump on screen.
            Girl.transform.SetParent(this.transform, true);
        }
    }
}
