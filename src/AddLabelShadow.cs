/*
 * Gives a UILabel a black drop shadow. Start creates a child label with shadowFont, shifted by
 * offset, and copies the source label's size, layout and text once. The shadow sits one depth
 * below the source so it draws behind it. After that only the text is copied each frame, so later
 * changes to size or layout don't reach the shadow.
 */
using UnityEngine;

public class AddLabelShadow : MonoBehaviour {
	public Font shadowFont;
	public Vector3 offset = new Vector3(2.5f, -2.5f, 0.0f);
	
	private UILabel uiLabel;
	private UILabel shadowLabel;
	
	// Use this for initialization
	void Start () {
		uiLabel = gameObject.GetComponent<UILabel>();
		if(!shadowLabel) {
			CreateShadow();
		}
		UpdateShadow();	
	}
	
	// Update is called once per frame
	void Update () {
		shadowLabel.text = uiLabel.text;
	}
	
	void CreateShadow() {
		GameObject obj = new GameObject();
		shadowLabel = obj.AddComponent<UILabel>();
		shadowLabel.trueTypeFont = shadowFont;
		shadowLabel.name = uiLabel.name + "_Shadow";
		shadowLabel.gameObject.layer = uiLabel.gameObject.layer;
		shadowLabel.rawPivot = uiLabel.rawPivot;
		// It is parented to this object with an identity local transform, so it follows the label
		// and sits exactly offset from it.
		shadowLabel.transform.parent = this.gameObject.transform;
		shadowLabel.transform.localScale = Vector3.one;
		shadowLabel.transform.localPosition = Vector3.zero;
		shadowLabel.transform.localRotation = Quaternion.identity;
		shadowLabel.transform.localPosition += offset;
	}
	void UpdateShadow() {
		if(uiLabel && shadowLabel) {
			shadowLabel.fontSize = uiLabel.fontSize;
			shadowLabel.alignment = uiLabel.alignment;
			shadowLabel.maxLineCount = uiLabel.maxLineCount;
			shadowLabel.height = uiLabel.height;
			shadowLabel.width = uiLabel.width;
			shadowLabel.text = uiLabel.text;
			shadowLabel.pivot = uiLabel.pivot;
			shadowLabel.depth = uiLabel.depth - 1;
			shadowLabel.color = Color.black;
		}
		else {
			Debug.Log("AddLabelShadow couldn't find UILabels: " + this.gameObject.name);
		}
	}
}
