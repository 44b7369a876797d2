/*
 * Builds a playable track from a TrackDescriptor. It opens either a raw track file or a zipped
 * one, parses it through TrackLoader, and then instantiates the mesh, lighting, environment
 * scenery, finish line and physics registration. The seed drives Random.seed, so scenery is laid
 * out the same way for the same seed. The mesh, side and fence fields it fills are later passed
 * the camera by SetCameraViewSize.
 */
using UnityEngine;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Drasania.Net;
using Random = UnityEngine.Random;

public class TrackLayer : MonoBehaviour
{
	[SerializeField]
	TrackMesh            trackPrefab;

	[SerializeField]
	TrackSideMesh        trackSideFarPrefab;

	[SerializeField]
	TrackSideMesh        trackSideNearPrefab;		

	[SerializeField]
	UIAtlas              doodadAtlasPrefab;

	[SerializeField]
	Shader               finishLineShader;

	/// <summary>
	/// Only the pieces built for the current environment get set here, for example just the skirt
	/// for a stadium, and SetCameraViewSize skips any that are still null.
	/// </summary>
	TrackSideMesh        trackSideFar;
	TrackSideMesh        trackSideNear;
	TrackSideMesh        trackSideNearSkirt;

	Fence                nearFence;
	Fence                farFence;

	TrackMesh            track;

	public UIAtlas GetDoodadAtlas ()
	{
		return doodadAtlasPrefab;
	}

	void Awake ()
	{
		// Texture quality is applied to the atlas once, before any doodads or fences take sprites
		// from it.
		doodadAtlasPrefab.SetTextureQuality ();
	}

