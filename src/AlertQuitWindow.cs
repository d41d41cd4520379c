/*
 * A yes/no confirmation dialog that quits the application on yes. show instantiates the dialog
 * prefab under the "Canvas" object, fills its text and buttons from GameScript's localization and
 * wires the buttons; no closes the dialog through the inherited hide.
 */
using UnityEngine;
using UnityEngine.UI;


public class AlertQuitWindow : UIWindow
{
	public AlertQuitWindow()
	{
	}

	public void show()
    {
		GameObject uiCanvasObj = GameObject.Find("Canvas");
		GameObject currentScreenPrefab = (GameObject)Resources.Load("prefabs/ui/dialog_alertquit_pref", typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(currentScreenPrefab);
		CurrentPanel.transform.SetParent(uiCanvasObj.transform, false);

		GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();

		var comment = CurrentPanel.transform.Find("text").GetComponent<Text>();
		comment.text = gameScript.Localization.getString("alert_quit");

		var noButton = CurrentPanel.transform.Find("no_button").GetComponent<SimpleButtonScript>();
		noButton.setText(gameScript.Localization.getString("no"));
		noButton.addListener(handleCloseClick);

		var yesButton = CurrentPanel.transform.Find("yes_button").GetComponent<SimpleButtonScript>();
		yesButton.setText(gameScript.Localization.getString("yes"));
		yesButton.addListener(handleQuitClick);

		applyAppear(true, false);
	}

	private void handleCloseClick()
    {
		hide(false);
	}

	/// <summary>
	/// Quits directly, without hiding the dialog first.
	/// </summary>
	private void handleQuitClick()
    {
		Application.Quit();
	}
}
