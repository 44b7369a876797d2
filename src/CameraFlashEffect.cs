/*
 * Spawns short flash sprites at points read from the ellipses of SVG files and fades each one out
 * quickly. Create builds the GameObject and calls Init. Init scales the ellipse centres to the
 * background size, reads tuning values from the dictionary, and fills a fixed pool of hidden Flash
 * objects. On each physics step, FixedUpdate chooses a spawn probability from the race state and
 * fades the visible flashes. It reuses idle flashes by moving each to a random stored point with a
 * random size. The pool never grows, so the dictionary's "amount" caps how many flashes can be
 * visible at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraFlashEffect : MonoBehaviour
{
	/// <summary>
	/// One pooled flash: its sprite, its fade value from 0 to 1, and the size the sprite had when
	/// it was created.
	/// </summary>
	public class Flash
	{
		public Sprite sprite;
		public float alpha;
		public Vector2 originalSize;
		
		/// <summary>
		/// Builds the sprite from an atlas entry and turns on vertex colours so that SetAlpha can
		/// fade it. The render queue is written to the shared material, so every flash that uses
		/// that material gets the same queue.
		/// </summary>
		public static Flash Create(UIAtlas atlas, UISpriteData atlasSprite, Transform parent, Material material, Vector2 anchorPoint)
		{
			Sprite sprite = Sprite.Create(atlas, atlasSprite);
			sprite.anchorPoint = anchorPoint;
			sprite.EnableVertexColors();
			sprite.renderer.sharedMaterial = material;
			
			Flash flash = new Flash();
			flash.sprite = sprite;
			// Captured before any scaling, so each spawn in FixedUpdate works out the size from
			// this base and repeated spawns never compound the scale.
			flash.originalSize = sprite.size;
			
			sprite.transform.parent = parent;
			sprite.transform.localScale = Vector3.one;
			sprite.renderer.sharedMaterial.renderQueue = 2454; //Above dust effect or bike

			return flash;
		}
	}
	
	private Flash[] cameraFlashes;
	private float spawnRate = 0.1f;
	private float minScale;
	private float maxScale;
	private float startSpawnRate;
	private float defaultSpawnRate;
	private float finishSpawnRate;
	private float spawnRateFalloff;
	private float cameraFlashScale;
	private List<Vector2> positionList;

	public static CameraFlashEffect Create(MutableDictionary dict, Transform parentTransform, float backgroundWidth, float backgroundHeight, float scale)
	{
		GameObject root = new GameObject("Camera Flash Effect");
		CameraFlashEffect effect = root.AddComponent<CameraFlashEffect>();
		effect.Init(dict, parentTransform, backgroundWidth, backgroundHeight, scale);
		// Init has already run at this point, but in screenshot mode the object is left inactive,
		// so FixedUpdate never runs and no flash appears.
		root.SetActive(!DebugSettings.instance.screenshotMode);
		return effect;
	}
	
	private void Init(MutableDictionary dict, Transform parentTransform, float backgroundWidth, float backgroundHeight, float scale)
	{
		this.transform.parent = parentTransform;
		this.transform.localScale = Vector3.one;
		this.transform.localPosition = Vector3.zero;
		this.transform.localRotation = Quaternion.identity;
		this.cameraFlashScale = scale;
		
		positionList = new List<Vector2>();
		// Load all the SVGs
		MutableDictionary.Array svgs = (MutableDictionary.Array)dict["svgs"];
		for (int i = 0; i < svgs.Count; i++)
		{
			MutableDictionary item = (MutableDictionary)svgs[i];
			string fileName = (string)item["file"];
			int xoffset = (int)item["xoffset"];
			// Load the SVG data as paths etc so we can read it.
			SVGHandler svgData = SVGHandler.Load(Paths.AppContentDataPath + "/" + fileName, Vector2.zero);
			// Maps SVG document units to background units. For example, a document width of 1000
			// and a background width of 50 give a factor of 0.05. An ellipse centre at x 400 with
			// xoffset 100 then lands at (400 + 100) * 0.05 = 25, because the offset is added in
			// SVG units before scaling.
			float SVGToBackgroundWidthFactor = backgroundWidth / svgData.documentSize.x;
			float SVGToBackgroundHeightFactor = backgroundHeight / svgData.documentSize.y;
			
//			Because the level icons are blue without any symbols we can use safely use the ellipses only...
			foreach (SVGHandler.Ellipse ellipse in svgData.ellipses)
			{
				Vector2 point = ellipse.center;
				point.x += xoffset;
				point.x *= SVGToBackgroundWidthFactor;
				point.y *= SVGToBackgroundHeightFactor;
				positionList.Add(point);
			}
		}
		
		// Load all the sprites
		UIAtlas atlas = GameResources.LoadAtlas("Atlases/stadium");
				
		// Apply stadium lighting properties
		this.startSpawnRate = (float)dict["startSpawnRate"];
		this.defaultSpawnRate = (float)dict["defaultSpawnRate"];
		this.finishSpawnRate = (float)dict["finishSpawnRate"];
		this.spawnRateFalloff = (float)dict["spawnRateFalloff"];
		int amount = (int)dict["amount"];
		this.minScale = (float)dict["minScale"];
		this.maxScale = (float)dict["maxScale"];
		int numSprites = (int)dict["numSprites"];
		MutableDictionary.Array spriteCenters = (MutableDictionary.Array)dict["spriteCenters"];
		
		// The pool size is fixed here, and every entry is filled by the loop below.
		this.cameraFlashes = new Flash[amount];
		
		Material additiveDepthTestMaterial = GameResources.LoadMaterial("Materials/Additive Depth Test");
		additiveDepthTestMaterial.mainTexture = atlas.texture;
		
		for (int i = 0; i < amount; i++)
		{
			// Flashes cycle through the atlas sprites. With numSprites 3, flashes 0 to 5 use
			// camera_flash_01, 02, 03, 01, 02, 03. spriteCenters holds one x,y pair per sprite, so
			// it needs 2 * numSprites entries.
			int spriteIndex = i % numSprites;
			string spriteName = string.Format("camera_flash_{0:D2}", spriteIndex + 1);
			UISpriteData atlasSprite = atlas.GetSprite(spriteName);
			int x = (int)spriteCenters[2 * spriteIndex + 0];
			int y = (int)spriteCenters[2 * spriteIndex + 1];
			Vector2 anchorPoint = new Vector2();
			// Turns the pixel centre into a fraction of the sprite's original texture size. For
			// example, x 32 on a 64-pixel-wide sprite gives an anchor of 0.5.
			anchorPoint.x = (float)x / Platform.GetOriginalTextureSize(atlasSprite.width);
			anchorPoint.y = (float)y / Platform.GetOriginalTextureSize(atlasSprite.height);
			
			Flash flash = Flash.Create(atlas, atlasSprite, this.transform,
				additiveDepthTestMaterial, anchorPoint);
			flash.alpha = 0.0f;
			flash.sprite.SetAlpha(0);
			flash.sprite.gameObject.SetActive(false);
			this.cameraFlashes[i] = flash;
		}
	}
	
	/// <summary>
	/// While the game is paused nothing changes, so flashes freeze in the middle of their fade.
	/// </summary>
	private void FixedUpdate()
	{
		GameSystem sys = GameSystem.instance;
		if (sys.isPaused)
			return;
		
		Bike refBike = sys.bikeCamera.bikeToFollow;
		
		// Is the bike upside down or sideways?
		float bikeRot = refBike.bikeRotation;
		// bikeRotation is compared in radians. Any rotation beyond 105 degrees either way counts
		// as upside down.
		bool isBikeUpsideDown = ((bikeRot < -105.0f * Mathf.Deg2Rad) || (bikeRot > 105.0f * Mathf.Deg2Rad));
		
		if (LogicSystem.instance.isRaceClockRunning == false)
		{
			this.spawnRate = this.startSpawnRate;
		}
		else if (refBike.hasCrashed || isBikeUpsideDown || refBike.bikePos.x > sys.track.finishLinePosition)
		{
			this.spawnRate = this.finishSpawnRate;
		}
		else
		{
			// During a running race the rate only falls, by spawnRateFalloff per second, and stops
			// at defaultSpawnRate. For example, going from 0.5 to 0.1 at a falloff of 0.2 takes 2
			// seconds. A rate already below the default is left as it is.
			if (this.spawnRate > this.defaultSpawnRate)
			{
				this.spawnRate -= Time.deltaTime * this.spawnRateFalloff;
				if (this.spawnRate < this.defaultSpawnRate)
					this.spawnRate = this.defaultSpawnRate;
			}
		}
		
		// spawnRate works as a chance per step for each idle flash, so a rate of 0.1 lights about
		// one idle flash in ten on each step.
		for (int i = 0; i < this.cameraFlashes.Length; i++)
		{
			Flash flash = this.cameraFlashes[i];
			
			if (flash.alpha > 0)
			{
				// Fades at 10 units per second, so a flash goes from full alpha to hidden in about
				// 0.1 seconds and is then free to be reused.
				flash.alpha -= Time.deltaTime * 10.0f;
				
				if (flash.alpha <= 0.0f)
				{
					flash.sprite.gameObject.SetActive(false);
					flash.alpha = 0.0f;
				}
			}
			else if (Random.Range(0.0f, 1.0f) < this.spawnRate)
			{
				int posRand = Random.Range(0, this.positionList.Count);
				flash.sprite.transform.localPosition = this.positionList[posRand];
				float ranScale = UnityEngine.Random.Range(minScale, maxScale);
				// Scales from originalSize each time, so the final size is cameraFlashScale times
				// a random factor between minScale and maxScale.
				flash.sprite.size = this.cameraFlashScale * ranScale * flash.originalSize;
				
				flash.alpha = 1.0f;				
				flash.sprite.gameObject.SetActive(true);
				flash.sprite.ReMesh();
			}
			
			// Runs for every flash, idle ones included, turning alpha from 0–1 into a byte from 0
			// to 255.
			flash.sprite.SetAlpha((byte)(255 * flash.alpha));
		}
	}
}
