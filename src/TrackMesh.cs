/*
 * Renders a track surface as a mesh built from the heightmap: each column gives two vertices, one
 * at z = -driveAreaWidth and one at z = 0, both at the column's height, and each is joined to the
 * next column by two triangles. LoadFile sets the material texture and tiling, builds the vertex,
 * UV, colour and index arrays, then ReMesh uploads them and softens the normals on steep slopes.
 * Each LateUpdate then culls by copying only the index range around the camera into a reused
 * buffer and handing it to the mesh, skipping the copy while the aligned offset and strip count
 * stay the same.
 */
using System;
using UnityEngine;
using CameraExtensionMethods;
using Object = UnityEngine.Object;

[RequireComponent(typeof(MeshFilter))]
public class TrackMesh : Track
{
	private const int startupSize = 200;
	
	private const int growExtraTriangles = 16;
	
	private Mesh mesh;
	
	private bool dirty;
	
	public Camera camera;
	
	private int numberOfStripsForCamera;
	
	/// <summary>
	/// Reused between culling passes and reallocated only when too small; it starts with
	/// startupSize × 3 = 600 entries.
	/// </summary>
	private int[] visibleTriangleIndices = new int [startupSize * 3];

	/// <summary>
	/// Serves both as the alignment step of the strip offset and as the number of extra strips kept
	/// beyond the camera view; zero would make the modulo in UpdateCulling throw.
	/// </summary>
	[SerializeField]
	private int sideBufferSize = 5;
	
	/// <summary>
	/// Both start at -1 so the first UpdateCulling sees a change, since any positive view width
	/// gives a strip count of at least 1.
	/// </summary>
	private int lastStripOffset = -1;
	
	private int lastNumberOfStripsForCamera = -1;
	
	public TrackMesh()
	{
	}
	
	/// <summary>
	/// Caches the filter's mesh and falls back to the main camera; UpdateCulling reads both on
	/// every LateUpdate.
	/// </summary>
	private void Start()
	{
		if (mesh == null) {
			MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
			mesh = meshFilter.mesh;
		}
		
		if (camera == null) {
			camera = Camera.main;
		}
	}
	
	private void UpdateCulling()
	{
		var cameraPosition = camera.transform.position;
		var cameraViewSize = camera.GetViewSizeAtDistance(transform.position.z - cameraPosition.z);
		// A view 23.5 units wide with scale.x 0.5 gives ceil(47) = 47 strips.
		numberOfStripsForCamera = Mathf.CeilToInt(cameraViewSize.x / scale.x);
		
		int stripOffset = (int)(cameraPosition.x / scale.x - numberOfStripsForCamera) / 2;
		
		// Align the strip offset to sideBufferSize
		stripOffset -= stripOffset % sideBufferSize;
		
		// The offset was rounded toward zero to a multiple of sideBufferSize (with 5, 23 becomes
		// 20 and -7 becomes -5), so small camera moves leave it unchanged and this test skips the
		// copy.
		bool dirty = stripOffset != lastStripOffset || numberOfStripsForCamera != lastNumberOfStripsForCamera;
		
		if (dirty) {
			int verticesPerStrip = 2; // 2
			int indicesPerStrip = verticesPerStrip * 2 * 3; // 12
			// Caps the strip count at the whole track so the copy length never exceeds
			// driveAreaIndices.
			int newNumberOfStrips = Mathf.Min(numberOfStripsForCamera + sideBufferSize, driveAreaIndices.Length / indicesPerStrip);
			int indicesForVisibleAreaOfTrack = newNumberOfStrips * indicesPerStrip;
			int indicesInTrack = driveAreaIndices.Length;
			
			// Clamps the first copied strip so the copy never reads past driveAreaIndices. With
			// 100 strips in the track and 45 needed, the offset stays within 0..55; a track
			// shorter than the visible area limits the strip count to the track, giving 0.
			int copyOffset = Mathf.Min(Mathf.Max(0, stripOffset), indicesInTrack / indicesPerStrip - newNumberOfStrips);
			
			// Grows with 48 spare entries; a buffer that is already large enough is kept as it is.
			if (visibleTriangleIndices == null || visibleTriangleIndices.Length < indicesForVisibleAreaOfTrack) {
				visibleTriangleIndices = new int[indicesForVisibleAreaOfTrack + 16 * 3];
			}
			
			Array.Copy(driveAreaIndices, copyOffset * indicesPerStrip, visibleTriangleIndices, 0, indicesForVisibleAreaOfTrack);
			
			mesh.triangles = visibleTriangleIndices;
			
			lastStripOffset = stripOffset;
			lastNumberOfStripsForCamera = numberOfStripsForCamera;
		}
	}
	
