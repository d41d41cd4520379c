using UnityEngine;

/// <summary>
/// Base of the pop-up windows: a panel instantiated from the window's view that appears and
/// disappears through proc.AppearLerp; hide closes the window for good and tells OnHide.
/// </summary>
public class UIWindow
{
    public delegate void FuncOnHide(bool successfully);

    /// <summary>
    /// The scale of a fully shown panel; AppearLerp grows it from 0.25 less.
    /// </summary>
    public static float GlobalScale = 1.0f;

    public GameObject CurrentPanel;
    public UIWindow Overlap;

    public event FuncOnHide OnHide;

    public void hide(bool successfully)
    {
        applyAppear(false, true);
        if (OnHide != null)
        {
            OnHide(successfully);
        }
    }

    /// <summary>
    /// The animation runs on the processor that the scene's fader steps every frame.
    /// </summary>
    public void applyAppear(bool appear, bool allowDestroy)
    {
        UIFaderScript.Processor.add(new proc.AppearLerp(CurrentPanel, appear, allowDestroy));
    }

    protected static T Instantiate<T>(T original) where T : Object
    {
        return Object.Instantiate<T>(original);
    }
}
