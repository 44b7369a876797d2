/*
 * Scatters box and cylinder meshes along the track in random clusters, each placed as a pair at
 * two depths on either side of the drive area. Every candidate spot is tested against the slope of
 * the track plane at that x and against how far the nearby height points stray from that plane.
 * Placement randomness follows the given seed. Meshes get atlas texture coordinates before
 * placement, and the two depth groups are statically batched at the end.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Drasania;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class TrackBlock : MonoBehaviour {
	/// <summary>
	/// Holds one kind of placeable object: its candidate meshes, the mesh currently chosen, its
	/// scale, its half-width along x, and the limits on slope and flatness.
	/// </summary>
	private class Doodad {
		public Mesh mesh;
		public float maxHeightDiff;
		public float extentX;
		public int extentPoints;
		public Vector3 scale;
		public List<Mesh> meshes = new List<Mesh>();
		public List<Mesh> sponsorMeshes = new List<Mesh>();
		private float minNormalY;
		
		/// <summary>
		/// Stores cos(angle) as sin(90 + angle). For example, 60 degrees gives 0.5 and 5 degrees
		/// about 0.996, so planes whose normal y is not greater than this are too steep.
		/// </summary>
		public float maxAngle { set { minNormalY = Mathf.Sin((90.0f + value)*Mathf.Deg2Rad); } }
		
		public bool IsAngleAllowed(Plane2 plane) {
			return plane.normal.y > minNormalY;
		}
		
		public void AddMesh(Track track, Mesh mesh, float scale, bool sponsor) {
			if(sponsor) {
				this.sponsorMeshes.Add(mesh);
			} else {
				this.meshes.Add(mesh);
			}
			this.scale = new Vector3(scale, scale, scale);
			// Each call overwrites scale, extent and the current mesh with the latest mesh's
			// values. extentPoints is the half-width in columns, rounded up: a 0.7-unit half-width
			// at scale.x 1.8 gives 1.
			extentX = scale * mesh.bounds.extents.x;
			extentPoints = Mathf.CeilToInt(extentX / track.scale.x);
			this.mesh = mesh;
		}
		
		public void SelectRandomMesh(bool useSponsors) {
			if(useSponsors && sponsorMeshes.Count > 0) {
				mesh = sponsorMeshes[UnityEngine.Random.Range(0, sponsorMeshes.Count)];
			} else {
				// meshes must hold at least one entry whenever sponsor meshes are not chosen.
				mesh = meshes[UnityEngine.Random.Range(0, meshes.Count)];
			}
		}
	}

	public static void BuildBlocks(Track track, int seed) {
        var prefab = GameResources.LoadPrefab("Stadium/TrackBlock");
        var boxMesh = GameResources.LoadMesh("Stadium/TrackBlockMesh");
        var cylinderMesh = GameResources.LoadMesh("Stadium/TrackCylinderMesh");

		Doodad[] doodads = new Doodad[2];
		for(int i = 0; i < doodads.Length; i++) {
			doodads[i] = new Doodad();
		}
		float trackShrinkX = 0.75f;
		float clusterChance = 0.5f;
		float winningClusterChance = 0.3f;
		int clusterMin = 1;
		int clusterMax = 3;
		// With the default scale this gives -34 and -1, just inside each edge of the 35-unit drive
		// area.
		float backZ = -track.driveAreaWidth + 1;
		float frontZ = -1;
		int clusterMinMin = 3;
		int clusterMinMax = 12;
		
		//options the generator can consider
		//sadly, cylinders don't follow track surfaces
		doodads[1].maxHeightDiff = 0.85f;
		doodads[1].maxAngle = 60;
		doodads[0].maxHeightDiff = 0.1f;
		doodads[0].maxAngle = 5f;
		//sponsor theme
        var atlas = GameResources.LoadAtlas("Atlases/stadium");
		atlas.SetTextureQuality();
		//vertical stripes
		Mesh blueBox = GameObject.Instantiate(boxMesh) as Mesh;
		Mesh redBox = GameObject.Instantiate(boxMesh) as Mesh;
		Mesh blueCylinder = GameObject.Instantiate(cylinderMesh) as Mesh;
		SetAtlasTexCoords(blueBox, "box_blue", atlas);
		SetAtlasTexCoords(redBox, "box_red", atlas);
		SetAtlasTexCoords(blueCylinder, "cylinder_blue", atlas);
		doodads[1].AddMesh(track, blueBox, 0.7f, false);
		doodads[1].AddMesh(track, redBox, 0.7f, false);
		doodads[0].AddMesh(track, blueCylinder, 0.8f, false);
		// The stripe variation draws use a clock seed. The given seed is restored before any
		// placement draw, so layout repeats for the same seed.
		UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
		String stripes = null;
		int stripesBoxVariations = 0;
		int stripesCylinderVariations = 0;
		stripes = null;
		stripesBoxVariations = 1;
		stripesCylinderVariations = 1;
		if(stripes != null) {
			if(stripesBoxVariations > 0) {
				Mesh mesh = GameObject.Instantiate(boxMesh) as Mesh;
				int variation = 1 + UnityEngine.Random.Range(0, stripesBoxVariations);
				SetAtlasTexCoords(mesh, stripes + "_box_v" + variation, atlas);
				doodads[1].AddMesh(track, mesh, 0.7f, true);
			}
			if(stripesCylinderVariations > 0) {
				Mesh mesh = GameObject.Instantiate(cylinderMesh) as Mesh;
				int variation = 1 + UnityEngine.Random.Range(0, stripesCylinderVariations);
				SetAtlasTexCoords(mesh, stripes + "_cylinder_v" + variation, atlas);
				doodads[0].AddMesh(track, mesh, 0.8f, true);
			}
		}
		UnityEngine.Random.seed = seed;
		
		Plane2 plane = new Plane2();
		Vector2 point = new Vector2();
		Vector2 normal = new Vector2();
		Vector2 flat = new Vector2();
		TrackBlock top = null, bottom = null;

		GameObject topRoot = new GameObject("BatchRoot Near");
		topRoot.transform.parent = track.transform;
		topRoot.transform.localScale = Vector3.one;

		GameObject bottomRoot = new GameObject("BatchRoot Far");
		bottomRoot.transform.parent = track.transform;
		bottomRoot.transform.localScale = Vector3.one;

		List<GameObject> topBlocks = new List<GameObject>();
		List<GameObject> bottomBlocks = new List<GameObject>();

		Material topMaterial = (prefab as GameObject).renderer.sharedMaterial;
		topMaterial.renderQueue = 3035;
		topMaterial.mainTexture = atlas.texture;
		// The second material copies the first and shares its atlas texture; the two differ in
		// render queue.
		Material bottomMaterial = new Material(topMaterial);
		bottomMaterial.renderQueue = 2457;
		bottomMaterial.mainTexture = atlas.texture;
		for(int i = 0; i < doodads.Length; i++) {
			doodads[i].SelectRandomMesh(true);
		}
		// The first cluster has 7 or 8 blocks, because the upper bound of the integer Range is
		// exclusive. x is the left edge of the next free space.
		int currentCluster = UnityEngine.Random.Range(7, 9);
		int remainingCluster = currentCluster;
		float x = 10;
		while(x < track.actualLength) {
			if(remainingCluster > 0) {
				bool placed = false;
				for(int i = 0; i < doodads.Length; i++) {
					if(i == 0) { //cylinder doodad
						// Cylinders go only at chosen slots. In clusters of 7 or more these are
						// the first, middle and last slots: 8 gives remaining counts 8, 4 and 1.
						// In clusters of 5 or 6 they are the first and last slots, and smaller
						// clusters have none. Even then a cylinder is used only with probability
						// 0.3; otherwise the box doodad is tried.
						if(currentCluster >= 7) { //as opposed to 5
							if(remainingCluster != currentCluster && remainingCluster != (currentCluster+1)/2 && remainingCluster != 1) { //100%, 50%, "victory lap"
								continue;
							}
						} else if(currentCluster >= 5) {
							if(remainingCluster != currentCluster && remainingCluster != 1) { //100% "victory lap"
								continue;
							}
						} else {
							continue;
						}
						if(UnityEngine.Random.value > winningClusterChance) {
							continue;
						}
					}
					// A candidate is centred one half-width past x so that its left edge touches
					// x.
					point.x = x + doodads[i].extentX;

					if(point.x > track.actualLength)
						break;
					point.y = track.GetInterpolatedHeightAt(point.x);
					plane = track.GetPlaneAt(point.x);
					if(!doodads[i].IsAngleAllowed(plane)) {
						continue;
					}
					// Every height point within the doodad's half-width of the centre must lie
					// within maxHeightDiff of the centre plane. The first point that fails rejects
					// the doodad.
					int minIndex = Mathf.RoundToInt(point.x / track.scale.x) - doodads[i].extentPoints;
					int maxIndex = minIndex + 2 * doodads[i].extentPoints;
					float maxHeightDiffFound = 0.0f;
					bool reject = false;
					for(int j = minIndex; j <= maxIndex; j++) {
						if(j < 0 || j >= track.hmap.xsize) {
							continue;
						}
						track.GetPointAt(j, out flat);
						float diff = Mathf.Abs(plane.Distance(flat));
						if(diff > maxHeightDiffFound) {
							maxHeightDiffFound = diff;
							if(diff > doodads[i].maxHeightDiff) {
								reject = true;
								break;
							}
						}
					}
					if(reject) {
						continue;
					}
					// The segment's tangent, which is the normal turned a quarter turn, sets the
					// rotation, so blocks lean with the slope.
					normal.Set(plane.normal.y, -plane.normal.x);
					Quaternion axis = normal.ToRotation();
					top = Create(prefab, ref doodads[i], new Vector3(point.x, point.y, backZ), axis, topRoot, atlas);
					bottom = Create(prefab, ref doodads[i], new Vector3(point.x, point.y, frontZ), axis, bottomRoot, atlas);
						top.renderer.sharedMaterial = topMaterial;
						bottom.renderer.sharedMaterial = bottomMaterial;
					// The next block starts at this block's right edge plus the 0.75 gap added
					// below.
					x = point.x + doodads[i].extentX;
					placed = true;
					break;
				}
				if(placed) {
					x += trackShrinkX;
					remainingCluster--;
					topBlocks.Add(top.gameObject);
					bottomBlocks.Add(bottom.gameObject);
				} else {
					// When a cluster stops after only its first block, that lone pair is removed
					// with probability 0.5. top and bottom still refer to it at this point.
					if(remainingCluster == currentCluster-1 && UnityEngine.Random.value > clusterChance) {
						GameObject.DestroyImmediate(top.gameObject);
						GameObject.DestroyImmediate(bottom.gameObject);
					}
					remainingCluster = 0;
				}
			} else {
				// Sponsor meshes are preferred for clusters that start between 20 units before and
				// 80 units after the finish line.
				bool useSponsors = (x > track.finishLinePosition-20 && x < track.finishLinePosition+80);
				for(int i = 0; i < doodads.Length; i++) {
					doodads[i].SelectRandomMesh(useSponsors);
				}
				currentCluster = UnityEngine.Random.Range(clusterMinMin, clusterMinMax + 1);
				remainingCluster = currentCluster;
				// The gap between clusters is 1 to 3 box widths. Example: a half-width of 0.7 and
				// a draw of 2 give 2.8 + 0.75 = 3.55.
				x += UnityEngine.Random.Range(clusterMin, clusterMax + 1) * 2 * doodads[1].extentX + trackShrinkX; // ... arbitrary
			}
		}
		
		// Merges the static children under each root into batches.
		StaticBatchingUtility.Combine(topRoot);
		StaticBatchingUtility.Combine(bottomRoot);
	}

	private static void SetAtlasTexCoords(Mesh mesh, string texture, UIAtlas atlas) {
	    UISpriteData sprite = atlas.GetSprite(texture);
        Rect region = new Rect(sprite.x, sprite.y, sprite.width, sprite.height);
		// Each UV in 0..1 is mapped into the sprite's rectangle on the atlas.
		region = NGUIMath.ConvertToTexCoords(region, atlas.texture.width, atlas.texture.height);
		Vector2[] uvs = mesh.uv;
		for(int u = 0; u < uvs.Length; u++) {
			Vector2 uv = uvs[u];
			uv.x = region.x + uv.x * region.width;
			uv.y = region.y + uv.y * region.height;
			uvs[u] = uv;
		}
		mesh.uv = uvs;
	}

	private static TrackBlock Create(UnityEngine.Object prefab, ref Doodad doodad, Vector3 pos, Quaternion rot, GameObject root, UIAtlas atlas) {
		GameObject store = (GameObject)GameObject.Instantiate(prefab);
		store.name = prefab.name;
		MeshFilter filter = store.GetComponent<MeshFilter>();
		filter.mesh = doodad.mesh;
		TrackBlock result = store.GetComponent<TrackBlock>();
		Transform trans = result.transform;
		trans.parent = root.transform;
		trans.localPosition = pos;
		trans.localRotation = rot;
		trans.localScale = doodad.scale;
		// Marked static so StaticBatchingUtility.Combine can include the new block.
		store.isStatic = true;
		return result;
	}
}
