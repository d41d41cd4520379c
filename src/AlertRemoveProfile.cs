/*
 * Builds a yes/no dialog from the same prefab as the quit alert, with the profile-removal question
 * as its text. Neither button removes anything here; both only close the dialog, passing true for
 * yes and false for no to the inherited hide.
 */
using UnityEngine;
using UnityEngine.UI;


public class AlertRemoveProfile : UIWindow
{
	/// <summary>
	/// Looked up in show, so it stays null until show runs.
	/// </summary>
	private GameScript GameScript;

	public AlertRemoveProfile()
	{
	}

	public void show()
    {
		GameObject uiCanvasObj = GameObject.Find("Canvas");
		GameObject currentScreenPrefab = (GameObject)Resources.Load("prefabs/ui/dialog_alertquit_pref", typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(currentScreenPrefab);
		CurrentPanel.transform.SetParent(uiCanvasObj.transform, false);

		GameScript = GameObject.Find("game").GetComponent<GameScript>();

		var comment = CurrentPanel.transform.Find("text").GetComponent<Text>();
		comment.text = GameScript.Localization.getString("alert_remove_profile");

		var noButton = CurrentPanel.transform.Find("no_button").GetComponent<SimpleButtonScript>();
		noButton.setText(GameScript.Localization.getString("no"));
		noButton.addListener(handleNoClick);

		var yesButton = CurrentPanel.transform.Find("yes_button").GetComponent<SimpleButtonScript>();
		yesButton.setText(GameScript.Localization.getString("yes"));
		yesButton.addListener(handleYesClick);

		applyAppear(true, false);
	}

	private void handleNoClick()
    {
		hide(false);
	}

	private void handleYesClick()
    {
		hide(true);
	}
}
