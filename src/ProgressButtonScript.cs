/*
 * Drives a button covered by a bar that fills over time and becomes clickable once full. Update
 * advances Progress while the state is InProgress, at mProgressSpeed per second, and switches to
 * Enabled when the bar reaches 1. setProgress resizes and crops the bar image and sets whether the
 * button can be pressed. Child components are cached on first use, so the public methods work
 * before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ProgressButtonScript : MonoBehaviour
{
    public enum ProgressState
    {
        Disabled,
        InProgress,
        Enabled
    };

    private ProgressState mProgressState = ProgressState.Enabled;
    /// <summary>
    /// Fraction of the bar filled per second; 0.1 means a full fill takes 10 seconds.
    /// </summary>
    private float mProgressSpeed = 0.1f;
    private float Progress;

    private Image Image;
    private RawImage RawImage;
    private Image Frame;
    private Button Button;
    private Text Text;

    private bool Visible = true;
        
    // Use this for initialization
    private void Start()
    {
        checkInitialized();
        if (!Visible)
        {
            // A show(false) call made before Start could only record the flag because nothing was
            // cached yet, so it is applied here.
            show(false);
        }

        setProgress(Progress, Progress >= 1.0f);
    }

    private void Update()
    {
        if (!Visible)
        {
            return;
        }

        if (mProgressState == ProgressState.InProgress)
        {
            // At speed 0.1, a frame of 0.5 seconds adds 0.05. Reaching 1 clamps the bar, and the
            // call below then makes the button clickable.
            Progress += UnityEngine.Time.deltaTime * mProgressSpeed;
            if (Progress >= 1.0f)
            {
                Progress = 1.0f;
                mProgressState = ProgressState.Enabled;
            }

            setProgress(Progress, mProgressState == ProgressState.Enabled);
        }
    }

    private void checkInitialized()
    {
        if (Image == null)
        {
            this.Image = GetComponent<Image>();
            this.RawImage = this.transform.Find("progress_image").gameObject.GetComponent<RawImage>();
            this.Button = this.transform.Find("button").GetComponent<Button>();
            this.Text = this.Button.transform.Find("text").gameObject.GetComponent<Text>();
            this.Frame = this.transform.Find("frame").gameObject.GetComponent<Image>();
        }
    }

    public ProgressState State
    {
        // Every state resets Progress to 0 without redrawing the bar. Only Disabled also makes the
        // button unclickable right away.
        set
        {
            this.mProgressState = value;
            if (this.mProgressState == ProgressState.Disabled)
            {
                this.Progress = 0;
                checkInitialized();
                this.Button.interactable = false;
            }
            else if (this.mProgressState == ProgressState.InProgress)
            {
                this.Progress = 0;
            }
            else if (this.mProgressState == ProgressState.Enabled)
            {
                this.Progress = 0;
            }
        }
    }

    public float Duration
    {
        get
        {
            return 1.0f / this.mProgressSpeed;
        }

        set
        {
            // Duration is the reciprocal of the speed, so a Duration of 5 gives 0.2 per second.
            this.mProgressSpeed = 1.0f / value;
        }
    }

    /// <summary>
    /// Fills the bar and makes the button clickable without changing the progress state.
    /// </summary>
    public void enable()
    {
        checkInitialized();
        setProgress(1.0f, true);
    }

    public void setProgress(float progress, bool enable)
    {
        if (!Visible)
        {
            return;
        }

        checkInitialized();
        Progress = Mathf.Clamp(progress, 0, 1);

        // The bar is sized as a share of this object's own width, and its texture is cropped to
        // the same share. With a width of 200 and progress 0.25, the bar is 50 wide and shows the
        // left quarter.
        var maxWidth = this.Image.rectTransform.rect.width;
        var currentWidth = maxWidth * progress;

        this.RawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, currentWidth);        
        this.RawImage.uvRect = new Rect(0, 0, progress, 1);
        this.Button.interactable = enable;
    }

    public void setText(string text)
    {
        checkInitialized();
        this.Text.text = text;
    }

    public void addListener(UnityAction onClick)
    {
        checkInitialized();
        this.Button.onClick.AddListener(onClick);
    }

    public void show(bool visible)
    {
        // Components are toggled only once cached. The flag is always stored, so Start and
        // setProgress respect it.
        if (Image != null)
        {
            Image.enabled = visible;
            RawImage.enabled = visible;
            Button.image.enabled = visible;
            Text.enabled = visible;
            Frame.enabled = visible;
        }

        Visible = visible;
    }
}
