using UnityEngine;

/// <summary>
/// This component currently does nothing; Start is empty.
/// </summary>
public class MaintainSize : MonoBehaviour {
  
  // Use this for initialization
  void Start () {

  }
}
