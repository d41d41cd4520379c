/*
 * Shows a level-complete dialog under the Canvas, with its comment text taken from TextData.
 * TextData must be assigned before show is called, and the OK button hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LevelCompleteWindow : UIWindow
{
    public string TextData = "text data";

    public LevelCompleteWindow() { }


    public void show()
    {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject panel = Resources.Load("prefabs/ui/dialog_levelcomplete_pref", typeof(GameObject)) as GameObject;

        CurrentPanel = UnityEngine.Object.Instantiate(panel);

        CurrentPanel.transform.SetParent(canvas.transform, false);

        // The prefab's own button script takes this listener instead of a Unity Button.
        CurrentPanel.transform.Find("ok_button").GetComponent<SimpleButtonScript>().addListener(handleOkClick);
        CurrentPanel.transform.Find("comment").GetComponent<Text>().text = TextData;
        applyAppear(true, false);
    }

    private void handleOkClick()
    {
        hide(false);
    }
}
