/*
 * Builds a language-picker dialog under the scene's Canvas. show loads the panel prefab, then
 * initButtons adds a flag button for each locale key that has a flag sprite, naming the button
 * after its key. A click reads that name back from the selected object, switches and saves the
 * language, then reloads the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LanguageWindow : UIWindow
{
    private GameScript GameScript;

    public LanguageWindow() { }


    public void show()
    {
        // Must be set before initButtons, which reads the locale keys through this reference.
        GameScript = GameObject.Find("game").GetComponent<GameScript>();

        GameObject canvas = GameObject.Find("Canvas");
        GameObject panel = Resources.Load("prefabs/ui/dialog_language_pref", typeof(GameObject)) as GameObject;

        CurrentPanel = UnityEngine.Object.Instantiate(panel);

        CurrentPanel.transform.SetParent(canvas.transform, false);

        CurrentPanel.transform.Find("text").GetComponent<Text>().text = GameScript.Localization.getString("select_language");

        initButtons();

        CurrentPanel.transform.Find("close_button").GetComponent<Button>().onClick.AddListener(handleCloseClick);

        applyAppear(true, false);
    }


    private void initButtons()
    {
        GameObject prefab = Resources.Load("prefabs/ui/language_button_pref", typeof(GameObject)) as GameObject;
        Transform panel = CurrentPanel.transform.Find("buttons");

        string[] langs = GameScript.Localization.LocKeys;

        Vector2 bsize = (prefab.transform as RectTransform).rect.size;
        float padding = bsize.x / 4f;
        // Centers the row on the panel origin: with 100-wide buttons and three keys, padding is 25
        // and firstX is (-300 - 50) / 2 + 50 = -125, giving x positions -125, 0 and 125.
        float firstX = (-bsize.x * langs.Length - (langs.Length - 1) * padding) / 2f + bsize.x / 2f;

        for (int i = 0; i < langs.Length; i++)
        {
            string loc = langs[i];

            Sprite flagSprite = Resources.Load("gfx/ui/flag_" + loc, typeof(Sprite)) as Sprite;
            if (flagSprite == null)
            {
                continue;
            }

            GameObject btn = UnityEngine.Object.Instantiate(prefab);
            btn.GetComponent<Image>().sprite = flagSprite;

            btn.transform.SetParent(panel, false);

            btn.transform.localPosition = new Vector2(firstX + (bsize.x + padding) * i, 0f);
            // The click handler identifies the language only by this name.
            btn.name = loc;

            btn.GetComponent<Button>().onClick.AddListener(handleLanguageButtonClick);
        }
    }


    public void handleLanguageButtonClick()
    {
        // All buttons share one listener, so the clicked one is taken from the event system's
        // current selection.
        GameObject obj = EventSystem.current.currentSelectedGameObject;
        if (obj == null)
        {
            return;
        }

        // Names that are not a known language do nothing.
        if (GameScript.Localization.hasLanguage(obj.name))
        {
            GameScript.Localization.selectLanguage(obj.name);
            GameScript.ProfileMgr.LocLanguage = obj.name;
            GameScript.ProfileMgr.save();

            // Reloading the scene rebuilds the UI in the newly saved language.
            SceneManager.LoadScene("mainmenu");
        }
    }


    private void handleCloseClick()
    {
        hide(false);
    }
}
