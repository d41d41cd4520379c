/*
 * A character sprite with a speech bubble that plays through the speeches of a DialogMgr.Dialog.
 * Start loads the sprite named by the dialog, creates the bubble on the UI canvas and shows the
 * first speech, fading in unless PlayAppear is false. Each onClick in Stay either moves to the
 * next speech with a short pulse or, on the last speech, fades out and destroys the character and
 * its bubble. State records which animation runs, and clicks during any of them are ignored.
 * Dialog must be assigned before Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterScript : MonoBehaviour
{
	public enum CharacterState { Appear, Beat, Stay, Disappear, Hidden }

	public string CharacterName = "death";

	public CharacterState State = CharacterState.Stay;

	private GameObject DialogObject;
	private SpriteRenderer SpriteRenderer;
	private MahjongScript MahjongScript;

	private Image DialogFrame;
	private Text DialogText;

	/// <summary>
	/// Read in Start for the sprite name and the first speech, so it has to be set before then.
	/// </summary>
	public DialogMgr.Dialog Dialog = null;
	/// <summary>
	/// Index into Dialog.Speeches of the speech now on screen.
	/// </summary>
	private int CurrentSpeech = 0;

    public bool PlayAppear = true;
    public bool Before = false;

	void Start()
	{
		SpriteRenderer = GetComponent<SpriteRenderer>();

		// If no sprite is found, the renderer keeps the sprite it already had.
		var sprite = Resources.Load("gfx/character/" + Dialog.Character, typeof(Sprite)) as Sprite;
		if (sprite != null)
        {
            SpriteRenderer.sprite = sprite;
        }

		var characterParticles = transform.Find("character_particles").GetComponent<ParticleSystemRenderer>();
		characterParticles.sortingOrder = 1003;

		var camera = GameObject.Find("camera");
		MahjongScript = camera.GetComponent<MahjongScript>();

		Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();

		GameObject dialogPrefab = (GameObject)Resources.Load("prefabs/ui/dialog_pref", typeof(GameObject));
		DialogObject = GameObject.Instantiate(dialogPrefab);
		DialogObject.transform.SetParent(canvas.transform, false);
		DialogFrame = DialogObject.GetComponent<Image>();
		DialogText = DialogObject.transform.Find("comment").GetComponent<Text>();

		updateText();

        if (PlayAppear)
            StartCoroutine(appearCoroutine());
        else
            State = CharacterState.Stay;

		MahjongScript.MahjongUI.bringFaderToFront();
		
	}

	void Update()
	{
	}

	public IEnumerator appearCoroutine()
	{
		State = CharacterState.Appear;

		float progress = 0;
		bool finished = false;
		while (!finished)
		{
			// Each fade lasts about one second, whatever the frame rate.
			progress += Time.deltaTime * 1;

			if (progress >= 1)
			{
				progress = 1;
				finished = true;
			}

			float alpha = progress;

			// Only alpha is changed; the existing RGB of each graphic is kept.
			SpriteRenderer.color = new Color(SpriteRenderer.color.r, SpriteRenderer.color.g, SpriteRenderer.color.b, alpha);
			DialogFrame.color = new Color(DialogFrame.color.r, DialogFrame.color.g, DialogFrame.color.b, alpha);
			DialogText.color = new Color(DialogText.color.r, DialogText.color.g, DialogText.color.b, alpha);


			yield return null;
		}

		State = CharacterState.Stay;
	}

	public IEnumerator disappearCoroutine()
	{
		State = CharacterState.Disappear;

		float progress = 0;
		bool finished = false;
		while (!finished)
		{
			progress += Time.deltaTime * 1;

			if (progress >= 1)
			{
				progress = 1;
				finished = true;
			}

			float alpha = 1 - progress;

			SpriteRenderer.color = new Color(SpriteRenderer.color.r, SpriteRenderer.color.g, SpriteRenderer.color.b, alpha);
			DialogFrame.color = new Color(DialogFrame.color.r, DialogFrame.color.g, DialogFrame.color.b, alpha);
			DialogText.color = new Color(DialogText.color.r, DialogText.color.g, DialogText.color.b, alpha);

			yield return null;
		}

		// The bubble is parented to the canvas, not to this object, so it has to be destroyed on
		// its own.
		GameObject.Destroy(DialogObject);
		GameObject.Destroy(gameObject);

		State = CharacterState.Hidden;
	}


	public IEnumerator beatCoroutine()
	{
		State = CharacterState.Beat;

		// The base scale is captured once; each axis gets sin(progress·π)·0.1 added, e.g. base+0.1
		// at progress 0.5, and back to the base at progress 1.
		var scale = transform.localScale;
		var scaleinc = 0.1f;

		float progress = 0;
		bool finished = false;
		while (!finished)
		{
			progress += Time.deltaTime * 1;

			if (progress >= 1)
			{
				progress = 1;
				finished = true;
			}

			float sf = Mathf.Sin(progress * Mathf.PI);
			transform.localScale = new Vector3(scale.x + sf * scaleinc, scale.y + sf * scaleinc, scale.z + sf * scaleinc);

			yield return null;
		}

		State = CharacterState.Stay;
	}

	public bool onClick() // return true if click processed completely, and sould no more click to this character and dialog
	{
		// Ignores clicks during Appear, Beat or Disappear, so speeches can't be skipped
		// mid-animation.
		if (State != CharacterState.Stay)
			return false;

		// With 3 speeches, clicks move to index 1 and then 2, and the click while at index 2
		// starts the fade-out.
		if (CurrentSpeech >= Dialog.Speeches.Count - 1)
		{
			StartCoroutine(disappearCoroutine());
			return true;
		}
		else
		{
			CurrentSpeech++;

			updateText();

			StartCoroutine(beatCoroutine());
			return false;
		}
	}

	private void updateText()
	{
		// The bounds check keeps an empty Speeches list from throwing in Start.
		if (CurrentSpeech < Dialog.Speeches.Count)
			DialogText.text = MahjongScript.GameScript.Localization.getString(Dialog.Speeches[CurrentSpeech]);
	}

}