	/// <summary>
	/// Runs after the frame's Update calls, so culling reads the camera position for this frame.
	/// </summary>
	private void LateUpdate()
	{
		if (dirty) {
			ReMesh();
		}
		
		UpdateCulling();
	}
	
	private void ReMesh()
	{
		if (mesh == null) {
			MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
			mesh = meshFilter.mesh;
		}
		
		// Clearing first lets the new vertex array be assigned even when the old triangles
		// reference more vertices than it holds.
		mesh.Clear();
		
		mesh.vertices = driveAreaVertices;
		mesh.colors = driveAreaColors;
		mesh.uv = driveAreaTexCoords;
		mesh.triangles = driveAreaIndices;
		// Set after the triangles, because assigning triangles recalculates the bounds; this keeps
		// the bounds built from the heightmap extremes.
		mesh.bounds = driveAreaBounds;
		
		// Normals must exist before SoftenNormalsInHills reads and rewrites them.
		mesh.RecalculateNormals();
		SoftenNormalsInHills(mesh);
	}
	
	/// <summary>
	/// Smothens lighting effect in up hills. Equations based on trigonometry.
	/// </summary>
	private void SoftenNormalsInHills(Mesh mesh)
	{
		Vector3[] normals = mesh.normals;
		float _threshold = -0.3f;
		float _limit     = 0.1f;
		
		// Normals with x below -0.3 are pulled toward -0.3 by a factor of 0.1, and y is recomputed
		// so the x/y pair has unit length, with z left as is: x -0.8 becomes -0.35 and y becomes
		// sqrt(1 - 0.1225) ≈ 0.937.
		for (int i = 0; i < normals.Length; i++) {
			if (normals[i].x < _threshold) {
				normals[i].x = _threshold + (normals[i].x - _threshold) * _limit;
				normals[i].y = Mathf.Sqrt(1.0f - normals[i].x * normals[i].x);
			}
		}
		
		mesh.normals = normals;
	}
	
	public override void LoadFile(MutableDictionary environmentInfo, TrackData data, int laps, bool endlessMode)
	{
		// Base loading runs before hmap and padding are read below.
		base.LoadFile(environmentInfo, data, laps, endlessMode);
		
		Vector2 smudgeScale, trackTextureScale, trackTextureOffset;
		smudgeScale = new Vector2((float)environmentInfo["smudgeScaleX"], (float)environmentInfo["smudgeScaleY"]);
		trackTextureScale = new Vector2((float)environmentInfo["trackTextureScaleX"], (float)environmentInfo["trackTextureScaleY"]);
		trackTextureOffset = new Vector2((float)environmentInfo["trackTextureOffsetX"], (float)environmentInfo["trackTextureOffsetY"]);

		// Fallback used by editors and other code that doesn't create a proper envinfo
		if (smudgeScale.x <= 0 && !environmentInfo.HasKey("trackTextureScaleX")) {
			smudgeScale.x = 1;
		}
		if (smudgeScale.y <= 0 && !environmentInfo.HasKey("trackTextureScaleY")) {
			smudgeScale.y = 1;
		}
		if (trackTextureScale.x <= 0 && !environmentInfo.HasKey("trackTextureScaleX")) {
			trackTextureScale.x = 1;
		}
		if (trackTextureScale.y <= 0 && !environmentInfo.HasKey("trackTextureScaleY")) {
			trackTextureScale.y = 1;
		}

		// Make sure the texture on endless tracks tile in a natural way
		if (endlessMode) {
			// Rounds the repeat count over the padded length to a whole number so the texture ends
			// where it starts: padded 100 and scale 0.123 give 12.3 + 0.5 → 12 repeats, so the
			// scale becomes 0.12.
			var padded = hmap.xsize - 1 + padding;
			var wholeRepeats = (int)(padded * trackTextureScale.x + 0.5);
			var smudgeRepeats = (int)(padded * smudgeScale.x + 0.5);
			trackTextureScale.x = wholeRepeats / (float)padded;
			smudgeScale.x = smudgeRepeats / (float)padded;
		}
		
		Texture2D texture = GameResources.LoadTexture("Track");
		
		// Repeat wrapping is needed because the UV x coordinate runs from 0 up to the column
		// count.
		texture.wrapMode = TextureWrapMode.Repeat;
		
		renderer.material.mainTexture = texture;
		renderer.material.mainTextureScale = trackTextureScale;
		renderer.material.mainTextureOffset = trackTextureOffset;
		
		// Order matters: ReMesh uploads the arrays built here.
		BuildDriveAreaVertices();
		
		CalculateLighting();
		
		ReMesh();
	}
	
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void OnDrawGizmosSelected()
	{
		// Draws the local bounds offset by the object position only; rotation and scale are not
		// applied.
		Gizmos.DrawWireCube(transform.position + driveAreaBounds.center, driveAreaBounds.size);
	}
	
