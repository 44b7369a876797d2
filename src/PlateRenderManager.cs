/*
 * Shares one rendered number-plate texture per plate text among all its users, using a reference
 * count. StartRenderPlateIfNecessary creates a renderer or adds a reference. PollPlate returns the
 * texture once it is rendered and then destroys the renderer object. CannotCareLessAboutPlate
 * drops a reference and frees the renderer and texture at zero, so each start needs one matching
 * release.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlateRenderManager : MonoSingleton<PlateRenderManager> {
	private class Blob {
		public RenderPlate plate;
		public Texture2D texture;
		private int count;

		public Blob(RenderPlate plate) {
			this.plate = plate;
			this.texture = null;
			this.count = 1;
		}
		
		public void IncreaseCount() {
			this.count++;
		}
		
		public int DecreaseCount() {
			return --this.count;
		}
	}

	private Dictionary<string, Blob> blobs = new Dictionary<string, Blob>();
	
	public void StartRenderPlateIfNecessary( string plateText ) {
		if( this.blobs.ContainsKey( plateText ) ) {
			this.blobs[ plateText ].IncreaseCount();
		}
		else {
			var prefab = GameResources.LoadPrefab( "Number Plate Renderer" );
			GameObject plateGo = (GameObject)GameObject.Instantiate( prefab );
			RenderPlate plate = plateGo.GetComponent<RenderPlate>();
			plate.CreateOverlay( plateText, -15.0f, new Vector2() );
			
			this.blobs[ plateText ] = new Blob( plate );
		}
	}
	
	public Texture2D PollPlate( string plateText ) {
		Texture2D texture = null;
		if( this.blobs.ContainsKey( plateText ) ) {
			var blob = this.blobs[ plateText ];
			// Unity's object test also treats a destroyed texture as missing; until
			// GetTextureIfReady returns one, the result is null and the renderer stays alive.
			if( !blob.texture ) {
				blob.texture = (Texture2D)blob.plate.GetTextureIfReady();
				if( blob.texture != null ) {
					GameObject.DestroyImmediate( blob.plate.gameObject );
					blob.plate = null;
				}
			}
			
			texture = blob.texture;
		}

		return texture;
	}
	
	public void CannotCareLessAboutPlate( string plateText ) {
		// Null, empty or unknown texts are ignored.
		if( !string.IsNullOrEmpty( plateText ) ) {
			if( this.blobs.ContainsKey( plateText ) ) {
				var blob = this.blobs[ plateText ];
				if( blob.DecreaseCount() <= 0 ) {
					if( blob.plate != null ) {
						GameObject.Destroy( blob.plate.gameObject );
					}
					if( blob.texture != null ) {
						GameObject.Destroy( blob.texture );
					}
					this.blobs.Remove( plateText );
				}
			}
		}
	}
}
