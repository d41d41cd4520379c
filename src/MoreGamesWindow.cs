/*
 * Builds a promo window from a prefab. Each grid child is filled with the texture and link of the
 * matching PromoServiceScript game definition, and children beyond that list are hidden. A banner
 * click opens the link stored under that banner's object name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MoreGamesWindow : UIWindow
{
  private Dictionary<string, string> Links = new Dictionary<string, string>();

  public void show()
  {
    // Returns early if the panel already exists, so a second call doesn't build a second panel.
    if(CurrentPanel != null) return;
    GameObject Canvas = GameObject.Find("Canvas");
    GameScript GameScript = GameObject.Find("game").GetComponent<GameScript>();
    GameObject Prefab = (GameObject)Resources.Load("prefabs/ui/dialog_moregames_pref", typeof(GameObject));
    CurrentPanel = Object.Instantiate<GameObject>(Prefab);
    CurrentPanel.transform.SetParent(Canvas.transform, false);
    CurrentPanel.transform.Find("text").GetComponent<Text>().text = GameScript.Localization.getString("moregames");
    CurrentPanel.transform.Find("close_button").GetComponent<Button>().onClick.AddListener(handleCloseClick);
    PromoServiceScript.GameDefinition[] gameDefinitions = PromoServiceScript.Instance.GameDefinitions;
    Transform gridTransform = CurrentPanel.transform.Find("grid").transform;
    // Links is keyed by banner object name; Dictionary.Add throws if two grid children share a
    // name.
    Links.Clear();
    for(int bannerIndex = 0; bannerIndex < gridTransform.childCount; ++bannerIndex) {
      Transform bannerTransform = gridTransform.GetChild(bannerIndex);
      if(bannerIndex < gameDefinitions.Length) {
        Texture2D tex = gameDefinitions[bannerIndex].LoadedTexture;
        // The sprite covers the whole texture, with its pivot at the bottom-left corner.
        Sprite spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        Button bannerButton = bannerTransform.GetComponent<Button>();
        Image bannerImage = bannerButton.GetComponent<Image>();
        bannerButton.onClick.AddListener(bannerClick);
        Links.Add(bannerTransform.name, gameDefinitions[bannerIndex].Link);
        bannerImage.sprite = spr;
      } else {
        bannerTransform.gameObject.SetActive(false);
      } // if
    } // for bannerIndex
    appear();
  }

  private void appear()
  {
    applyAppear(true, false);
  }

  private void bannerClick()
  {
    // All banners share this handler, so the clicked banner is taken from the event system's
    // selected object.
    GameObject Button = EventSystem.current.currentSelectedGameObject;
    if(Button != null && Links.ContainsKey(Button.name)) {
      Application.OpenURL(Links[Button.name]);
    } // if
  }

  private void handleCloseClick()
  {
    hide(false);
  }

}
