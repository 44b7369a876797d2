/*
 * Builds a side-view track from a one-lap height profile and answers position queries about it.
 * LoadFile extends the profile for laps, padding and run-off, derives the lap, finish and
 * middle-line distances, and builds one Plane2 per column segment. SetupLighting must run after
 * LoadFile because it shades each column from those planes. The reset-spot search, height, plane
 * and colour lookups all read this shared state, converting world x to a column index by dividing
 * by scale.x.
 */
using UnityEngine;
using System;

public abstract class Track : MonoBehaviour
{
	/// <summary>
	/// Sentinel stored in middleLinePosition when the track has a single lap; hasMiddleLine and
	/// GetLapNumberFromPosition compare against it.
	/// </summary>
	const int NO_MIDDLE_LINE = -1;
	const int MAX_TRACK_SIZE_Z = 20;
	public IntPtr physicsPtr;

	//vertex buffer
	protected Vector3[] driveAreaVertices;
	protected Vector2[] driveAreaTexCoords;
	protected Color[] driveAreaColors;
	protected int[] driveAreaIndices;
	protected int[] driveAreaIndicesTriangleStrip;

	private int xsize;
	private int zSize;
	private int startExtent;
	private int endExtent;
	protected int padding;
	private Plane2[] planes;
	private Color32[] lightColors;
	
	/// <summary>
	/// Added to the first four height columns in LoadFile. Only int.MaxValue is special: that
	/// column is set to int.MaxValue outright instead of being raised.
	/// </summary>
	protected int[] leftSideWall = new int[]{int.MaxValue,200,100,50};
	public Bounds driveAreaBounds {get; protected set;}
	public Vector3 scale {get; protected set;}
	public int numLaps {get; private set;}
	public float lapLength {get; private set;}
	public float lapPadding {get; private set;}	//in game units, not in points
	public float actualLength {get; private set;}
	public float startLapPosition {get; private set;}
	public float finishLinePosition {get; private set;}
	public float middleLinePosition {get; private set;}
	public HeightMap hmap {get; private set;}
	public bool hasMiddleLine { get { return middleLinePosition != NO_MIDDLE_LINE; } }
	/// <summary>
	/// With the default scale.z of 0.7 this is 35 units.
	/// </summary>
	public float driveAreaWidth { get { return scale.z * 50f; } }
	
	public virtual void LoadFile(MutableDictionary environmentInfo, TrackData data, int laps, bool endlessMode)
	{
		hmap = new HeightMap();
		scale = new Vector3(1.8f, 0.025f , 0.7f);	// Hard coding defaults
		numLaps = laps;
		// Number of columns in one lap; lapLength is measured from it before the height map is
		// extended.
		int size = data.heights.Length;

		hmap.SetHeightData(data.heights, size, 1);

		startExtent = 23;
		endExtent = 800;
		padding = 10;

		// After extension hmap.xsize covers all laps plus start and end run-off, so xsize and
		// actualLength below come from hmap, not from size.
		hmap.ExtendHeightMap(startExtent, numLaps, padding, endExtent);

		// Requires at least four height columns after extension, or the index goes out of range.
		for( int i = 0; i < leftSideWall.Length; i++)
		{
			if(leftSideWall[i] < int.MaxValue)
			{
				hmap.heightData[i] += leftSideWall[i];
			}
			else
			{
				hmap.heightData[i] = int.MaxValue;
			}
		}

		hmap.stepScale = scale;

		xsize = hmap.xsize;
		// Example: 101 heights at scale.x 1.8 give a lap of 100 segments, 180 units long.
		lapLength = scale.x * (size - 1);

		lapPadding = scale.x * hmap.padding;
		startLapPosition = startExtent * scale.x;
		actualLength = (xsize - 1) * scale.x;
		// The finish sits endExtent columns before the end of the extended map, moved on by half a
		// lap's padding.
		finishLinePosition = actualLength - (scale.x * endExtent - lapPadding / 2);
		if ( numLaps > 1 )
			middleLinePosition = lapLength + lapPadding/2;
		else
			middleLinePosition = NO_MIDDLE_LINE;

		// Must follow the height edits above, because the planes are built from the final
		// heightData.
		BuildPlanes();
		

	}

public void SetupLighting(TrackLight trackLight)
	{
		Light dirLight = trackLight.light;
		Vector3 lightDir = (trackLight.transform.localRotation * Vector3.back);
		Color specular = dirLight.color;
		Color ambient = trackLight.ambientLight;

		// One colour per column. Column 0 is shaded from its own plane alone, because
		// previousNormal starts at zero. Each later column uses the average of the planes on its
		// left and right.
		lightColors = new Color32[hmap.xsize];
		Vector3 previousNormal = Vector3.zero;
		for(int i = 0; i < hmap.xsize-1; i++)
		{
			Vector3 currentNormal = planes[i].normal;
			Vector3 averageNormal = (previousNormal + currentNormal).normalized;
			
			// Surfaces facing away from the light get no directional term, only ambient.
			float specularPower = Mathf.Max(0.0f,Vector3.Dot(averageNormal, lightDir));
			Color fin = ambient+specular*specularPower*dirLight.intensity;
			fin.a = 1;
			lightColors[i] = fin;
			previousNormal = currentNormal;
		}
		// There is no plane to the right of the last column, so it copies its neighbour. This
		// needs xsize of at least 2.
		lightColors[hmap.xsize-1] = lightColors[hmap.xsize-2];
	}
	
