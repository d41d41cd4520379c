/*
 * Plays a fixed cutscene from Start. After a sound and a half-second pause the fader begins
 * hiding, and one coroutine then animates two sprites in three timed phases before loading the map
 * scene. Phase one fades in the first sprite over four seconds while it grows and rises. Phase two
 * cross-fades to the second sprite over four seconds along an arc, and phase three bobs the second
 * sprite for eight seconds while the fader shows again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class MariaCutScene : MonoBehaviour
{
  private UIFaderScript Fader;
  private SpriteRenderer Maria1;
  private SpriteRenderer Maria2;
  public MusicScript MusicScript;
  private CameraCtrl CameraCtrl;

  // Use this for initialization
  void Start ()
  {
    GameObject Canvas = GameObject.Find("Canvas");
    Fader = Canvas.transform.Find("ui_fader").GetComponent<UIFaderScript>();
    Maria1 = GameObject.Find("girl1").GetComponent<SpriteRenderer>();
    Maria2 = GameObject.Find("girl2").GetComponent<SpriteRenderer>();
    GameObject CameraObject = GameObject.Find("camera");
    Camera Camera = CameraObject.GetComponent<Camera>();
    CameraCtrl = new CameraCtrl(Camera);
    MusicScript = GameObject.Find("music").GetComponent<MusicScript>();
    MusicScript.selectGroup("game");
    StartCoroutine(mariaCoroutine());
  }
	
  // Update is called once per frame
  void Update ()
  {
  }

  private IEnumerator mariaCoroutine()
  {
    SoundManager.playSound("cutscene_maria");
    Maria1.enabled = false;
    Maria2.enabled = false;
    yield return new WaitForSeconds(0.5f);
    Fader.startHiding(1.0f, 1.0f);
    yield return new WaitForSeconds(0.5f);
    Maria1.enabled = true;
    // Progress runs from 0 to 1 at 0.25 per second and is clamped, so the last frame lands exactly
    // on the end values: alpha 1, scale 0.40, one unit higher.
    float Progress = 0.0f;
    bool Finished = false;
    Vector3 InitPos = Maria1.transform.position;
    while(!Finished) {
      Progress += Time.deltaTime * 0.25f;
      if(Progress >= 1.0f) {
        Progress = 1.0f;
        Finished = true;
      } // if
      Maria1.color = new Color(1, 1, 1, Progress);
      float Scale = 0.38f + Progress * 0.02f;
      Maria1.transform.localScale = new Vector3(Scale, Scale, Scale);
      Maria1.transform.position = new Vector3(InitPos.x, InitPos.y + Progress, InitPos.z);
      yield return null;
    } // while
    Progress = 0.0f;
    Finished = false;
    // The risen position becomes the base for the second sprite and both later phases.
    InitPos = Maria1.transform.position;
    Maria2.enabled = true;
    Maria2.transform.position = InitPos;
    while(!Finished) {
      Progress += Time.deltaTime * 0.25f;
      if(Progress >= 1.0f) {
        Progress = 1.0f;
        Finished = true;
      } // if
      Maria1.color = new Color(1, 1, 1, 1.0f - Progress);
      Maria2.color = new Color(1, 1, 1, Progress);
      // The sine of Progress times pi lifts both sprites up to 0.5 units at the midpoint and
      // brings them back to the base.
      Vector3 Pos = new Vector3(InitPos.x, InitPos.y + Mathf.Sin(Progress * Mathf.PI) * 0.5f, InitPos.z);
      Maria1.transform.position = Pos;
      Maria2.transform.position = Pos;
      yield return null;
    } // while
    Progress = 0.0f;
    Finished = false;
    while(!Finished) {
      Progress += Time.deltaTime * 0.125f;
      if(Progress >= 1.0f) {
        Progress = 1.0f;
        Finished = true;
      } // if
      // Starting at pi makes the bob begin at rest and dip first; four pi over the eight-second
      // phase gives two full cycles that end at InitPos.
      Vector3 Pos = new Vector3(InitPos.x, InitPos.y + Mathf.Sin(Mathf.PI + Progress * Mathf.PI * 4.0f) * 0.5f, InitPos.z);
      Maria2.transform.position = Pos;
      // After six of the eight seconds the fader starts; the Hidden check keeps it from being
      // started again on later frames.
      if(Progress > (3.0f / 4.0f) && Fader.State == UIFaderScript.FaderState.Hidden) {
        Fader.startShowing(null, 0.0f, 1.0f, 0.5f);
      } // if
      yield return null;
    } // while
    SceneManager.LoadScene("map");
  }
}
