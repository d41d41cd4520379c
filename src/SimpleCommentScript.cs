using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A comment in the Text on its object: setText fades it in, keeps it ShownDuration seconds and
/// fades it out; trySkip cuts the showing short.
/// </summary>
public class SimpleCommentScript : MonoBehaviour
{
    private enum CommentState
    {
        Hidden,
        Showing,
        Shown,
        Hiding
    }

    // Each fade takes one second.
    private const float FadeSpeed = 1f;

    public float ShownDuration = 5f;

    private Text mText;
    private CommentState mState = CommentState.Hidden;
    private float mAlpha;
    private float mShownTime;

    void Awake()
    {
        mText = GetComponent<Text>();
    }

    void Update()
    {
        switch (mState)
        {
            case CommentState.Showing:
                mAlpha += Time.deltaTime * FadeSpeed;
                if (mAlpha >= 1f)
                {
                    mAlpha = 1f;
                    mState = CommentState.Shown;
                }
                break;

            case CommentState.Shown:
                mShownTime += Time.deltaTime;
                if (mShownTime >= ShownDuration)
                {
                    mState = CommentState.Hiding;
                }
                break;

            case CommentState.Hiding:
                mAlpha -= Time.deltaTime * FadeSpeed;
                if (mAlpha <= 0f)
                {
                    mAlpha = 0f;
                    mState = CommentState.Hidden;
                }
                break;
        }
        mText.color = new Color(mText.color.r, mText.color.g, mText.color.b, mAlpha);
        // A hidden comment's text is switched off, not only transparent.
        mText.enabled = mState != CommentState.Hidden;
    }

    public void setText(string text)
    {
        mText.text = text;
        forceShow();
    }

    /// <summary>
    /// Shows the comment again from its fade-in, for the full ShownDuration.
    /// </summary>
    public void forceShow()
    {
        mShownTime = 0f;
        mState = CommentState.Showing;
    }

    /// <summary>
    /// A tap while the comment is fading in or shown starts its fade-out at once.
    /// </summary>
    public void trySkip()
    {
        if (mState == CommentState.Showing || mState == CommentState.Shown)
        {
            mState = CommentState.Hiding;
        }
    }

    public bool Hidden { get { return mState == CommentState.Hidden; } }
    public bool HiddenOrHiding { get { return mState == CommentState.Hidden || mState == CommentState.Hiding; } }
}
