/*
 * Empty MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class 
DLCManager : MonoBehaviour {
    void 
    Start () {
	
    }
    
    void 
    Update () {
	
    }
}
