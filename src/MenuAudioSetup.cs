using UnityEngine;

/// <summary>
/// Any menu scene carrying this silences race sounds once on start; nothing here unmutes them.
/// </summary>
class MenuAudioSetup : MonoBehaviour {
  // Use this for initialization.
  void Start () {
    GameSoundManager.instance.muteRaceSounds = true;
  }
}