	public TrackMesh CreateTrack (MutableDictionary environmentInfo, TrackDescriptor trackDesc, GameSystem.GameMode gameMode, int seed, Drasania.Net.Event evnt = null)
	{
		TrackMesh track = null;

		// Jam, challenge and movie-recording runs read an unzipped track file directly instead of
		// a zip.
		if (gameMode == GameSystem.GameMode.Jam || gameMode == GameSystem.GameMode.Challenge || DebugSettings.instance.recordMovie)
		{
			// An attached stream is used in place of the file, and the using block disposes
			// whichever is opened.
			using (var stream = trackDesc.stream ?? File.OpenRead(trackDesc.filename))
			{
				string[] TrackExtensions = {".trk", ".itrack"};
				track = null;

				// Each extension is tried on the rewound stream; failures are logged and the first
				// successful parse wins.
				foreach (var ext in TrackExtensions)
				{
					stream.Seek(0, SeekOrigin.Begin);

					try
					{
						var trackData = TrackLoader.LoadStream(stream, ext);
						if (trackData == null)
							throw new Exception("Unable to load track");

						track = CreateTrack(environmentInfo, trackDesc, trackData, seed, false, evnt);
						break;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				// If neither format parses, the file is deleted and the load fails with an
				// exception.
				if (track == null)
				{
					File.Delete(trackDesc.filename);
					throw new Exception("Unable to load track");
				}
			}
		}
		else
		{
			// In the remaining modes the zip is read from dataPath, which is either the remote or
			// the local copy depending on isDownloadableTrack.
			using (var stream = trackDesc.stream ?? File.OpenRead(trackDesc.dataPath))
			{
				string[] TrackExtensions = { ".trk", ".itrack" };

				foreach (var ext in TrackExtensions)
				{
					var entryName = trackDesc.filename + ext;
					stream.Seek(0, SeekOrigin.Begin);

					// A size of 0 or less means the zip has no entry with this extension. If both
					// entries exist, only the first one found is loaded.
					int size = (int)ZipUtil.GetFileSize(entryName, stream, true);
					if (size <= 0)
						continue;

					// The buffer is sized to the entry, then rewound after unpacking so parsing
					// starts at its first byte.
					using (var trackDataStream = new MemoryStream(size))
					{
						ZipUtil.UnpackFile(entryName, stream, trackDataStream);

						trackDataStream.Seek(0, SeekOrigin.Begin);
						var trackData = TrackLoader.LoadStream(trackDataStream, ext);
						track = CreateTrack(environmentInfo, trackDesc, trackData, seed, false, evnt);
						break;
					}
				}
			}
		}

		// In the zip branch this is null when the archive holds neither entry.
		return track;
	}


	public TrackMesh CreateTrack (MutableDictionary environmentInfo, TrackDescriptor trackDesc, TrackData data, int seed, bool endlessMode = false, Drasania.Net.Event evnt = null)
	{
		TrackLight trackLight = SetupLighting(environmentInfo);

		// Laps come from the descriptor, then from .trk data, then default to 1; for example, a
		// descriptor with 0 laps and .itrack data ends up with 1.
		if (trackDesc.laps <= 0)
		{
			if (data is TrkTrackData)
			{
				trackDesc.laps = (data as TrkTrackData).laps;
			}

			if (trackDesc.laps <= 0)
			{
				trackDesc.laps = 1;
			}
		}

		// Storing the mesh in the field lets SetCameraViewSize reach it later.
		track = Instantiate (trackPrefab) as TrackMesh;
		track.transform.parent = transform;
		track.LoadFile (environmentInfo, data, trackDesc.laps, endlessMode);
		track.SetupLighting (trackLight);

		string environment = (string)environmentInfo["environment"];
		// Only "mountain" and "stadium" get side scenery; any other environment gets just the mesh
		// and the finish line.
		if (environment == "mountain")
		{
			CreateMountainTrackSides(environmentInfo, seed, track);
			// Fences and rocks are built only when a GameSystem exists.
			if (MonoSingleton<GameSystem>.hasInstance)
				CreateMountainFences(environmentInfo, seed, track);
		}
		else if (environment == "stadium")
		{
			CreateStadiumTrackSides(environmentInfo, seed, track);
		}

		GameObject lapLineContainer = new GameObject("Lap Lines");
		FinishLine finishLine = lapLineContainer.AddComponent<FinishLine>();
		finishLine.Init(environmentInfo, finishLineShader, track);

		MadSkillsPhysics.AddTrack(track);		

		return track;
	}

	TrackLight SetupLighting (MutableDictionary environmentInfo)
	{
		string lightPrefabName = (string)environmentInfo["light"];
		UnityEngine.Object lightPrefab = GameResources.Load(lightPrefabName, typeof(TrackLight));
		TrackLight trackLight = Instantiate (lightPrefab) as TrackLight;

		// The light prefab's ambient color is written into the global RenderSettings.
		RenderSettings.ambientLight = trackLight.ambientLight;

		return trackLight;
	}

	public void SetCameraViewSize (Camera camera)
	{
		if (track)
			track.camera = camera;
		if (trackSideFar)
			trackSideFar.SetCameraViewSize(camera);
		if (trackSideNear)
			trackSideNear.SetCameraViewSize(camera);
		if (trackSideNearSkirt)
			trackSideNearSkirt.SetCameraViewSize(camera);

		if (nearFence)
			nearFence.SetCameraViewSize(camera);
		if (farFence)
			farFence.SetCameraViewSize(camera);
	}


	void CreateMountainTrackSides (MutableDictionary environmentInfo, int seed, Track track)
	{
		int randomSeed = 0;

		// create the far side of the track
		randomSeed = seed + "(far)".GetHashCode ();

		trackSideFar = Instantiate (trackSideFarPrefab) as TrackSideMesh;
		trackSideFar.BuildSide (environmentInfo, track, randomSeed, 0, -0.6f, 2.0f, false, Color.black);
		// The render queues order drawing as skirt (1999), far side (2460), then near side (3033),
		// since lower queues draw first.
		trackSideFar.renderer.material.renderQueue = 2460;
		trackSideFar.renderer.material.shader = Shader.Find("Drasania/Alpha Blend");
		
		// create the near side of the track
		randomSeed = seed + "(near)".GetHashCode();
		
		trackSideNear = Instantiate (trackSideNearPrefab) as TrackSideMesh;
		trackSideNearSkirt = Instantiate (trackSideNearPrefab) as TrackSideMesh;
		
		// This variable holds the near skirt's transform.
		Transform farSideTransform = trackSideNearSkirt.transform;
		Transform root = transform;
		
		trackSideNear.transform.parent = root;
		farSideTransform.parent = root;
		
		// Both near meshes are pushed back by driveAreaWidth along z so they line up with the near
		// edge of the drive area.
		trackSideNear.transform.position = trackSideNear.transform.position - new Vector3(0, 0, track.driveAreaWidth);
		trackSideNearSkirt.transform.position = trackSideNearSkirt.transform.position - new Vector3(0, 0, track.driveAreaWidth);
		
		// center line is about -7
		trackSideNear.BuildSide (environmentInfo, track, randomSeed, 0, -0.1f, 50.0f, false, Color.black);
		trackSideNear.renderer.material.shader = Shader.Find("Drasania/Alpha Blend No Depth Test");
		// The skirt is built with its flag set to true and takes its color from the environment's
		// hex string.
		trackSideNearSkirt.BuildSide (environmentInfo, track, randomSeed, 0, 0, 200.0f, true, ColorUtil.HexToColor((string)environmentInfo["trackNearSideSkirtColor"]));

		trackSideNear.renderer.material.renderQueue = 3033; // hitting higher values crashes the alpha component
		trackSideNearSkirt.renderer.material.renderQueue = 1999;
	
		if (MonoSingleton<GameSystem>.hasInstance)
		{
			CreateRocks(track, seed);
		}
	}

	void CreateRocks (Track track, int randomSeed)
	{
		// put rocks on the far side of the road
		
		Random.seed = randomSeed;
		UIAtlas atlas = doodadAtlasPrefab;
		
		TrackDoodadLayer.TrackDoodadLayerDescriptor layerDesc = new TrackDoodadLayer.TrackDoodadLayerDescriptor();
		layerDesc.xSpacing = 21;
		layerDesc.xVariation = 10;
		layerDesc.scaleMin = 0.75f;
		layerDesc.scaleMax = 1.0f;
		layerDesc.yMin = -1.8f;
		layerDesc.yMax = -0.5f;
		
		// Nine columns around each position are checked, at offsets -4 to +4 because 9/2 is 4, and
		// each must lie within 2.5 of the track height or the rock is skipped.
		layerDesc.trackMaxHeightDiff = 2.5f;
		layerDesc.trackHeightDiffChecks = 9;

		layerDesc.atlas = atlas;

		bool endlessMode = false;
		
		layerDesc.doodadDescriptors = new TrackDoodadLayer.TrackDoodadDescriptor[] {
			new TrackDoodadLayer.TrackDoodadDescriptor (atlas.GetSprite("mountain_rock_back_00"), 0, 7, new Vector2(0.5f, 0.0f)),
			new TrackDoodadLayer.TrackDoodadDescriptor (atlas.GetSprite("mountain_rock_back_01"), 0, 7, new Vector2(0.5f, 0.0f)),
			new TrackDoodadLayer.TrackDoodadDescriptor (atlas.GetSprite("mountain_rock_back_02"), 0, 7, new Vector2(0.5f, 0.0f)),
		};

		layerDesc.zMax = layerDesc.zMin = 0.1f;
		layerDesc.name = "stones(far)";
		TrackDoodadLayer layer = new GameObject(layerDesc.name).AddComponent(typeof(TrackDoodadLayer)) as TrackDoodadLayer;
		layer.transform.parent = transform as Transform;
		layer.SetupTrackDoodadLayer (layerDesc, track, Random.Range(0, int.MaxValue), endlessMode, GameRenderQueue.DoodadLayerFar, "Drasania/Alpha Blend");
		
		// The same descriptor object is reused for the near layer after the far layer has already
		// been built from it; only the sprites, y range, depth and name change.
		layerDesc.doodadDescriptors = new TrackDoodadLayer.TrackDoodadDescriptor[] {
			new TrackDoodadLayer.TrackDoodadDescriptor (atlas.GetSprite("mountain_rock_front_00"), 0, 7, new Vector2(0.5f, 0.0f)),
			new TrackDoodadLayer.TrackDoodadDescriptor (atlas.GetSprite("mountain_rock_front_01"), 0, 7, new Vector2(0.5f, 0.0f)),
		};
		
		// put stones on the near side of the road
		layerDesc.yMin += 0.5f;
		// For a drive width of 10, this puts the near stones at z = -13.5.
		layerDesc.zMax = layerDesc.zMin = -track.driveAreaWidth - 3.5f;
		layerDesc.name = "stones(near)";
		TrackDoodadLayer layer2 = new GameObject(layerDesc.name).AddComponent(typeof(TrackDoodadLayer)) as TrackDoodadLayer;
		layer2.transform.parent = transform as Transform;
		layer2.SetupTrackDoodadLayer (layerDesc, track, Random.Range(0, int.MaxValue), endlessMode, GameRenderQueue.DoodadLayerNear, "Drasania/Alpha Blend No Depth Test");
	}

	void CreateMountainFences(MutableDictionary environmentInfo, int seed, Track track)
	{
		UIAtlas atlas = doodadAtlasPrefab;
		
		GameObject nearGo = new GameObject("Fence (near)");
		GameObject farGo = new GameObject("Fence (far)");
		
		nearFence = nearGo.AddComponent<Fence>();
		farFence = farGo.AddComponent<Fence>();
		
		// Both fences draw from the same seeded stream, so the near fence has to be built before
		// the far one to reproduce the same layout.
		Random.seed = seed;
		nearFence.BuildFence(Fence.Type.Near, atlas, environmentInfo, track, -track.driveAreaWidth);
		farFence.BuildFence(Fence.Type.Far, atlas, environmentInfo, track, 0);
	}
	
	void CreateMountainSunRays(MutableDictionary environmentInfo, int seed, Track track)
	{
		UIAtlas atlas = doodadAtlasPrefab;
		// The sun-ray layer picks from these two sprites and is laid out along the track using the
		// given seed.
		UISpriteData[] Sprites = new UISpriteData[] {
			atlas.GetSprite ("mountain_sun_ray_00"),
			atlas.GetSprite ("mountain_sun_ray_01"),
		};
		
		SunRayLayer sunRays = SunRayLayer.Create();
		sunRays.BuildSunRays(atlas, Sprites, track, seed);
	}

	void CreateStadiumTrackSides (MutableDictionary environmentInfo, int seed, Track track)
	{
		// Stadiums get only the near skirt plus blocks, and no far side or fences.
		trackSideNearSkirt = Instantiate (trackSideNearPrefab) as TrackSideMesh;
		trackSideNearSkirt.transform.parent = transform;
		trackSideNearSkirt.BuildSkirtFollowingTrack (environmentInfo, track, 200.0f, ColorUtil.HexToColor((string)environmentInfo["trackNearSideSkirtColor"]));

		trackSideNearSkirt.renderer.material.renderQueue = 1999;
		
		TrackBlock.BuildBlocks (track, seed);
	}
}
