using UnityEngine;

/// <summary>
/// Scatters sprite doodads along the track. Random.seed is set from the given seed, so the same
/// seed gives the same layout.
/// </summary>
public class TrackDoodadLayer : MonoBehaviour
{
	public class TrackDoodadLayerDescriptor
	{
		public string name;
		public TrackDoodadDescriptor[] doodadDescriptors;
		
		public UIAtlas atlas;

		// each scatter layer will place doodads at random positions across the track
		public float xStart;
		public float xEnd;			// if > 0, specifies the end of the doodad range
		public float xSpacing;
		public float xVariation;
		
		public float zMin;
		public float zMax;
		
		public float yMin;				// min y offset from track
		public float yMax;				// max y offset from track
		
		public float scaleMin;			// minimum random scale for a doodad
		public float scaleMax;

		// the layer will skip doodads that don't meet the height criteria
		public float trackMinHeight;
		public float trackMaxHeight;
		public float trackMaxHeightDiff;
		public int trackHeightDiffChecks;

		public bool yRelativeToTrack;	// if true, the layers y is relative to the track's height (instead of absolute)
		
		public float xAngle;
		
		/// <summary>
		/// A height filter set to the min and max values and zero checks accepts every position. An
		/// xEnd of 0 means the layer has no end.
		/// </summary>
		public TrackDoodadLayerDescriptor ()
		{
			doodadDescriptors = null;
			atlas = null;
			xStart = 0;
			xEnd = 0;
			xSpacing = 30;
			xVariation = 5;
			
			zMin = 0;
			zMax = 0;

			yMin = 0;
			yMax = 0;

			scaleMin = 1;
			scaleMax = 1;

			trackMinHeight = float.MinValue;
			trackMaxHeight = float.MaxValue;
			trackMaxHeightDiff = float.MaxValue;
			trackHeightDiffChecks = 0;
			
			yRelativeToTrack = true;

			xAngle = 0;
		}
	}
	
	// basic description of a doodad to render
	public class TrackDoodadDescriptor
	{
		public float angle;
		public UISpriteData sprite;
		public float size;
		public Vector2 anchor;
		
		public TrackDoodadDescriptor () : this (null, 0.0f, 10.0f, new Vector2(0.5f, 0.5f)) {}
		
		public TrackDoodadDescriptor (UISpriteData sprite, float angle, float size, Vector2 anchor)
		{
			this.sprite = sprite;
			this.angle 	= angle;
			this.size 	= size;
			this.anchor = anchor;
		}
	}
	
	// private class to store all pregenerated data about a doodad
	protected class TrackDoodad
	{
		public UISpriteData sprite;
		public Vector3 pos;
		public Color color;
		public float scale;
		public int type;
	}
	
	protected float xStart;
	protected float xSpacing;
	protected string descName;		// stores the name of the doodad descriptor
	protected GameObject node;

	protected int numDoodads;

	///
	/// Returns whether is a given heightData point is within the given range. Range defined on a per
	/// track basis, allowing for a good degree of flexibility depending on preference
	///
	private bool IsWithinHeightDiff(TrackDoodadLayerDescriptor desc, Track track, float xPos, float yPos)
	{
		// return early if we're checking for no height range
		int checks = desc.trackHeightDiffChecks;
		
		if (checks == 0)
			return true;

		int startCol = track.GetColumn(xPos);
		for (int s = 0; s < checks; ++s)
		{
			// The sampled columns are centred on xPos. With 9 checks, the columns run from
			// startCol-4 to startCol+4.
			int col = startCol + s - (checks/2);
			
			float alternateHeight = track.GetHeightAt(col);
			float delta = Mathf.Abs(alternateHeight - yPos);
			
			if (delta > desc.trackMaxHeightDiff)
				return false;
		}

		return true;
	}