	private void BuildDriveAreaVertices()
	{
		int verticesPerVertex = 2;
		int numberOfVertices = hmap.xsize * verticesPerVertex;
		
		this.driveAreaVertices  = new Vector3[numberOfVertices];
		this.driveAreaTexCoords = new Vector2[numberOfVertices];
		this.driveAreaColors    = new Color[numberOfVertices];
		
		// Find the extremes in the entire heightmap so that we can construct a single bounds object
		float minHeight, maxHeight;
		hmap.FindExtremeY(out minHeight, out maxHeight, leftSideWall.Length);
		
		// The (local) bounds of the mesh. These are used for culling when the camera is near the vertices.
		Bounds bounds = new Bounds();
		bounds.min = new Vector3( 0,					minHeight * scale.y, -driveAreaWidth);
		bounds.max = new Vector3( hmap.xsize * scale.x,	maxHeight * scale.y, 0);
		driveAreaBounds = bounds;
		
		// Six indices per column (xsize × 6); entries for columns the loop below skips stay zero.
		driveAreaIndices = new int[numberOfVertices / 2 * 6];
	
		int[] heightData = hmap.heightData;
		
		for (int i = 0; i < hmap.xsize; i++) {
			int thisVertexPos = i * verticesPerVertex;
			driveAreaVertices      [thisVertexPos]   = new Vector3(i * scale.x, heightData[i] * scale.y, -driveAreaWidth);
			driveAreaVertices      [thisVertexPos+1] = new Vector3(i * scale.x, heightData[i] * scale.y, 0);
			driveAreaTexCoords     [thisVertexPos]   = new Vector2((float)i, 0);
			// The z = 0 vertex gets a U one higher than its partner and V 1 against 0, so V spans
			// the track's width.
			driveAreaTexCoords     [thisVertexPos+1] = new Vector2((float)(i+1), 1);
			driveAreaColors        [thisVertexPos]   = Color.white;
			driveAreaColors        [thisVertexPos+1] = Color.white;
			
			if (i < hmap.xsize - verticesPerVertex) { // generate only visible triangles. 
				// Column i's two triangles join it to column i+1: for i = 0 they are (0, 1, 2) and
				// (2, 1, 3).
				driveAreaIndices[6 * i    ] = thisVertexPos;   
				driveAreaIndices[6 * i + 1] = thisVertexPos+1;
				driveAreaIndices[6 * i + 2] = thisVertexPos+2; 
				driveAreaIndices[6 * i + 3] = thisVertexPos+2; 
				driveAreaIndices[6 * i + 4] = thisVertexPos+1; 
				driveAreaIndices[6 * i + 5] = thisVertexPos+3; 
			}
		}
	}	
	
	private void CalculateLighting()
	{
	}
	
	/// <summary>
	/// Computes per-vertex tangents from positions, UVs and normals, which must already be set and
	/// match the vertex count. Each triangle's edge vectors are solved against its UV deltas to get
	/// the U (sdir) and V (tdir) directions, and these are summed per vertex. The U sum is then
	/// made orthogonal to the normal, and w stores +1 or -1 for whether normal × tangent points
	/// along the V sum.
	/// </summary>
	public static void RecalculateMeshTangents (Mesh mesh)
	{
		//speed up math by copying the mesh arrays
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;

		//variable definitions
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;

		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];

		Vector4[] tangents = new Vector4[vertexCount];

		for (long a = 0; a < triangleCount; a += 3)
		{
			long i1 = triangles[a + 0];
			long i2 = triangles[a + 1];
			long i3 = triangles[a + 2];

			Vector3 v1 = vertices[i1];
			Vector3 v2 = vertices[i2];
			Vector3 v3 = vertices[i3];

			Vector2 w1 = uv[i1];
			Vector2 w2 = uv[i2];
			Vector2 w3 = uv[i3];

			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;

			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;

			// r is the reciprocal of the determinant of the triangle's two UV edge deltas.
			float r = 1.0f / (s1 * t2 - s2 * t1);

			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r,
					(t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r,
					(s1 * z2 - s2 * z1) * r);

			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;

			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}

		for (long a = 0; a < vertexCount; ++a)
		{
			Vector3 n = normals[a];
			Vector3 t = tan1[a];

			Vector3.OrthoNormalize(ref n, ref t);
			tangents[a].x = t.x;
			tangents[a].y = t.y;
			tangents[a].z = t.z;

			tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0f) ? -1f : 1f;
		}

		//add the data back into the mesh
		mesh.tangents = tangents;
	}
}
