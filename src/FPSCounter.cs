/*
 * Start destroys this component's game object, because the flag always ends as false.
 */
using UnityEngine;

[RequireComponent( typeof( GUIText ))]
public class FPSCounter : MonoBehaviour
{
	public float updateInterval = 0.5f;

	void Start() {

        bool enableFPS = true;
        enableFPS= false;

		if (!enableFPS) {
			Destroy (this.gameObject);
		}
	}
}
