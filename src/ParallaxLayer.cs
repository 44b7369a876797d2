/*
 * Builds up to three scrolling background layers from an environment description and moves them
 * every frame so each one trails the camera at its own speed. Setup reads the background colour,
 * the track's lowest point and per-layer settings. It assembles each layer's grid of sprite pieces
 * into a chunk, then repeats that chunk enough times to span the camera's view width plus one.
 * Update needs Setup to have run first, since it reads the camera stored there. Each frame it
 * turns the camera position into a layer offset, rotates the chunk list when the camera crosses a
 * chunk boundary, and lays the chunks side by side.
 */
using CameraExtensionMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ParallaxLayer : MonoBehaviour {

	private const int MaxParallaxLayers = 3;

    /// <summary>
    /// Wraps a new, empty GameObject with the given name; the transform property is a shortcut to
    /// that object's transform.
    /// </summary>
    public class BackgroundChunk {
		public GameObject gameObject;
		
		public BackgroundChunk( string name ) {
			this.gameObject = new GameObject( name );
		}
		
		public Transform transform {
			get { 
				return this.gameObject.transform;
			}
		}
	}
	/// <summary>
	/// Per-layer state shared between Setup and Update: backgroundWidth drives wrapping, invSpeed
	/// and trackLowestYOffset drive the offset, and slot keeps the chunk index from the previous
	/// frame so Update can tell how far the camera moved.
	/// </summary>
	public class BackgroundLayer {
		public float backgroundWidth;
		public float backgroundHeight;
		public float trackLowestYOffset;
		public Vector2 invSpeed;
		public int slot;
		public List<BackgroundChunk> backgrounds = new List<BackgroundChunk>();
	}

	private List<BackgroundLayer> layers = new List<BackgroundLayer>();
	/// <summary>
	/// One authored x/y offset per built layer, appended in the same iteration as its layer; Update
	/// reads it by that layer's index.
	/// </summary>
	[SerializeField] private List<Vector2> layerPositions = new List<Vector2>();
	
	private BikeCamera bikeCamera;
	private float trackLowestYOffset;
	
	private void Start() {
	}
	
	public void Setup( MutableDictionary environmentInfo, BikeCamera bikeCamera, Track track ) {
        Debug.Log("Loading parallax.");
		this.bikeCamera = bikeCamera;
		this.bikeCamera.camera.backgroundColor = ColorUtil.HexToColor( (string)environmentInfo["backgroundColor"] );
		
		float lowestY = track.FindLowestY();
		
        const float layerZ = 0.0f;
        float cameraZ = bikeCamera.transform.position.z;
        float distanceToLayer = layerZ - cameraZ;
        this.transform.position = new Vector3( 0.0f, 0.0f, layerZ );
        Vector2 viewSizeAtLayer = bikeCamera.camera.GetViewSizeAtDistance( distanceToLayer );


        var environment = (string)environmentInfo["environment"];
		var layers = (MutableDictionary)environmentInfo["layers"];
		// Layers are looked up as "layer0" to "layer2"; a missing key skips that index, so fewer
		// than three layers may be built and list positions need not equal layerIndex.
		for (int layerIndex = 0; layerIndex < MaxParallaxLayers; layerIndex++) {
			var layerInfo = (MutableDictionary)layers["layer" + layerIndex];
			if (layerInfo == null) {
				continue;
			}
			
			var layer = new BackgroundLayer();
			this.layers.Add(layer);
			
			
			string filename = (string)layerInfo["image"];
			int cols = Mathf.Max((int)layerInfo["cols"], 1);
			int rows = Mathf.Max((int)layerInfo["rows"], 1);
			
			Vector2 offset = new Vector2();
			offset.x = (float)layerInfo["x"];
			offset.y = (float)layerInfo["y"];
			
			float scale = (float)layerInfo["scale"];
			
			Vector2 speed = new Vector2();
			
			speed.x = (float)layerInfo["speed"]["x"];
			speed.y = (float)layerInfo["speed"]["y"];
			
			// A speed of 1 leaves the layer fixed in the world and 0 makes it move with the
			// camera; storing 1 - speed lets Update multiply the camera position directly.
			layer.invSpeed.x = 1.0f - speed.x;
			layer.invSpeed.y = 1.0f - speed.y;
			// The track's lowest y scaled by the vertical speed; Update adds it to the layer's y
			// offset.
			layer.trackLowestYOffset = lowestY * speed.y;
			
			float layerZDistance = layerZ - cameraZ;
            float zoomFactor = layerZDistance/distanceToLayer;

            layerPositions.Add(offset);
			
			scale *= zoomFactor;

            int extraLayerSetIndex = 0;
            // Builds one complete chunk per pass; the condition at the end repeats it 1 +
            // ceil(viewWidth / chunkWidth) times, e.g. a view 20 wide over a chunk 8 wide gives 1
            // + 3 = 4 chunks.
            do {
                var background = new BackgroundChunk("layer"+layerIndex);
                background.transform.parent = transform;
                // Each layer index sits 2 units further back in z: layer 0 at 2, layer 1 at 4,
                // layer 2 at 6.
                background.transform.position += new Vector3(0, 0, 2 + layerIndex * 2);
                layer.backgrounds.Add(background);

                float width = 0;
                float height = 0;
                float firstWidth = 0;
                float firstHeight = 0;
                // Columns are placed left to right at the running width, which advances by each
                // column's first-row piece width; rows in a column are stacked through the mesh
                // offset height2, not the transform.
                for (int i = 0; i < cols; ++i) {
                    float height2 = 0;
                    for (int j = 0; j < rows; ++j) {
                        GameRenderQueue renderQueue = GameRenderQueue.Geometry;

                        // Piece files are named image_col_row under Backgrounds/<environment>/,
                        // e.g. column 1 row 0 of "hills" gives "hills_1_0".
                        string imageFilename = filename + "_" + i + "_" + j;
                        imageFilename = "Backgrounds/" + environment + "/" + imageFilename;

                        string materialPath = null;
                        var parts = layerInfo["parts"];
                        // Optional per-piece settings are keyed "col row", such as "1 0"; without
                        // an entry the piece is alpha-blended and keeps its own size.
                        MutableDictionary partInfo = (MutableDictionary)parts[i + " " + j];
                        bool useAlpha = true;
                        int? height3 = null;
                        int? width2 = null;
                        if (partInfo != null) {
                            useAlpha = (bool)partInfo["alpha"].WithDefault(false);
                            height3 = (int?)partInfo["height"];
                            width2 = (int?)partInfo["width"];
                        }
                        // Alpha-blended and opaque pieces use different materials and separate
                        // render queues per layer index; the default branch covers index 2.
                        if (useAlpha) {
                            materialPath = "Materials/Alpha Blend";
                            switch (layerIndex) {
                                case 0: {
                                    renderQueue = GameRenderQueue.BackgroundLayer0;
                                    break;
                                }
                                case 1: {
                                    renderQueue = GameRenderQueue.BackgroundLayer1;
                                    break;
                                }
                                default: {
                                    renderQueue = GameRenderQueue.BackgroundLayer2;
                                    break;
                                }
                            }
                        }
                        else {
                            materialPath = "Materials/Textured";
                            switch (layerIndex) {
                                case 0: {
                                    renderQueue = GameRenderQueue.BackgroundLayer0_Opaque;
                                    break;
                                }
                                case 1: {
                                    renderQueue = GameRenderQueue.BackgroundLayer1_Opaque;
                                    break;
                                }
                                default: {
                                    renderQueue = GameRenderQueue.BackgroundLayer2_Opaque;
                                    break;
                                }
                            }
                        }
                        var piece = Sprite.Create(imageFilename, imageFilename, materialPath);
                        piece.anchorPoint = Vector2.zero;
                        piece.transform.parent = background.transform;
                        piece.transform.localPosition = new Vector3(width, 0, 0);
                        piece.transform.localScale = Vector3.one;

                        if (width2 != null) {
                            piece.size = new Vector2((float)width2, piece.size.y);
                        }
                        if (height3 != null) {
                            piece.size = new Vector2(piece.size.x, (float)height3);
                        }
                        piece.size *= scale;

                        piece.renderer.material.renderQueue = (int)renderQueue;

                        // If an SVG of the same name exists under the content data path, its mesh
                        // replaces the sprite's, scaled uniformly and shifted up by the height of
                        // the rows already placed in this column.
                        var data = SVGHandler.Load(Paths.AppContentDataPath + "/" + imageFilename + ".svg", piece.anchorPoint);
                        if (data != null) {
                            data.TransformMesh(new Vector2(scale, scale), new Vector2(0, height2));
                            piece.mesh = data.mesh;
                        }
                        height2 += piece.size.y;

                        if (j == 0) {
                            firstWidth = piece.size.x;
                            firstHeight = piece.size.y;
                        }
                        if (height < height2 + piece.size.y) {
                            height = height2 + piece.size.y;
                        }
                    }
                    width += firstWidth;
                }

                layer.backgroundWidth = width;
                layer.backgroundHeight = height;

                // Only "cameraflash" effects are created, sized from the first row's piece; other
                // types and null entries are ignored, and each chunk gets its own effect objects.
                MutableDictionary.Array effects = (MutableDictionary.Array)layerInfo["effects"];
                if (effects != null) {
                    for (int i = 0; i < effects.Count; i++) {
                        MutableDictionary effect = (MutableDictionary)effects[i];
                        if (effect != null) {
                            string effectName = (string)effect["type"];

                            switch (effectName) {
                                case "cameraflash": {
                                    CameraFlashEffect.Create(effect, background.transform, firstWidth, firstHeight, scale);
                                    break;
                                }
                            }
                        }
                    }
                }
                extraLayerSetIndex++;
            } while (extraLayerSetIndex < 1 + Mathf.CeilToInt(viewSizeAtLayer.x / layer.backgroundWidth)); //of repeating background
		}
	}
	
	private void Update() {
		float cameraX = this.bikeCamera.positionWithoutZoom.x;
		float cameraY = this.bikeCamera.positionWithoutZoom.y;

		for (int j = 0; j < this.layers.Count; ++j) {
			var layer = this.layers[j];
			// Example: speed.x 0.25 gives invSpeed 0.75, so at cameraX 100 offsetX is 75 plus the
			// authored offset, and the layer has moved 25 units less than the camera.
			float offsetX = cameraX * layer.invSpeed.x + this.layerPositions[j].x;
			float offsetY = cameraY * layer.invSpeed.y + this.layerPositions[j].y + layer.trackLowestYOffset;
			// The half-slot shift for an even chunk count keeps the camera inside the middle of
			// the row of chunks, as the odd-count layout already does.
			float intOffset = layer.backgrounds.Count % 2 == 0 ? 0.5f : 0;
			int slot = Mathf.FloorToInt(intOffset + ((cameraX - offsetX) / layer.backgroundWidth));
			// A positive difference means the camera moved left by that many chunks, and each step
			// moves the last chunk to the front; a negative one moves the first to the back, so
			// chunks still in range keep their world slot.
			int slotDifference = layer.slot - slot;
			if (slotDifference != 0) {
				for (int i = 0; i < Mathf.Abs(slotDifference); ++i) {
					int first = slotDifference > 0 ? layer.backgrounds.Count - 1 : 0;
					int second = slotDifference > 0 ? 0 : layer.backgrounds.Count - 1;
					var background = layer.backgrounds[first];
					layer.backgrounds.RemoveAt(first);
					layer.backgrounds.Insert(second, background);
				}
			}

			layer.slot = slot;
			for (int i = 0; i < layer.backgrounds.Count; ++i) {
				// Chunks are laid out around the current slot, e.g. 4 chunks at slot 5 occupy
				// slots 3 to 6; z stays as set in Setup.
				int loopSlot = slot - layer.backgrounds.Count / 2 + i;
				var background = layer.backgrounds[i];

				background.transform.localPosition = new Vector3(offsetX + loopSlot * layer.backgroundWidth, offsetY, background.transform.localPosition.z);
			}
		}
	}
}
