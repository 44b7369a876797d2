using System;
using System.Collections.Generic;
using UnityEngine;
using CameraExtensionMethods;
using Random = UnityEngine.Random;

/// <summary>
/// Builds a side that follows the track, with triangles extruding downwards.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class TrackSideMesh : MonoBehaviour
{
	public UIAtlas atlas;
	
	public string[] spriteNames;
	
	[SerializeField]
	private Material skirtBaseMaterial;
	
	private Track track;
	
	private Mesh mesh;
	
	private int[] m_indices;
	
	private Vector3[] m_vertices;
	
	private int[] m_visibleIndices;
	
	private int bufferChunks = 10;
	
	private int firstStrip, lastStrip;
	
	private Transform cameraTransform;
	
	private float halfCameraWidth;
	
	private void Awake()
	{
		atlas.SetTextureQuality();
	}
	
	private void Update()
	{
		UpdateCulling();
	}
	
	private void UpdateCulling()
	{
		float cameraX = cameraTransform.position.x;
		
		// With no GameSystem instance, a wider margin is used.
		float leftMargin = 3.0f;
		if (!MonoSingleton<GameSystem>.hasInstance) {
			leftMargin = 20.0f;
		}
		
		float cameraMinX = cameraX - halfCameraWidth - leftMargin;
		float cameraMaxX = cameraX + halfCameraWidth + leftMargin;
		
		// Find first and last columns to be visible.
		const int stripComponents = 6;
		
		// Move from the last value until we find a column before minX
		int firstStrip = this.firstStrip;
		// Steps forward from the last frame's strip, so a small camera move costs only a few
		// steps. Each strip is 6 indices, and its first index gives the strip's left x.
		while (firstStrip < m_indices.Length && m_vertices[m_indices[firstStrip]].x < cameraMinX) {
			firstStrip += stripComponents;
		}
		
		if (firstStrip >= m_indices.Length) {
			firstStrip = m_indices.Length - stripComponents;
		}
		
		// Then steps back until a strip lies at least 5 units left of the margin, so the left edge
		// stays covered.
		while (firstStrip >= 0 && m_vertices[m_indices[firstStrip]].x > cameraMinX - 5.0f) {
			firstStrip -= stripComponents;
		}

		if (firstStrip < 0) {
			firstStrip = 0;
		}
		
		// Align chunks to the same offsets
		firstStrip = firstStrip - firstStrip % (bufferChunks * stripComponents);
		
		// Find last column to be visible
		int lastStrip = this.lastStrip;
		
		while (lastStrip >= 0 && m_vertices[m_indices[lastStrip]].x > cameraMaxX) {
			lastStrip -= stripComponents;
		}
		
		if (lastStrip < 0) {
			lastStrip = 0;
		}
		
		while (lastStrip < m_indices.Length && m_vertices[m_indices[lastStrip]].x < cameraMaxX) {
			lastStrip += stripComponents;
		}
		// Increment to the next chunk
		lastStrip = lastStrip + bufferChunks * stripComponents - lastStrip % (bufferChunks * stripComponents);
		
		// The clamp to the last strip start means the final strip is never copied.
		if (lastStrip >= m_indices.Length) {
			lastStrip = m_indices.Length - stripComponents;
		}
		
		// Update the visible triangles
		if (this.firstStrip != firstStrip || this.lastStrip != lastStrip) {
			// This is a count of indices, not vertices.
			int newVisibleVertexCount = lastStrip - firstStrip;
			
			if (m_visibleIndices == null || newVisibleVertexCount > m_visibleIndices.Length) {
				// The buffer is doubled to make future growth rare. The zero-filled tail then
				// forms degenerate triangles on vertex 0.
				m_visibleIndices = new int[2 * newVisibleVertexCount];
			}
			
			Array.Copy(m_indices, firstStrip, m_visibleIndices, 0, newVisibleVertexCount);
			
			// Clear the rest of the visible indices
			for (int i = newVisibleVertexCount; i < m_visibleIndices.Length; i++) {
				m_visibleIndices[i] = 0;
			}
			
			mesh.triangles = m_visibleIndices;
			
			this.firstStrip = firstStrip;
			this.lastStrip = lastStrip;
		}
	}
	
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void OnDrawGizmosSelected()
	{
		if (mesh != null) {
			Gizmos.DrawWireCube(transform.position + mesh.bounds.center, mesh.bounds.size);
		}
	}
	
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void DrawCameraDebugLines(float cameraPosX)
	{
		if (DebugSettings.instance.drawCameraDebugLines) {
			Debug.DrawLine(new Vector3(cameraPosX - halfCameraWidth, track.GetInterpolatedHeightAt(cameraPosX - halfCameraWidth),       transform.position.z),
						   new Vector3(cameraPosX - halfCameraWidth, track.GetInterpolatedHeightAt(cameraPosX - halfCameraWidth) + 10.0f, transform.position.z));
			Debug.DrawLine(new Vector3(cameraPosX + halfCameraWidth, track.GetInterpolatedHeightAt(cameraPosX + halfCameraWidth),       transform.position.z),
						   new Vector3(cameraPosX + halfCameraWidth, track.GetInterpolatedHeightAt(cameraPosX + halfCameraWidth) + 10.0f, transform.position.z));
		}
	}

	/// <summary>
	/// Tell the TrackSideMesh what the view size is so that culling can work properly.
	/// The camera is passed because the view size needs to be calculated using the distance from the camera and the side mesh,
	/// something that the side mesh object does not know about.
	/// </summary>
	public void SetCameraViewSize(Camera bikeCamera)
	{
		cameraTransform = bikeCamera.transform;
		var cameraViewSize = bikeCamera.GetViewSizeAtDistance(transform.position.z - cameraTransform.position.z);
		halfCameraWidth = cameraViewSize.x / 2.0f;
	}
	
	public void BuildSide(MutableDictionary environmentInfo, Track track, int seed, float atZ, float yOffset, float stretch, bool isSkirt, Color color)
	{
		this.track = track;
		
		// Seeds the global Unity random state so the same seed gives the same sprite sequence.
		// This also changes what other callers of Random see.
		Random.seed = seed;
		UISpriteData[] sprites = new UISpriteData[spriteNames.Length];
		
		for (int s = 0; s < sprites.Length; s++) {
			sprites[s] = atlas.GetSprite(spriteNames[s]);
		}
		
		if (isSkirt) {
			renderer.material = skirtBaseMaterial;
			renderer.material.color = color;
		} else {
			renderer.material = atlas.spriteMaterial;
		}
		
		if (mesh == null) {
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if (meshFilter != null) {
				mesh = meshFilter.mesh;
			}
		}
		
		Vector2 smudgeScale = new Vector2(0.012f, 0.012f);
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> texCoords = new List<Vector2>();
		List<int> triangleIndices = new List<int>();
		
		// Draw segment by segment
		float wallStartZ = atZ;
		
		float trackX = 0.0f;
		
		// The allowed height difference is given in sprite pixels, so it is scaled by the same
		// factor as the sprite size.
		float allowedTrackSideHightDiff = (float)environmentInfo["allowedTrackSideHightDiff"] * smudgeScale.y;
		
		int stripIndex = 0;
		
		while (trackX < track.actualLength) {
			// Get a random one
			UISpriteData sprite = sprites[Random.Range(0, sprites.Length)];
			
			Vector2 textureSize = new Vector2(Platform.GetOriginalTextureSize(sprite.width) * smudgeScale.x,
											  Platform.GetOriginalTextureSize(sprite.height) * smudgeScale.y);
			
			// Generate texture coordinates. We want the texture to match the original resolution regardless
			// of the current resolution of the device
			
			// Starting & ending points of the sprite
			float spriteWidth = textureSize.x;
			float spriteX0 = trackX,
				  spriteX1 = trackX + spriteWidth;
			float spriteY0 = track.GetInterpolatedHeightAt(spriteX0),
				  spriteY1 = track.GetInterpolatedHeightAt(spriteX1);
			// The first track column that is inside the mesh
			int firstTrackColumn = track.GetColumn(spriteX0) + 1,
				lastTrackColumn  = track.GetColumn(spriteX1);
			
			float currentU = 0.0f;
			
			// Checks every track column inside the sprite's span. Where the straight line between
			// the sprite's end heights strays too far from the track, the sprite is cut at that
			// column.
			for (int trackColumn = firstTrackColumn; trackColumn <= lastTrackColumn && trackColumn < track.hmap.xsize; trackColumn++) {
				Vector2 currentTrackPos;
				track.GetPointAt(trackColumn, out currentTrackPos);
				
				float u = (currentTrackPos.x - trackX) / spriteWidth;
				float trackInterpolatedY = currentTrackPos.y - Mathf.Lerp(spriteY0, spriteY1, u);
				
				Vector3 from = (Vector3)currentTrackPos + new Vector3(0.0f, 0.0f, wallStartZ + transform.position.z);
				Vector3 to   = from - new Vector3(0.0f, trackInterpolatedY, 0.0f);
				
				if (Mathf.Abs(trackInterpolatedY) > allowedTrackSideHightDiff) {
					Debug.DrawLine(from, to, Color.red, 200.0f);
					
					// Draw a slice at the start (to match the existing side)
					CreateSlice(yOffset, vertices, texCoords, wallStartZ, trackX, spriteY0, sprite, textureSize, stretch, currentU, isSkirt);
					// Draw a slice at the end
					currentU += (currentTrackPos.x - trackX) / textureSize.x;
					CreateSlice(yOffset, vertices, texCoords, wallStartZ, currentTrackPos.x, currentTrackPos.y, sprite, textureSize, stretch, currentU, isSkirt);
					
					// Reset
					spriteWidth -= currentTrackPos.x - trackX;
					trackX = currentTrackPos.x; spriteY0 = currentTrackPos.y;
					GenerateTriangleStrip(isSkirt, stripIndex++, triangleIndices);
				} else {
					Debug.DrawLine(from, to, Color.green, 200.0f);
				}
			}
			
			// Draw a slice at the start (to match the existing side)
			CreateSlice(yOffset, vertices, texCoords, wallStartZ, trackX, spriteY0, sprite, textureSize, stretch, currentU, isSkirt);
			CreateSlice(yOffset, vertices, texCoords, wallStartZ, trackX + spriteWidth,          spriteY1, sprite, textureSize, stretch, 1.0f, isSkirt);
			
			trackX += spriteWidth;
			GenerateTriangleStrip(isSkirt, stripIndex++, triangleIndices);
		}
		
		mesh.Clear();
		mesh.vertices = m_vertices = vertices.ToArray();
		mesh.uv = texCoords.ToArray();
		mesh.triangles = m_indices = triangleIndices.ToArray ();
		
		// Update the bounds so that culling works as intended
		var bounds = new Bounds();
		// Bounds cover the whole built length with generous y and z, so engine culling leaves the
		// side to UpdateCulling.
		bounds.size = new Vector3(trackX, track.driveAreaBounds.size.y + 100.0f, 100.0f);
		bounds.center = new Vector3(trackX / 2.0f, bounds.center.y, bounds.center.z);
		
		mesh.bounds = bounds;
	}
	
	private void GenerateTriangleStrip(bool isSkirt, int stripIndex, List<int> indices)
	{
		const int stripStart = 0; const int stripWidth = 2;
		int stripVertexStart = stripIndex * stripWidth * 2;
		
		// Both branches emit the same indices, because stripStart is 0.
		if (!isSkirt) {
			indices.Add(stripVertexStart);
			indices.Add(stripVertexStart + stripWidth);
			indices.Add(stripVertexStart + 1);
			
			indices.Add(stripVertexStart + 1);
			indices.Add(stripVertexStart + stripWidth);
			indices.Add(stripVertexStart + stripWidth + 1);
		} else {
			indices.Add(stripVertexStart + stripStart);
			indices.Add(stripVertexStart + stripWidth + stripStart);
			indices.Add(stripVertexStart + stripStart + 1);
			
			indices.Add(stripVertexStart + stripStart + 1);
			indices.Add(stripVertexStart + stripWidth + stripStart);
			indices.Add(stripVertexStart + stripWidth + stripStart + 1);
		}
	}
	
	private void CreateSlice(float yOffset, List<Vector3> vertices, List<Vector2> texCoords, float z, float x, float y, UISpriteData sprite, Vector2 textureSize, float stretch, float uvPosX, bool isSkirt)
	{
		float topY = y + yOffset + textureSize.y;
		float bottomY = y + yOffset;

		if (isSkirt) {
			vertices.Add(new Vector3(x, bottomY, z));
			texCoords.Add(new Vector2(0.0f, 0.0f));
			// The skirt bottom sits at absolute y = -stretch, not relative to the track height.
			vertices.Add(new Vector3(x, -stretch, z));
			texCoords.Add(new Vector2(0.0f, 0.0f));
		} else {
			var spriteRect = new Rect(sprite.x, sprite.y, sprite.width, sprite.height);
			float border = 1.0f;
			// Insets the sprite by one pixel on each side and five at the bottom, so bilinear
			// sampling does not pick up neighbouring atlas sprites.
			spriteRect.x += border;			// left
			spriteRect.width -= border * 2;	// left & right
			spriteRect.height -= border * 5;	// bottom
			
			Rect realTexCoord = NGUIMath.ConvertToTexCoords(spriteRect, atlas.texture.width, atlas.texture.height);
			
			vertices.Add(new Vector3(x, topY, z));
			texCoords.Add(new Vector2(realTexCoord.x + uvPosX * realTexCoord.width, realTexCoord.y + realTexCoord.height));
			vertices.Add(new Vector3(x, bottomY, z));
			texCoords.Add(new Vector2(realTexCoord.x + uvPosX * realTexCoord.width, realTexCoord.y));
		}
	}
	
	/// <summary>
	/// Used for the skirt underneath terrain where we also need to fill parts where it's too steep
	/// </summary>
	public void BuildSkirtFollowingTrack(MutableDictionary environmentInfo, Track track, float stretch, Color color)
	{
		renderer.material = skirtBaseMaterial;
		renderer.material.color = color;
		
		if (mesh == null) {
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if (meshFilter != null) {
				mesh = meshFilter.mesh;
			}
		}
		
		int verticesPerStrip = 2;
		// This is really a triangle count, 2 per column gap, so m_indices holds 6 per gap.
		int numberOfTriangleStrips = verticesPerStrip * (track.hmap.xsize - 1);
		int numberOfVertices = verticesPerStrip * track.hmap.xsize;
		
		m_vertices = new Vector3[numberOfVertices];
		m_indices = new int[3 * numberOfTriangleStrips];
		
		// Set the depth (z axis) so that it is behind the track.
		float depth = -track.driveAreaWidth;
		
		for (int i = 0; i < track.hmap.xsize - 1; i++) { // Don't generate triangles from the last point in the heightmap
			// Vertices that define the edges of the vertical column at heightmap index i
			float columnPos = track.scale.x * i;
			float columnHeight = track.GetHeightAt(i);
			
			m_vertices[verticesPerStrip * i + 0].Set(columnPos, columnHeight, depth);
			m_vertices[verticesPerStrip * i + 1].Set(columnPos, columnHeight - stretch, depth);
			
			// Triangles that connect to the next column (i + 1) if one exists
			m_indices[6 * i + 0] = 2 * i + 0; 
			m_indices[6 * i + 1] = 2 * i + 2; 
			m_indices[6 * i + 2] = 2 * i + 1; 
			m_indices[6 * i + 3] = 2 * i + 2; 
			m_indices[6 * i + 4] = 2 * i + 3; 
			m_indices[6 * i + 5] = 2 * i + 1; 
		}
		
		// Last column
		int lastColumn = track.hmap.xsize - 1;
		
		// Vertices that define the edges of the vertical column at heightmap index i
		float lastColumnPos = track.scale.x * lastColumn;
		float lastColumnHeight = track.GetHeightAt(lastColumn);
		
		m_vertices[verticesPerStrip * lastColumn + 0].Set(lastColumnPos, lastColumnHeight, depth);
		m_vertices[verticesPerStrip * lastColumn + 1].Set(lastColumnPos, lastColumnHeight - stretch, depth);
		
		mesh.Clear();
		mesh.vertices = m_vertices;
		mesh.triangles = m_indices;
		
		var bounds = new Bounds();
		float width = track.scale.x * track.hmap.xsize;
		bounds.size = new Vector3(width, track.driveAreaBounds.size.y + 100.0f, 100.0f);
		bounds.center = new Vector3(width / 2.0f, bounds.center.y, bounds.center.z);

		mesh.bounds = bounds;
	}
}
