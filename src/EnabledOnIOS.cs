using UnityEngine;

public class EnabledOnIOS : MonoBehaviour {
    /// <summary>
    /// Deactivates its object once, at Start, on every platform but iOS.
    /// </summary>
    private void Start() {
        if (gameObject != null && Application.platform != RuntimePlatform.IPhonePlayer) {
            gameObject.SetActive(false);
        }
    }
}