	public void SetupTrackDoodadLayer (TrackDoodadLayerDescriptor desc, Track track, int randomSeed, bool endlessMode, GameRenderQueue renderPriority, string shaderName)
	{
		Shader shaderPrefab = Shader.Find (shaderName);
		descName = desc.name;

		// This resets Unity's global random state, so placement is repeatable for a given seed.
		Random.seed = randomSeed;

		float trackLength = track.actualLength - track.startLapPosition;
		// This is the upper bound on slots. Filtered positions leave trailing slots empty, and
		// numDoodads counts the ones used. A spacing of 30 on a length of 100 gives 4 slots.
		int totalDoodads = Mathf.CeilToInt (trackLength / desc.xSpacing);

		TrackDoodad[] doodads = new TrackDoodad[totalDoodads];

		// A random start offset inside one spacing keeps layers from lining up at the lap start.
		xStart = track.startLapPosition + desc.xStart + Random.Range (0.0f, desc.xSpacing);
		xSpacing = desc.xSpacing;

		float repeatTrackLength = track.lapLength + track.lapPadding;
		
		float nextLapStartPosition = track.startLapPosition + repeatTrackLength;
		
		bool  loopingForever 			= false;
		int   numStartLapDoodads 		= 0;
		int   currentLapStarterIndex 	= 0;
		float nextXPos					= xStart;

		float xPosDrift					= 0.0f;

		Material instanceMaterial = null;

		// pre-create all doodads based on signposts and signpost height. The xmax calc determines
		// our loop
		for ( int i = 0; i < totalDoodads ; ++i )
		{
			doodads[i] = new TrackDoodad();

			if (loopingForever)
			{
				// repeat lap based on number of start lap signposts
				TrackDoodad repeatedDoodad 	= doodads[ numDoodads - numStartLapDoodads];
				TrackDoodad d 				= doodads[numDoodads++];

				d.sprite = repeatedDoodad.sprite;
				d.pos    = repeatedDoodad.pos;
				d.color  = repeatedDoodad.color;
				d.scale  = repeatedDoodad.scale;
				d.type   = repeatedDoodad.type;
				d.pos.x += repeatTrackLength;				
				
				// check if we're looping forever?
				if ( (numDoodads % numStartLapDoodads) == 0 )
				{
					// start lap again from the beginning
					currentLapStarterIndex++;
					if (currentLapStarterIndex == track.numLaps)
					{
						loopingForever = false;
						nextXPos = d.pos.x;
					}
				}
			}
			else // create a new prefab
			{
				float alternateHeight = track.GetInterpolatedHeightAt(nextXPos);

				// check level-specified height ranges AND alternate height directions (if user selects true)
				// if its not within min and max track min and max height, skip adding a doodad
				// or if the track height snapshot is outside of the max allowed height difference
				if (alternateHeight < desc.trackMinHeight ||
				    alternateHeight > desc.trackMaxHeight ||
				    !IsWithinHeightDiff(desc, track, nextXPos, alternateHeight))
				{
					// ignore this doodad and move on to the next one
				}
				else
				{
					TrackDoodad doodad = doodads[numDoodads];
				 
					doodad.pos.x = nextXPos;
					doodad.pos.y = Random.Range(desc.yMin, desc.yMax);
					doodad.pos.z = Random.Range(desc.zMin, desc.zMax);
				
					if (desc.yRelativeToTrack)
						doodad.pos.y += alternateHeight;

					doodad.scale = Random.Range(desc.scaleMin, desc.scaleMax);
					doodad.color = Color.white;
					// doodadDescriptors must be non-empty. The upper bound of the integer
					// Random.Range is exclusive.
					doodad.type  = Random.Range(0, desc.doodadDescriptors.Length);

					// instance a new prefab and apply it's data
					TrackDoodadDescriptor dd = desc.doodadDescriptors[doodad.type];
					doodad.sprite = dd.sprite;


					float spriteAspect = (float)doodad.sprite.height / (float)doodad.sprite.width;
					float w = doodad.scale * dd.size;
					float h = doodad.scale * dd.size * spriteAspect ;
	
						//
						// create an opaque sprite that is positioned and scaled to match the correct starting 
						// location for the alpha fade. since grass overlaps regular bushes, it will look like
						// there is one singular transition from bush, to grass to nothing
						//
						Sprite s = Sprite.Create(desc.atlas, doodad.sprite);

						// The first doodad's material gets the shader and render queue. All later
						// sprites share that material.
						if (numDoodads == 0)
						{
							s.renderer.material.shader = shaderPrefab;
							s.renderer.sharedMaterial.renderQueue = (int)renderPriority;
							instanceMaterial = s.renderer.sharedMaterial;
						}
						else
						{
							s.renderer.sharedMaterial = instanceMaterial; // save video memory by instancing all materials to instance[0]'s material
						}

						s.anchorPoint = Vector2.zero;
						s.transform.parent = this.transform;

						s.transform.position = doodad.pos;
						s.size = new Vector2(w, h);

						s.ReMesh();

						numDoodads++;
				}
			}

			if (!loopingForever)
			{
				// add some random variation
				float amount = Random.Range(-desc.xVariation, desc.xVariation);
				amount += Random.Range(0, xPosDrift*0.25f);  // skew in whatever direction we're headed so lots of things end up close together. weird looking. heh
				xPosDrift -= amount;

				// The spacing is scaled per device, so weaker devices can place fewer doodads.
				nextXPos += (desc.xSpacing + amount) * Platform.device.doodadSpacingMultiplier;

				// In endless mode, once the first lap is passed, the doodads placed so far become
				// the repeating pattern.
				if (endlessMode && currentLapStarterIndex == 0 && nextXPos > nextLapStartPosition)
				{
					// start the next lap AFTER current lap
					loopingForever = true;
					numStartLapDoodads = numDoodads;
					currentLapStarterIndex++;
				}
			}

			// Placement stops at xEnd only when xEnd is positive.
			if (desc.xEnd > 0 && nextXPos > desc.xEnd)
				break;
		}
	}
}
