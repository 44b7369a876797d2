/*
 * Builds one mesh of fence sprites along a track, then draws only the part near the camera.
 * BuildFence walks along the track length, leaves random gaps, and places clusters of four to six
 * posts that follow the track height. Where the ground between posts strays too far from the last
 * post's height, it shortens or drops the cluster, and it adds one textured quad for each pair of
 * neighbouring posts. BuildCullingGrid then maps each 10-unit slice of x to the triangle indices
 * touching it. Once SetCameraViewSize has stored the camera, each Update swaps the mesh's index
 * buffer for the range under the camera's view.
 */
using UnityEngine;
using System.Collections.Generic;

using CameraExtensionMethods;

[RequireComponent (typeof(MeshFilter))]
[RequireComponent (typeof(MeshRenderer))]
public class Fence : MonoBehaviour {
	/// <summary>
	/// Near and Far select the sprite set, scale, height offset, material and render queue in
	/// BuildFence.
	/// </summary>
	public enum Type { Near, Far };
	
	/// <summary>
	/// Width in x of each culling cell; BuildFence also uses it as the shortest gap between
	/// clusters.
	/// </summary>
	private const float cullingGridWidth = 10.0f;
	
	/// <summary>
	/// Kept after building because BuildCullingGrid reads quad edge positions from vertices and
	/// Update copies index ranges out of triangles.
	/// </summary>
	private Vector3[] vertices;
	private Vector2[] uv;
	private int[] triangles;
	/// <summary>
	/// Reusable index buffer for Update; when a range outgrows it, it is reallocated at twice that
	/// range's size so later ranges are more likely to fit.
	/// </summary>
	private int[] visibleTriangles;
	private Mesh mesh;
	private CullingGridCell[] cullingGrid;
	/// <summary>
	/// Inclusive index range last applied to the mesh. Each cell's right index is 6q+5, so the
	/// initial 0 never matches and the first Update always applies a range.
	/// </summary>
	private int cullingFirstIndex = 0;
	private int cullingLastIndex = 0;
	
	private Bounds bounds = new Bounds();
	private Camera camera;
	private float halfCameraWidth = 0;
	
	/// <summary>
	/// Inclusive positions in triangles for the quads that touch one cell; quad q owns indices 6q
	/// to 6q+5.
	/// </summary>
	private struct CullingGridCell {
		public int left;
		public int right;
	}
	
