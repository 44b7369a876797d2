using System.IO;
using UnityEngine;

public class BikeSprite {
	public const float BikeSpriteScale = 0.00675f;
	public Sprite sprite;
	public Vector2 position;
	public float rotation;
	public Vector2 size;
	public Transform spriteTransform;

	public BikeSprite(BikeSkinPart skinPart, 
					  int renderQueue,
					  PlayerBikeNode playerNode = null) {
		string imageName = skinPart.GetImageFile();

		// Takes the head scale into account
		float scaledHeadScale;
		// Big-head mode scales only the head part by 1.5.
		if (EasterEggManager.isBigHead  &&  skinPart.part == BikePart.Head) {
			scaledHeadScale = 1.5f;
		}
		else {
			scaledHeadScale = 1;
		}

		// Notice how one of the next two does not consider scale, but the
		// second does. That is because this var is used on the engine state
		// calculation, and the next is used to position the sprites.
		Vector2 finalScale = new Vector2(BikeSpriteScale * skinPart.scaleX * 
										 skinPart.scale * scaledHeadScale,
										 BikeSpriteScale * skinPart.scaleY *
										 skinPart.scale * scaledHeadScale);

		if (playerNode != null) {
			// With a player node the sprite is reused from it with its size, and colour, decals and
			// sizing are skipped.
			sprite = Sprite.Create(playerNode[skinPart.part].sprite);
			size = playerNode[skinPart.part].size;
		}
		else {
			sprite = Sprite.Create(imageName);

			// sets the renderqueue so it draws ABOVE the gui.
			Material m = this.sprite.renderer.material;
				// A render queue above the GUI draws the part over it.
				m.renderQueue = renderQueue;
			// Here we start modifying the sprite image and decals data
			Texture2D tex = m.mainTexture as Texture2D;

		    // obtain color layers
			BikeSkinPart.ColorOverlay[] cols = skinPart.colors;
			BikeSkinPart.Decal[] decs = skinPart.decals;

			if (tex != null) {
				// If there are color layers and/or decals, overlay it
				if (cols != null || decs != null) {
				    // Start modifying any details on the sprite
				    bool changed = false;
				    // Get mask pixels(if available)
				    Color32[] pix = null;
				    if (cols != null) {
				        // Overlays and decals all write into one shared pixel buffer, so colour
				        // layers are applied before decals and decals in array order.
				        pix = tex.GetPixels32();
				        for (int i = 0; i < cols.Length; i++) {
				            // Color overlay files will be in the format of;
				            // PART_NAME_INDEX,    where index is the layer number as given in the skin configs.
				            string colorMaskFilename = imageName + "_" + i;
				            changed |= Overlay(cols[i], colorMaskFilename, pix);
				        }
				    }

				    if (decs != null) {
				        pix = pix == null ? tex.GetPixels32() : pix;
				        for (int i = 0; i < decs.Length; i++) {
				            string textureFilename = decs[i].GetImageFile();
				            changed |= AlphaBlend(textureFilename, pix);
				        }
				    }

				    // If at least one successful reading happened, we update the texture
				    if (changed) {
				        // A fresh texture is built, not written into the loaded one, which is
				        // likely shared with other sprites of the same image.
				        tex = new Texture2D(tex.width, tex.height, tex.format, tex.mipmapCount > 1);
				        tex.SetPixels32(pix);
				        tex.Apply();
						m.mainTexture = tex;
				    }
				}
			}


			// Editable skins scale the transform; otherwise the mesh is resized, which keeps the
			// transform at unit scale.
			if (DebugSettings.instance.editableBikeSkins) {
				size = finalScale;
				sprite.transform.localScale = new Vector3(finalScale.x,
												                  finalScale.y,
												                  1);
			}
			else {
				size = sprite.size;
				size.x = size.x * finalScale.x;
				size.y = size.y * finalScale.y;

				sprite.size = size;
				sprite.ReMesh();
			}
		}

		// Configure
		sprite.name = skinPart.part.ToString();
		spriteTransform = sprite.transform;
		position = skinPart.position;
		rotation = skinPart.degRotation * Mathf.Deg2Rad;
	}

	private bool Overlay(BikeSkinPart.ColorOverlay overlay, string colorMaskFilename, Color32[] dest) {
	    // Attempts to load the color mask, if found, gets the pixel data, as well as parse the mix color
	    Texture2D texColMask = GameResources.LoadTextureIfExists(colorMaskFilename);

	    // A missing mask file skips that layer, and only loaded files mark the texture as changed.
	    if (texColMask == null)
	        return false;

	    // Get pixel colors
	    Color32[] dsrc = texColMask.GetPixels32();

	    // Update data
	    ColorUtil.Overlay(overlay, dsrc, dest);
	    return true;
	}

    // Blends the result to the dest pixel buffer
	private bool AlphaBlend(string textureFilename, Color32[] dest) {
	    Texture2D texDecal = GameResources.LoadTextureIfExists(textureFilename);

	    if (texDecal == null)
	        return false;

	    Color32[] src = texDecal.GetPixels32();

	    ColorUtil.AlphaBlend(dest, src);
	    return true;
	}
}
