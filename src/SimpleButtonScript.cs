/*
 * Wraps a child button with a background image, a frame and an optional text, caching them on
 * first use so the public methods can run before Start. Every click plays the click sound through
 * SoundManager, in addition to any listeners added here.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SimpleButtonScript : MonoBehaviour
{
    private Image Image;
    private Button Button;
    private Image FrameImage;
    private Text Text;

    // Use this for initialization
    void Start()
    {
        checkInitialized();
    }

    void checkInitialized()
    {
        // The null check makes the caching, and the click-sound listener, happen only once.
        if (Button == null)
        {
            this.Button = transform.Find("button").GetComponent<Button>();
            this.Image = GetComponent<Image>();
            this.FrameImage = this.transform.Find("frame").GetComponent<Image>();
            var textTransform = this.Button.transform.Find("text");
            if (textTransform != null)
            {
                this.Text = textTransform.GetComponent<Text>();
            }

            this.Button.onClick.AddListener(onClick);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setText(string text)
    {
        checkInitialized();
        if (this.Text != null)
        {
            this.Text.text = text;
        }
    }

    public void addListener(UnityAction onClick)
    {
        checkInitialized();
        this.Button.onClick.AddListener(onClick);
    }

    /// <summary>
    /// Looks the button up again but uses the cached frame and text, so Start, setText or
    /// addListener must already have cached them.
    /// </summary>
    public void setVisible(bool visible)
    {
        this.GetComponent<Image>().enabled = visible;
        var btn = transform.Find("button").GetComponent<Button>();
        btn.interactable = visible;
        btn.image.enabled = visible;
        if (this.Text != null)
        {
            this.Text.enabled = visible;
        }
        this.FrameImage.enabled = visible;
    }

    public void setEnabled(bool enabled)
    {
        var btn = transform.Find("button").GetComponent<Button>();
        btn.interactable = enabled;
     
        if (enabled)
        {
            // Only the background is tinted, drawing a disabled button at half brightness. Like
            // setVisible, this relies on Image already being cached.
            Image.color = new Color(1, 1, 1, 1);
        }
        else
        {
            Image.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
    }

    public void setAlpha(float alpha)
    {
        // Keeps each color and changes only its alpha; the text is skipped when the button has
        // none.
        Image.color = new Color(Image.color.r, Image.color.g, Image.color.b, alpha);
        FrameImage.color = new Color(FrameImage.color.r, FrameImage.color.g, FrameImage.color.b, alpha);
        if (Text != null)
        {
            Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, alpha);
        }
    }

    void onClick()
    {
        SoundManager.playSound("click");
    }
}
