using UnityEngine;

public class EnabledOnIOS : MonoBehaviour {
    /// <summary>
    /// Deactivates its object once, at Start, with no platform check.
    /// </summary>
    private void Start() {
        if (gameObject != null) {
            gameObject.SetActive(false);
        }
    }
}
