/*
 * Keeps one persistent music player. The first instance loads the track groups and survives scene
 * loads, and later instances destroy themselves. selectGroup picks a starting track, and playNext
 * plays it and schedules itself for when the clip ends, stepping through the group in a loop.
 * muffleDown cancels that schedule and fades the volume to zero; Muffling then blocks playback
 * until selectGroup runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicScript : MonoBehaviour
{
  /// <summary>
  /// Static, so it stays set across scene loads and marks that a player already exists.
  /// </summary>
  private static bool sInitialized = false;

  public bool Muffling = false;
  private GameScript GameScript;
  private AudioSource AudioSource;
  private string CurrentGroup = "";
  private Dictionary<string, AudioClip[]> Tracks;
  private int CurrentTrack = -1;
  private Coroutine MuffleDownCoroutine;
  private Coroutine PlayNextCoroutine;

  // Use this for initialization
  void Start ()
  {
    if(!sInitialized) {
      sInitialized = true;
      GameScript = GameObject.Find("game").GetComponent<GameScript>();
      AudioSource = GetComponent<AudioSource>();
      AudioSource.loop = false;
      updateVolume(1.0f);
      Tracks = new Dictionary<string, AudioClip[]>() {
        { "menu", new AudioClip[] {
          Resources.Load("sfx/21_keys_to_the_mysteries") as AudioClip
          }
        },
        { "game", new AudioClip[] {
          Resources.Load("sfx/17_foggy_park") as AudioClip,
          Resources.Load("sfx/18_mansion_has_a_memory") as AudioClip,
          Resources.Load("sfx/19_dark_cemetery") as AudioClip,
          Resources.Load("sfx/20_house_on_the_island") as AudioClip,
          }
        },
      };
      DontDestroyOnLoad(gameObject);
    } else {
      Destroy(gameObject);
    } // if
  }

  // Update is called once per frame
  void Update()
  {
    if(Muffling) return;
  }

  public void updateVolume(float muffle)
  {
    if(AudioSource != null) {
      // The profile stores volume as a percentage: 80 with muffle 0.5 gives 0.4.
      float Volume = GameScript.ProfileMgr.getInt("music") / 100.0f;
      AudioSource.volume = Volume * muffle;
    } // if
  }

  public void selectGroup(string group, string customTrack = "")
  {
    // Any fade in progress is cancelled and Muffling cleared so that the playNext call at the end
    // isn't blocked.
    bool WasMuffling = Muffling;
    Muffling = false;
    if(MuffleDownCoroutine != null) {
      StopCoroutine(MuffleDownCoroutine);
      MuffleDownCoroutine = null;
    } // if
    // Reselecting the playing group leaves its track running; after a fade-out the group starts anew.
    if(CurrentGroup == group && !WasMuffling) return;
    if(!Tracks.ContainsKey(group)) return;
    CurrentGroup = group;
    CurrentTrack = -1;
    bool CustomFound = false;
    if(customTrack != "") {
      for(int trackIndex = 0; trackIndex < Tracks[CurrentGroup].Length; ++trackIndex) {
        if(Tracks[CurrentGroup][trackIndex].name == customTrack) {
          // The index is stored one below the match because playNext increments first: a match at
          // index 2 stores 1 and plays 2.
          CurrentTrack = trackIndex - 1;
          CustomFound = true;
          break;
        } // if
      } // for trackIndex
    } // if
    if(!CustomFound && CurrentTrack == -1 && (Tracks[CurrentGroup].Length > 1)) {
      // Random.Range with ints excludes the maximum, so the four game tracks give 0 to 3. After
      // playNext's increment, playback starts at 1 to 3 or wraps from 4 to 0. A one-track group
      // keeps -1 and plays index 0.
      CurrentTrack = Random.Range(0, Tracks[CurrentGroup].Length);
    } // if
    playNext();
  }

  private void playNext()
  {
    if(PlayNextCoroutine != null) {
      StopCoroutine(PlayNextCoroutine);
      PlayNextCoroutine = null;
    }
    if(Muffling) return;
    AudioSource.Stop();
    if(Tracks == null || CurrentGroup == "" || !Tracks.ContainsKey(CurrentGroup)) {
      return;
    }
    // The index is incremented, then wrapped, so the group repeats in order.
    if(++CurrentTrack >= Tracks[CurrentGroup].Length) {
      CurrentTrack = 0;
    }
    AudioSource.clip = Tracks[CurrentGroup][CurrentTrack];
    AudioSource.Play();
    updateVolume(1.0f);
    PlayNextCoroutine = StartCoroutine(playNextCoroutine(AudioSource.clip.length));
  }

  public void muffleDown()
  {
    if(PlayNextCoroutine != null) {
      StopCoroutine(PlayNextCoroutine);
      PlayNextCoroutine = null;
    } // if
    MuffleDownCoroutine = StartCoroutine(muffleDownCoroutine());
  }

  public IEnumerator muffleDownCoroutine()
  {
    if(Muffling) yield break;
    Muffling = true;
    float muffle = 1.0f;
    bool finished = false;
    while(!finished) {
      // Starting from 1, the volume reaches 0 in about two thirds of a second.
      muffle -= Time.deltaTime * 1.5f;
      if(muffle <= 0) {
        muffle = 0;
        finished = true;
      } // if
      updateVolume(muffle);
      yield return null;
    } // while
    MuffleDownCoroutine = null;
  }

  public IEnumerator playNextCoroutine(float duration)
  {
    if(Muffling) yield break;
    yield return new WaitForSeconds(duration);
    MuffleDownCoroutine = null;
    playNext();
  }
}
