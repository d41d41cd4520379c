/*
 * Shows a hint panel (frame, title, description and an optional check mark) over a world point and
 * fades it in and out. show fills the texts, moves the panel to the point's screen position and
 * starts a fade-in; hide starts a fade-out; Update advances whichever fade is running each frame.
 * mState drives the fades, while Visible and CheckVisible switch which images are enabled, and the
 * check is enabled only while both are true. Start must run before show, because it looks up the
 * camera and the child components.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementHintScript : MonoBehaviour
{
	/// <summary>
	/// Hidden is the starting state. Update acts only on Showing and Hiding; Shown stays as it is.
	/// </summary>
	private enum HintState { Showing, Shown, Hiding, Hidden };

	/// <summary>
	/// Current fade level from 0 to 1, applied to all four graphics by setAlpha.
	/// </summary>
	private float mAlpha;

	private HintState mState = HintState.Hidden;

	private bool mVisible = true;
	private bool mCheckVisible = true;

	private Camera Camera;
	private Image Panel;
	private Text Title;
	private Text Descr;
	private Image Check;

	public int AchievementIndex = -1;



	void Start()
	{
		Camera = GameObject.Find("camera").GetComponent<Camera>();
		Panel = transform.Find("frame").GetComponent<Image>();
		Title = transform.Find("title").GetComponent<Text>();
		Descr = transform.Find("descr").GetComponent<Text>();
		Check = transform.Find("check").GetComponent<Image>();

		Visible = false;
	}

	void Update()
	{
		switch (mState)
		{
			case HintState.Showing:
				// Fades in at 8 per second, so a full fade-in takes 1/8 s, while the fade-out
				// below runs at 2 per second and takes half a second.
				mAlpha += Time.deltaTime * 8f;
				if (mAlpha >= 1f)
				{
					mAlpha = 1;
					mState = HintState.Shown;
				}
				setAlpha(mAlpha);
				break;

			case HintState.Hiding:
				mAlpha -= Time.deltaTime * 2f;
				if (mAlpha <= 0f)
				{
					mAlpha = 0;
					mState = HintState.Hidden;
					// The graphics are disabled only once they are fully transparent.
					Visible = false;
				}
				setAlpha(mAlpha);
				break;
		}
	}

	public void show(string title, string descr, bool check, Vector2 worldPosition)
	{
		// A show during Hiding reverses the fade from the current alpha instead of restarting from
		// 0; during Showing or Shown only the content and position are updated.
		if (mState == HintState.Hidden || mState == HintState.Hiding)
		{
			if (mState == HintState.Hidden)
			{
				Visible = true;
				mAlpha = 0;
				setAlpha(mAlpha);
			}

			mState = HintState.Showing;
		}

		setTitle(title);
		setDescr(descr);
		setPosition(worldPosition);
		CheckVisible = check;
	}

	public void hide()
	{
		if (mState == HintState.Shown || mState == HintState.Showing)
		{
			mState = HintState.Hiding;
		}
	}

	private void fitInScreen()
	{
		bool moved = false;
		Vector3 pos = transform.position;

		// Height above the pivot: the panel height plus its local vertical offset, scaled into
		// screen pixels.
		float h = (Panel.rectTransform.rect.height + Panel.transform.localPosition.y) * transform.localToWorldMatrix.lossyScale.y;
		float  top = pos.y + h;
		if (top > Screen.height)
        {
			pos.y = Screen.height - h;
			moved = true;
        }

		float w = Panel.rectTransform.rect.width * transform.localToWorldMatrix.lossyScale.y;
		// Half the width is measured on each side, so pos.x is treated as the panel's horizontal
		// center.
		float  right = pos.x + w / 2f;
		if (right > Screen.width)
        {
			pos.x = Screen.width - w / 2f;
			moved = true;
        }
		else if (pos.x - w / 2f < 0)
        {
			pos.x = w / 2;
			moved = true;
        }

		if (moved)
			transform.position = pos;
	}

	public void setPosition(Vector2 worldPosition)
	{
		// The panel is positioned in screen pixels, so the world point is converted before
		// fitInScreen clamps it.
		Vector2 screenPos = Camera.WorldToScreenPoint(worldPosition);
		transform.position = screenPos;

		fitInScreen();
	}

	public void setTitle(string title)
	{
		Title.text = title;
	}

	public void setDescr(string descr)
	{
		Descr.text = descr;
	}

	private void setAlpha(float alpha)
	{
		var color = new Color(1, 1, 1, alpha);
		Panel.color = color;
		Title.color = color;
		Descr.color = color;
		Check.color = color;
	}

	public bool Visible
	{
		get
		{
			return mVisible;
		}
		set
		{
			mVisible = value;
			Panel.enabled = mVisible;
			Title.enabled = mVisible;
			Descr.enabled = mVisible;
			Check.enabled = mVisible && mCheckVisible;
		}
	}

	public bool CheckVisible
	{
		get
		{
			return mCheckVisible;
		}
		set
		{
			mCheckVisible = value;
			Check.enabled = mVisible && mCheckVisible;
		}
	}

}