	// This is part of the 'function' of FindGoodSpot, but passing in results of calculated values every looped iteration is pretty tedious.
	int FindFlatSurfaceKernel(Vector3 stepScale, int cols, int column, ref int sufficientlyFlat, float maxHeightDiffPerColumn, ref float previousHeight, ref float startHeight) {
		// A step of the run-length scan. sufficientlyFlat counts consecutive columns whose height
		// change stays within maxHeightDiffPerColumn. startHeight holds the highest height seen in
		// the current run. The column where the count reaches cols is returned; every other column
		// returns -1.
		float curHeight = hmap.GetTrueHeightAtPoint(column, 0) * stepScale.y;
		float heightDiff = Mathf.Abs(curHeight - previousHeight);
		if(heightDiff > maxHeightDiffPerColumn) {
			// A steep step breaks the run. The count is reset, and startHeight goes back to a
			// sentinel that any real height exceeds.
			sufficientlyFlat = 0;
			startHeight = -1000000f;
		} else {
			//since we just started the strip
			if(sufficientlyFlat == 0)
				startHeight = Mathf.Max( startHeight, previousHeight );

			sufficientlyFlat++;
			startHeight = Mathf.Max( startHeight, GetHeightAt( column ) );

			if(sufficientlyFlat >= cols) {
				return column;
			}
		}
		previousHeight = curHeight;
		return -1;
	}
	
	int FindGoodSpotForwards(Vector3 stepScale, int curColumn, int maxColumn, int minColumn, int cols, float maxHeightDiffPerColumn, out float startHeight) {
		float previousHeight = hmap.GetTrueHeightAtPoint(minColumn, 0) * stepScale.y;
		startHeight = -1000000f;
		int sufficientlyFlat = 0;
		
		int finalColumn = -1;
		// Scans at most the columns from curColumn up to maxColumn-2.
		for(int column = curColumn; column < maxColumn-1; column++) {
			finalColumn = FindFlatSurfaceKernel(stepScale, cols, column, ref sufficientlyFlat, maxHeightDiffPerColumn, ref previousHeight, ref startHeight);
			if (finalColumn >= 0)
				break;
		}
		// The resva needs to be shifted over by col count.  We were working with back-of-segment delimiters.
		// That's what we're returning with.  Events poll ahead by a segment or two, they need to be front-of-segment delimiters.
		return finalColumn - cols;
	}

