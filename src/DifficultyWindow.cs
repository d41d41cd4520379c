/*
 * Shows a two-button difficulty prompt built from a prefab, with localized texts. Either button
 * stores the choice as the profile's hard-mode flag, saves the profile, closes the window and
 * starts a new game through the main menu when one was found.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyWindow : UIWindow {

    private MainMenuUI MainMenu;
    private GameScript GameScript;

    public void show() {
        // GetComponent yields null when the camera has no MainMenuUI; the click handlers check for
        // that before calling newGame.
        MainMenu = GameObject.Find("camera").GetComponent<MainMenuUI>();

        GameObject canvas = GameObject.Find("Canvas");
        GameObject pref = (GameObject)Resources.Load("prefabs/ui/dialog_difficulty_pref", typeof(GameObject));
        CurrentPanel = Instantiate<GameObject>(pref);
        CurrentPanel.transform.SetParent(canvas.transform, false);

        GameScript = GameObject.Find("game").GetComponent<GameScript>();
        
        Text difficultyText = CurrentPanel.transform.Find("text").GetComponent<Text>();
        difficultyText.text = GameScript.Localization.getString("difficulty.select");

        SimpleButtonScript easyButton = CurrentPanel.transform.Find("easy_button").GetComponent<SimpleButtonScript>();
        easyButton.setText(GameScript.Localization.getString("difficulty.easy"));
        easyButton.addListener(handleEasyClick);

        SimpleButtonScript hardButton = CurrentPanel.transform.Find("hard_button").GetComponent<SimpleButtonScript>();
        hardButton.setText(GameScript.Localization.getString("difficulty.hard"));
        hardButton.addListener(handleHardClick);

        applyAppear(true, false);
    }

    private void handleEasyClick() {
        // HardMode writes the "hardmode" profile key. Saving here persists the choice before
        // newGame runs.
        GameScript.HardMode = false;
        GameScript.ProfileMgr.save();
        this.hide(true);

        if (MainMenu != null) {
            MainMenu.newGame();
        }
    }

    private void handleHardClick() {
        GameScript.HardMode = true;
        GameScript.ProfileMgr.save();
        this.hide(true);

        if (MainMenu != null) {
            MainMenu.newGame();
        }
    }
}
