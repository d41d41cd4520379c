/*
 * Asks for a player name in a dialog built from a prefab. The field starts with the name given to
 * the constructor. Each end of editing trims the name and checks that it is neither empty nor used
 * by an existing profile, showing a localized error otherwise. NameText holds the trimmed result,
 * and OK closes the window with success only when no error remains.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class NameRequestWindow : UIWindow
{
  private GameScript GameScript;
  private InputField InputField;
  /// <summary>
  /// True while the error text is visible; handleOkClick reads it to decide whether to close.
  /// </summary>
  private bool ErrorEnabled = false;
  private string InitialPlayerName = "";
  public string NameText = "";

  public NameRequestWindow(string initialPlayerName)
  {
    InitialPlayerName = initialPlayerName;
    NameText = InitialPlayerName;
  }

  public void show()
  {
    GameObject Canvas = GameObject.Find("Canvas");
    GameObject Prefab = (GameObject)Resources.Load("prefabs/ui/dialog_namerequest_pref", typeof(GameObject));
    CurrentPanel = Object.Instantiate<GameObject>(Prefab);
    CurrentPanel.transform.SetParent(Canvas.transform, false);
    GameScript = GameObject.Find("game").GetComponent<GameScript>();
    CurrentPanel.transform.Find("caption").GetComponent<Text>().text = GameScript.Localization.getString("enter_name");
    CurrentPanel.transform.Find("InputField").Find("Placeholder").GetComponent<Text>().text = GameScript.Localization.getString("type_name");
    InputField = CurrentPanel.transform.Find("InputField").GetComponent<InputField>();
    InputField.text = InitialPlayerName;
    InputField.onEndEdit.AddListener(handleEndEdit);
    SimpleButtonScript OkButton = CurrentPanel.transform.Find("ok_button").GetComponent<SimpleButtonScript>();
    OkButton.setText(GameScript.Localization.getString("ok"));
    OkButton.addListener(handleOkClick);
    hideError();
    applyAppear(true, false);
  }

  private void showError(string errorStr)
  {
    Text Text = CurrentPanel.transform.Find("error").GetComponent<Text>();
    Text.enabled = true;
    Text.text = errorStr;
    ErrorEnabled = true;
  }

  private void hideError()
  {
    Text Text = CurrentPanel.transform.Find("error").GetComponent<Text>();
    Text.enabled = false;
    ErrorEnabled = false;
  }

  /// <summary>
  /// Only space characters are stripped, one at a time from either end: "  Ann " becomes "Ann",
  /// while tabs and inner spaces stay.
  /// </summary>
  private void handleEndEdit(string text)
  {
    NameText = text;
    while(NameText.Length > 0) {
      if(NameText[0] == ' ') {
        NameText = NameText.Remove(0, 1);
      } else
      if(NameText[NameText.Length - 1] == ' ') {
        NameText = NameText.Remove(NameText.Length - 1, 1);
      } else {
        break;
      } // if
    } // while
    // The trimmed name is written back to the field only when trimming changed it.
    if(text != NameText) InputField.text = NameText;
    if(NameText == "") {
      showError(GameScript.Localization.getString("error_name.empty"));
      return;
    } // if
    // A name that ProfileMgr.getProfileByName finds in any existing profile is refused.
    if(GameScript.ProfileMgr.getProfileByName(NameText) != null) {
      showError(GameScript.Localization.getString("error_name.exist"));
      return;
    } // if
    hideError();
  }

  private void handleOkClick()
  {
    // The field is checked again, as the name may not have been edited; OK does nothing while an
    // error is shown, so only an accepted name closes the window.
    handleEndEdit(InputField.text);
    if(ErrorEnabled) return;
    hide(true);
  }

}
