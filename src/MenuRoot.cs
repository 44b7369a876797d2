/*
 * Sets the UIRoot's manual height from the platform menu height at start.
 */
using UnityEngine;

[RequireComponent(typeof(UIRoot))]
public class MenuRoot : MonoBehaviour {
	void Start() {
		var uiRoot = gameObject.GetComponent<UIRoot>();
		uiRoot.manualHeight = Platform.CalcMenuHeight();
	}
}
