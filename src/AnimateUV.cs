/*
 * Each frame sets the _MainTex texture offset to UV. The material comes from target's renderer, or
 * from this object's renderer when target is null.
 */
using UnityEngine;

public class AnimateUV : MonoBehaviour {
	
	public GameObject target;
	public Vector2 UV = new Vector2(0.0f, 0.0f);
	
	Material myMaterial;
	
	public bool sharedMaterial=false;
	void Awake () {
		if(target == null) {
			// material gives this renderer its own instance, while sharedMaterial changes the
			// asset for every renderer using it.
			if(!sharedMaterial) {
				myMaterial = gameObject.renderer.material;
			}
			else {
				myMaterial = gameObject.renderer.sharedMaterial;
			}
		}
		else {
			if(!sharedMaterial) {
				myMaterial = target.renderer.material;
			}
			else {
				myMaterial = target.renderer.sharedMaterial;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		myMaterial.SetTextureOffset ("_MainTex", UV);
	}
}
