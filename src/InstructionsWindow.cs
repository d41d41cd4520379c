/*
 * Shows an instructions dialog from a prefab, puts TextData into its comment text, and hides the
 * window when the close button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstructionsWindow : UIWindow {

    /// <summary>
    /// This is copied into the dialog once, inside show, so it must be set before show is called.
    /// </summary>
    public string TextData = string.Empty;

	public void show() {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject pref = (GameObject)Resources.Load("prefabs/ui/dialog_instructions_pref", typeof(GameObject));
        CurrentPanel = Instantiate<GameObject>(pref);
        CurrentPanel.transform.SetParent(canvas.transform, false);

        Button closeButton = CurrentPanel.transform.Find("close_button").GetComponent<Button>();
        closeButton.onClick.AddListener(handleCloseClick);

        Text commentText = CurrentPanel.transform.Find("comment").GetComponent<Text>();
        commentText.text = TextData;

        applyAppear(true, false);
    }

    private void handleCloseClick() {
        this.hide(false);
    }
}