	/// <summary>
	/// Must run before Update, which reads mesh and cullingGrid set here.
	/// </summary>
	public void BuildFence(Type type, UIAtlas atlas, MutableDictionary environmentInfo, Track track, float zPos) {
		float scale = (type == Type.Near ? 0.01f : 0.012f);
		
		float minSpacing = cullingGridWidth;
		float maxSpacing = 30;
		
		int minNumFencePerCluster = 4;
		int maxNumFencePerCluster = 6;
		
		// Largest height difference allowed between the previous post and the next post or the
		// ground between them; beyond it the cluster is cut.
		float distGuaranteeFencing = 4.2f;
		
		float heightFence = (type == Type.Near ? -0.5f : -0.45f);
		
		UISpriteData[] datas = new UISpriteData[3];
		if(type == Type.Near) {
			datas[0] = atlas.GetSprite("mountain_fence_near_01");
			datas[1] = atlas.GetSprite("mountain_fence_near_02");
			datas[2] = atlas.GetSprite("mountain_fence_near_03");
		} else {
			datas[0] = atlas.GetSprite("mountain_fence_back_01");
			datas[1] = atlas.GetSprite("mountain_fence_back_02");
			datas[2] = atlas.GetSprite("mountain_fence_back_03");
		}
		
		float[] widths = new float[datas.Length];
		float[] heights = new float[datas.Length];
		for(int i = 0; i < datas.Length; i++) {
			// Post spacing comes from widths and quad heights from heights, both in world units.
			widths[i] = scale * Platform.GetOriginalTextureSize(datas[i].width);
			heights[i] = scale * Platform.GetOriginalTextureSize(datas[i].height);
		}
		
		Rect[] dataUVs = new Rect[datas.Length];
		for(int i = 0; i < datas.Length; i++) {
			const float uShrink = 1f;
			Rect r = new Rect(datas[i].x, datas[i].y, datas[i].width, datas[i].height);
			// Trims one pixel from each side of the sprite rect before ConvertToTexCoords turns it
			// into 0–1 texture coordinates.
			r.xMin += uShrink;
			r.xMax -= uShrink;
			dataUVs[i] = NGUIMath.ConvertToTexCoords(r, atlas.texture.width, atlas.texture.height);
		}
		
		List<Vector3> verticesList = new List<Vector3>(4 * track.hmap.xsize);
		List<Vector2> uvList = new List<Vector2>(4 * track.hmap.xsize);
		List<int> trianglesList = new List<int>(6 * track.hmap.xsize);
		
		int numFences = 0;
		int cluster = 0;
		
		// Positions of the posts placed so far in the current cluster, sized for the largest
		// cluster.
		Vector3[] poss = new Vector3[maxNumFencePerCluster];
		
		Vector3 pos = new Vector3(0, 0, zPos);
		// Each quad is widened by this much at both ends, so neighbouring quads overlap by 0.002
		// in x.
		float uvNudge = 0.001f;
		
		int currentVertex = 0;
		
		float x = 0.0f; // looks like we use x as distance along the track, and pos.x is the track's value.  confusing.
		int xInt = 0; // the height cache gets faster if we iterate over integers.
		
		// numFences is the post count wanted for the current cluster and cluster is the count
		// placed; both start at 0, so the first pass takes the else branch and opens a gap.
		while (x < track.actualLength) {
			if(cluster < numFences) {
				pos.x = x;
				pos.y = track.GetInterpolatedHeightAt(x) + heightFence;
				poss[cluster] = pos;
				
				// The first post advances x by sprite 0's width, and each later post by sprite 1's
				// width.
				if(cluster == 0) {
					x += widths[0];
					cluster++;
				} else {
					x += widths[1];
					
					float previousClusterPosY = poss[cluster-1].y;
					
					float maxFenceHeightDifference = Mathf.Abs(pos.y - previousClusterPosY);
					
					// iterate one meter at a time to test for valleys
					while (xInt * track.scale.x < x) {
						// compare fence height to road height
						float fenceRoadDifference = Mathf.Abs(track.GetHeightAt(xInt) - previousClusterPosY); 	// use raw height at the cached height
						// Keeps the largest gap between the ground and the previous post at any
						// height sample up to the new post's x.
						if (fenceRoadDifference > maxFenceHeightDifference) {
							maxFenceHeightDifference = fenceRoadDifference;
						}
						++xInt;
					}
					
					// if a fence is too high, don't guarantee a cluster of fences, up to a point
					if(maxFenceHeightDifference > distGuaranteeFencing) {
						// A cluster that already has five or more posts ends at the previous post,
						// and the current post is dropped; e.g. a cut at cluster 5 of 6 gives
						// numFences 5 and four quads. A shorter cluster is discarded, and both
						// counters at 0 send the next pass to a new gap.
						if(cluster > minNumFencePerCluster) {
							numFences = cluster;
						} else {
							cluster = 0;
							numFences = 0;
						}
					}
					else {
						cluster++;
					}
				}
				
				// n posts become n-1 quads: the first uses sprite 0, the last sprite 2 and the
				// rest sprite 1, so 4 posts give sprites 0, 1, 2. After a discard, numFences-1 is
				// -1 and nothing is added.
				if(cluster == numFences) {
					for(int i = 0; i < numFences-1; i++) {
						Vector3 pos0 = poss[i];
						Vector3 pos1 = poss[i+1];
						
						pos0.x -= uvNudge;
						pos1.x += uvNudge;
						
						int dataIndex = 1;
						if(i == 0)
							dataIndex = 0;
						else if(i == numFences-2)
							dataIndex = 2;
						
						// Vertices run bottom-left, top-left, top-right, bottom-right, with
						// triangles (0,1,2) and (0,2,3); BuildCullingGrid relies on this layout of
						// 4 vertices and 6 indices per quad.
						verticesList.Add(pos0);
						verticesList.Add(pos0 + new Vector3(0, heights[dataIndex], 0));
						verticesList.Add(pos1 + new Vector3(0, heights[dataIndex], 0));
						verticesList.Add(pos1);
						
						uvList.Add(new Vector2(dataUVs[dataIndex].xMin, dataUVs[dataIndex].yMin));
						uvList.Add(new Vector2(dataUVs[dataIndex].xMin, dataUVs[dataIndex].yMax));
						uvList.Add(new Vector2(dataUVs[dataIndex].xMax, dataUVs[dataIndex].yMax));
						uvList.Add(new Vector2(dataUVs[dataIndex].xMax, dataUVs[dataIndex].yMin));
						
						trianglesList.Add(currentVertex+0);
						trianglesList.Add(currentVertex+1);
						trianglesList.Add(currentVertex+2);
						trianglesList.Add(currentVertex+0);
						trianglesList.Add(currentVertex+2);
						trianglesList.Add(currentVertex+3);
						
						currentVertex += 4;
					}
				}
			} else {
				// The integer Random.Range excludes its maximum, hence the +1 for 4 to 6 posts;
				// the gap is 10 to 30 units times the device multiplier.
				numFences = Random.Range(minNumFencePerCluster, maxNumFencePerCluster+1);
				cluster = 0;
				x += Random.Range(minSpacing, maxSpacing) * Platform.device.doodadSpacingMultiplier;
				// xInt indexes height samples spaced track.scale.x apart; e.g. x 23.5 with scale 2
				// gives 12, the sample at 24.
				xInt = Mathf.CeilToInt(x / track.scale.x); // start at the next valid height, which is a track sprite intersection.
			}
		}
		
		vertices = verticesList.ToArray();
		uv = uvList.ToArray();
		triangles = trianglesList.ToArray();
		
		verticesList = null;
		uvList = null;
		trianglesList = null;
		
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		// Reading meshFilter.mesh gives this component its own mesh instance to edit.
		mesh = meshFilter.mesh;
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		
		Material m = null;
		if(type == Type.Near) {
			// A new Material copies the loaded one, so setting mainTexture and renderQueue leaves
			// the shared asset unchanged; near (3034) draws after far (2458).
			m = new Material(GameResources.LoadMaterial("Materials/Alpha Blend No Depth Test"));
			m.renderQueue = 3034;
		} else {
			m = new Material(GameResources.LoadMaterial("Materials/Alpha Blend"));
			m.renderQueue = 2458;
		}
		
		m.mainTexture = atlas.texture;
		renderer.material = m;
		
		BuildCullingGrid(track);
		
		bounds.center = new Vector3(0, 0, zPos);
	}
	
