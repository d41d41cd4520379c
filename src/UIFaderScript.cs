using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dimming overlay on the canvas: fades its Image to MaxAlpha and back, passes a click on it to the
/// handler given to startShowing, and steps the window animations of its scene.
/// </summary>
public class UIFaderScript : MonoBehaviour
{
    public delegate void FuncFaderClicked();

    public enum FaderState
    {
        Hidden,
        Showing,
        Shown,
        Hiding
    }

    /// <summary>
    /// The appear and disappear animations of the scene's windows (UIWindow.applyAppear); each
    /// fader starts a new one, so none is left over from the last scene, and steps it every frame.
    /// </summary>
    internal static proc.Processor Processor;

    /// <summary>
    /// The speed of startHiding(): the opacity falls by Speed a second.
    /// </summary>
    public float Speed = 1f;

    private Image mImage;
    private FaderState mState = FaderState.Hidden;
    private float mAlpha;
    private float mMaxAlpha = 1f;
    private float mFadeSpeed;
    private FuncFaderClicked mOnClick;

    void Awake()
    {
        Processor = new proc.Processor();
        mImage = GetComponent<Image>();
        GetComponent<Button>().onClick.AddListener(handleClick);
        // Starts hidden: the menus never hide it first, and the intro and cut scenes uncover
        // with startHiding from full opacity.
        applyAlpha();
    }

    void Update()
    {
        Processor.update(Time.deltaTime);

        if (mState == FaderState.Showing)
        {
            mAlpha += Time.deltaTime * mFadeSpeed;
            if (mAlpha >= 1f)
            {
                mAlpha = 1f;
                mState = FaderState.Shown;
            }
        }
        else if (mState == FaderState.Hiding)
        {
            mAlpha -= Time.deltaTime * mFadeSpeed;
            if (mAlpha <= 0f)
            {
                mAlpha = 0f;
                mState = FaderState.Hidden;
            }
        }
        applyAlpha();
    }

    /// <summary>
    /// Fades from opacity from up to opacity to, Alpha rising by speed per second.
    /// </summary>
    public void startShowing(FuncFaderClicked onClick, float from, float to, float speed)
    {
        mOnClick = onClick;
        mMaxAlpha = to;
        mAlpha = from / to;
        mFadeSpeed = speed;
        mState = FaderState.Showing;
    }

    public void startHiding()
    {
        startHiding(mAlpha * mMaxAlpha, Speed);
    }

    /// <summary>
    /// Fades from opacity from down to none, by speed a second; a click then calls nothing. Alpha is
    /// then the opacity seen, as MainMenuUI's and MahjongUI's fades to black read it.
    /// </summary>
    public void startHiding(float from, float speed)
    {
        mOnClick = null;
        mMaxAlpha = 1f;
        mAlpha = from;
        mFadeSpeed = speed;
        mState = FaderState.Hiding;
    }

    private void applyAlpha()
    {
        mImage.color = new Color(mImage.color.r, mImage.color.g, mImage.color.b, mAlpha * mMaxAlpha);
        // A hidden fader must not catch the clicks meant for the UI under it.
        mImage.enabled = mState != FaderState.Hidden;
    }

    private void handleClick()
    {
        if (mOnClick != null)
        {
            mOnClick();
        }
    }

    public FaderState State { get { return mState; } }
    /// <summary>
    /// Share of MaxAlpha shown: the opacity seen is Alpha * MaxAlpha.
    /// </summary>
    public float Alpha { get { return mAlpha; } }
    public float MaxAlpha { get { return mMaxAlpha; } }
}