	int FindGoodSpotBackwards(Vector3 stepScale, int curColumn, int maxColumn, int minColumn, int cols, float maxHeightDiffPerColumn, out float startHeight) {
		// Scans downward and stops before minColumn+1. Because of the scan direction, the returned
		// column is already the lower end of the run, so no shift is applied.
		float previousHeight = hmap.GetTrueHeightAtPoint(minColumn, 0) * stepScale.y;
		startHeight = -1000000f;
		int sufficientlyFlat = 0;
		
		int finalColumn = -1;
		for(int column = curColumn; column > minColumn+1; column--) {
			finalColumn = FindFlatSurfaceKernel(stepScale, cols, column, ref sufficientlyFlat, maxHeightDiffPerColumn, ref previousHeight, ref startHeight);
			if (finalColumn >= 0)
				break;
		}

		return finalColumn;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	void DebugDrawColumn(int curColumn, Color color)
	{
		float position = curColumn * hmap.stepScale.x;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	void DebugDrawColumn(int curColumn, Color color, float y)
	{
		// DebugDrawColumn calls are removed outside the editor. Here a 20-unit line is drawn along
		// -z for 5 seconds at the column's x.
		if(DebugSettings.instance.drawRestartDebugLines) {
			float position = curColumn * hmap.stepScale.x;
			
			Vector3 p1 = new Vector3(position, y, 0);
			Debug.DrawLine(p1, p1 + new Vector3(0, 0, -20.0f), color, 5.0f);
		}
	}

	public Vector3 FindGoodResetSpot(float currentPos, float flatLength, float maxHeightDiff) {
		Vector3 ret;
		bool postFinish = false;

		// Past the finish only the backward search is used, starting just before the finish line.
		if(currentPos > finishLinePosition) {
			currentPos = finishLinePosition - 1;
			postFinish = true;
		}


		Vector3 stepScale = hmap.stepScale;
		int curColumn = (int)(currentPos / stepScale.x);
		//look at this and the next N trackpieces
		int maxColumn = curColumn + 15;
		// The forward window is 15 columns. The backward window is up to 200 columns, but never
		// below column 26.
		int minColumn = curColumn - 200;
		ret = Vector3.zero;
		// The backward search never goes behind column 26, just past the start.
		minColumn = Mathf.Max(minColumn, 26);
		
		// Example: flatLength 9 at stepScale.x 1.8 needs 6 columns. A maxHeightDiff of 0.6 then
		// allows 0.1 per column.
		int length = (int)(flatLength / stepScale.x) + 1;
		float maxHeightDiffPerColumn = maxHeightDiff / length;
		
		int resva = -1;
		float startHeight = 0.0f;
		if(!postFinish)
			resva = FindGoodSpotForwards(stepScale, curColumn, maxColumn, minColumn, length, maxHeightDiffPerColumn, out startHeight);

		if(resva < 0)
			resva = FindGoodSpotBackwards(stepScale, curColumn, maxColumn, minColumn, length, maxHeightDiffPerColumn, out startHeight);
		
		if(resva < 0) {
			// When neither search finds a run, column 26 is used. The highest height over columns
			// 26 to 33 is taken, and it is added to the 0.3 offset only when it lies below -0.3.
			resva = 26; // Because we shifted it backwards 
			// Take the maximum of several heights instead of just one.
			float highest = GetHeightAt(resva);
			for (int off=1; off < 8; off++) {
				highest = Mathf.Max( highest, GetHeightAt(resva+off));
			}
			startHeight = 0.3f;
			if(highest + 0.3 < 0) {
				startHeight += highest; 
			}
		}
		// The spot is lifted 0.1 above the run's highest height.
		ret.y = startHeight + 0.1f;
		ret.x = resva * stepScale.x;
		
		return ret;
	}

	public int GetLapNumberFromPosition(float xPosition)
	{
		if ( middleLinePosition != NO_MIDDLE_LINE)
		{
			// Game position to screen position
			xPosition -= startLapPosition - lapPadding * 0.5f;
			if ( xPosition < 0 ) return 1;
			int lapNumber = 1 + (int)(xPosition / (middleLinePosition + lapPadding * 0.5f));
			if ( lapNumber > numLaps ) return numLaps;
			return lapNumber;
		}
		else
			return 1;
	}

	public float GetHeightAt(int xIndex)
	{
		// Out-of-range columns read as height 0.
		if ( xIndex >= hmap.xsize || xIndex < 0)
			return 0;
		return hmap.GetTrueHeightAtPoint(xIndex, 0) * hmap.stepScale.y;
	}

	public void GetPointAt(int xIndex, out Vector2 point)
	{
		// Unlike GetHeightAt, there is no bounds check here; xIndex must lie in 0..xsize-1.
		point.x = xIndex * scale.x;
		point.y = hmap.GetTrueHeightAtPoint(xIndex, 0) * hmap.stepScale.y;
	}

	public float GetHeightAtStartLine()
	{
		return GetHeightAt(startExtent);
	}

	public float GetInterpolatedHeightAt( float xPos )
	{
		// Returns 0 within one column of the track end, so end+1 never passes the last column.
		if ( xPos + scale.x >= actualLength )
			return 0;;
		int start = GetColumn( xPos );
		int end = start + 1;
		if ( start < 0 || end > xsize )
			return 0;

		// Example: at scale.x 1.8, xPos 4.5 gives column 2 and t = (4.5 - 3.6) / 1.8 = 0.5,
		// halfway to column 3.
		float t = (xPos - start*scale.x)/scale.x;
		float start_h = hmap.GetTrueHeightAtPoint(start, 0 )*scale.y;
		float end_h = hmap.GetTrueHeightAtPoint(end, 0)*scale.y;
		return start_h + (end_h - start_h)*t;
	}

	// hmm.. this is in GetInterpolatedLightColorAt
	public int GetColumn( float xPos )
	{
		// The cast truncates toward zero, so any xPos between -scale.x and 0 also maps to column
		// 0.
		return (int)(xPos/scale.x);
	}

	public float FindLowestY()
	{
		int lowestY = hmap.FindLowestY();
		return lowestY * scale.y;
	}

	public Plane2 GetPlaneAt(float xPos)
	{
		// Out-of-range positions are clamped to the first or last segment rather than failing.
		int index = (int)(xPos/scale.x);
		if(index < 0) {
			index = 0;
		} else if(index > planes.Length-1) {
			index = planes.Length - 1;
		}
		return planes[index];
	}

	void BuildPlanes()
	{
		// There is one plane per segment between neighbouring columns, so there are xsize-1 of
		// them, built from raw heightData scaled by stepScale.y.
		planes = new Plane2[hmap.xsize-1];
		Vector2 p1, p2;
		for(int i = 0; i < hmap.xsize-1; i++)
		{
			p1.x = i*hmap.stepScale.x;
			p1.y = hmap.heightData[i]*hmap.stepScale.y;
			p2.x = (i+1)*hmap.stepScale.x;
			p2.y = hmap.heightData[i+1]*hmap.stepScale.y;
			planes[i].FromPoints(p1,p2);
		}
	}

    public Color32 GetLightColorAt(float xPos)
    {
		// A nearest-column lookup clamped to the array; GetInterpolatedLightColorAt blends between
		// columns instead.
		int index = (int)(xPos/scale.x);
		if(index < 0) {
			index = 0;
		} else if(index > lightColors.Length-1) {
			index = lightColors.Length-1;
		}
        return lightColors[index];
    }

	// deprecated in favor of the trackScaleX version of this function
	public void GetInterpolatedLightColorAt(float xPos, out Color32 ret)
	{
		GetInterpolatedLightColorAt(xPos, out ret, scale.x);
	}

	public void GetInterpolatedLightColorAt(float xPos, out Color32 ret, float trackScaleX)
	{
		if(xPos < 0) {
			ret = lightColors[0];
		} else {
			float ratio = xPos/trackScaleX;
			int start = (int)(ratio);
			// Positions at or past the second-to-last column return that column's colour without
			// blending.
			if(start > lightColors.Length-2) {
				ret = lightColors[lightColors.Length-2];
			} else {
				float t = ratio-start;
				
				Color32 color = lightColors[start];
				Color32 next = lightColors[start+1];
				
				// Each channel is blended linearly and truncated to a byte. Alpha is taken from
				// the start column.
				ret.r = (byte)(color.r + (next.r-color.r)*t);
				ret.g = (byte)(color.g + (next.g-color.g)*t);
				ret.b =  (byte)(color.b + (next.b-color.b)*t);
				ret.a = color.a;
			}
		}
	}
}