	private void BuildCullingGrid(Track track) {
		int numCells = Mathf.CeilToInt(track.actualLength/cullingGridWidth);
		
		cullingGrid = new CullingGridCell[numCells];
		
		int vertex = 0;
		// Despite its name, maxVertex counts quads.
		int maxVertex = vertices.Length / 4;
		
		// vertex carries over from cell to cell, which relies on quads having been added in
		// increasing x.
		for(int i = 0; i < numCells; i++) {
			// Skips ahead while the next quad's right edge (its vertex 3) still lies in an earlier
			// cell, so the left quad may end just before cell i.
			while(vertex+1 < maxVertex) {
				float x = vertices[(vertex+1)*4+3].x;
				int y = (int)(x / cullingGridWidth);
				if(y < i) {
					vertex++;
				} else {
					break;
				}
			}
			
			int leftVertex = vertex;
			
			// Then takes in each following quad whose left edge (vertex 0) is in cell i or an
			// earlier cell.
			while(vertex+1 < maxVertex) {
				float x = vertices[(vertex+1)*4+0].x;
				int y = (int)(x / cullingGridWidth);
				if(y > i) {
					break;
				}
				
				vertex++;
			}
			
			int rightVertex = vertex;
			
			// Example: quads spanning x 0–2, 2–4 and 34–36 give cell 0 indices 0..11 and cell 1
			// indices 6..11.
			cullingGrid[i].left = 6*leftVertex;
			cullingGrid[i].right = 6*rightVertex+5;
		}
		
		// Update re-centres these bounds on the camera's x every frame.
		bounds.size = new Vector3(100, 100, 100);
	}
	
	public void SetCameraViewSize(Camera camera) {
		this.camera = camera;
		
		// The view size is taken at the z distance between the fence and the camera.
		Vector2 viewSize = camera.GetViewSizeAtDistance(this.transform.position.z - camera.transform.position.z);
		
		halfCameraWidth = viewSize.x / 2.0f;
	}
	
	public void Update() {
		bounds.center = new Vector3(camera.transform.position.x, 0, 0);
		mesh.bounds = bounds;
		
		
		// Example: camera x 55 with half width 12 covers cells 4 (43/10) to 6 (67/10).
		int cameraMinCell = (int)((camera.transform.position.x - halfCameraWidth) / cullingGridWidth);
		int cameraMaxCell = (int)((camera.transform.position.x + halfCameraWidth) / cullingGridWidth);
		
		cameraMinCell = Mathf.Clamp(cameraMinCell, 0, cullingGrid.Length-1);
		cameraMaxCell = Mathf.Clamp(cameraMaxCell, 0, cullingGrid.Length-1);
		
		int leftIndex = cullingGrid[cameraMinCell].left;
		int rightIndex = cullingGrid[cameraMaxCell].right;
		
		if(leftIndex != cullingFirstIndex || rightIndex != cullingLastIndex) {
			cullingFirstIndex = leftIndex;
			cullingLastIndex = rightIndex;
			
			// This is a count of indices, a multiple of 6 because ranges span whole quads.
			int numTriangles = rightIndex - leftIndex + 1;
			
			if(visibleTriangles == null || visibleTriangles.Length < numTriangles) {
				visibleTriangles = new int[2 *  numTriangles];
			}
			
			System.Array.Copy(triangles, leftIndex, visibleTriangles, 0, numTriangles);
			
			// Zeroed leftovers form triangles (0,0,0) with no area, so the unused part of the
			// buffer draws nothing.
			for(int i = numTriangles; i < visibleTriangles.Length; i++) {
				visibleTriangles[i] = 0;
			}
			
			mesh.triangles = visibleTriangles;
		}
	}
}
