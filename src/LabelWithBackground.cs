/*
 * Sizes and positions a sprite background behind a label, scaling the label's printed size back to
 * the font's native size and adding the background's border plus the serialized adjustments. The
 * collider is matched to the background, and each frame the layout is redone, or the component is
 * removed once the label text is empty.
 */
using UnityEngine;

public class LabelWithBackground : AnnotationSign
{
	[SerializeField]
	Vector4 adjustments = new Vector4(0f, 0f, 0f, 0f);
	
	[SerializeField]
	UISprite background = null;

	[SerializeField]
	UILabel label = null;

	public string text
	{
		get { return label.text; }
		set
		{
			// Null or empty text destroys only this component, not its game object; because Update
			// reassigns the text every frame, an emptied label ends the component on the next
			// frame.
			if (string.IsNullOrEmpty(value))
			{
				Object.Destroy(this);
			}
			else
			{
				SetText(value);
			}
		}
	}

	void Start()
	{
		SetText(label.text);
	}
	
	void Update()
	{
		text = text;
	}
	
	void SetText(string text)
	{
		// Example: defaultSize 32 and fontSize 16 give a ratio of 2, so a printed size of 100x20
		// becomes 50x10.
		float scaleRatio = (float)label.bitmapFont.defaultSize / (float)label.fontSize;
		Vector2 trueSize = label.printedSize / scaleRatio;
		Vector4 border = background.border;
		
		label.text = text;
		background.transform.position = label.transform.position + (Vector3)(Vector2)adjustments;
		// The x and y of adjustments also offset the background's position; only the z and w sums
		// are added to the size.
		border += adjustments;
		trueSize.x += border.z;
		trueSize.y += border.w;
		background.width = Mathf.RoundToInt(trueSize.x);
		background.height = Mathf.RoundToInt(trueSize.y);
		NGUITools.AddWidgetCollider(gameObject);
		
		BoxCollider[] bcs = GetComponentsInChildren<BoxCollider>(true);
		if (bcs.Length > 0)
		{
			BoxCollider bc = bcs[0];
			// Subtracting this difference from the collider's size leaves exactly the background's
			// width and height in x and y, with z unchanged; e.g. a 120x40 collider over a 100x30
			// background gives adjust (20,10) and a final size of 100x30.
			Vector2 adjust = new Vector2(bc.size.x - background.width, bc.size.y - background.height);
			Vector3 newSize = bc.size;
			newSize.x -= adjust.x;
			newSize.y -= adjust.y;
			bc.size = newSize;
		}
	}

}
