/*
 * Paints a number plate into a bike's atlas texture and drives a short rocket-flame effect.
 * AddPlate asks the shared PlateRenderManager to render the plate text. Update then polls for the
 * rendered texture each frame until it arrives, and ApplyPlate blends it once into the bike's
 * material texture, setting platePaintedOnBike so polling stops. The rocketEnabled setter arms a
 * countdown that Update drains to show or hide the flames CreateRocket builds, and OnDestroy
 * releases the plate request.
 */
using UnityEngine;
using CameraExtensionMethods;

public class BikeNode 
{
	protected HeadAnimation headAnimation;
	
	public Material spriteMaterial;
	AnimatedSprite rocketFlames;
	
	public void AddPlate(Rect bikeInAtlas, string numberPlateText, Vector2? plateOffset)
	{
		// Null or empty text counts as already painted, so nothing is requested and Update never
		// polls.
		this.plateText = numberPlateText ?? string.Empty;
		platePaintedOnBike = string.IsNullOrEmpty(this.plateText);
		
		if (!platePaintedOnBike)
		{
			this.plateOffset = plateOffset.HasValue ? plateOffset.Value : new Vector2(0f, 0f);
			this.bikeInAtlas = bikeInAtlas;
			MonoSingleton<PlateRenderManager>.instance.StartRenderPlateIfNecessary(numberPlateText);
		}
	}
	
	private Rect bikeInAtlas;
	private Vector2 plateOffset;
	
	protected bool platePaintedOnBike;
	string plateText;
		
	void ApplyPlate(Texture2D plateTexture)
	{
		Texture2D bikeTexture = (Texture2D)spriteMaterial.mainTexture;
		Color32[] maintexBuffer = bikeTexture.GetPixels32();
		Color32[] plateBuffer = plateTexture.GetPixels32();
	
		Rect bikeRect = bikeInAtlas;
		// bikeInAtlas holds normalized atlas coordinates; x 0.25 on a 1024-pixel-wide texture
		// becomes pixel 256.
		bikeRect.x = bikeInAtlas.x*bikeTexture.width;
		bikeRect.y = bikeInAtlas.y*bikeTexture.height;
		bikeRect.width = bikeInAtlas.width*bikeTexture.width;
		bikeRect.height = bikeInAtlas.height*bikeTexture.height;

		float texScale = Platform.textureScale;

		Vector2 plateCoordinates;
		// Centers the plate in the bike's rect, then shifts it by plateOffset scaled by
		// Platform.textureScale; a 200-pixel bike and a 64-pixel plate give a centering term of
		// 68. The vertical terms enter with the opposite sign.
		plateCoordinates.x = bikeRect.x + plateOffset.x * texScale + (bikeRect.width-plateTexture.width)/2f;
		plateCoordinates.y = -bikeRect.y - plateOffset.y * texScale - (bikeRect.height-plateTexture.height)/2f;

		ColorUtil.AlphaBlend(
			alpha:			0.8f, 
			overlay:		plateBuffer, 
			overlayRect:	new Rect(0f, 0f, plateTexture.width, plateTexture.height), 
			dst:			maintexBuffer, 
			dstRect:		new Rect(0f, 0f, bikeTexture.width, bikeTexture.height), 
			offset_x:		Mathf.RoundToInt(plateCoordinates.x), 
			offset_y:		Mathf.RoundToInt(plateCoordinates.y));

		bikeTexture.SetPixels32(maintexBuffer);
		// The second true makes the texture no longer readable, so its pixels cannot be read back
		// for a second blend.
		bikeTexture.Apply(true, true);
	}
		
	void FinalizePlate()
	{
		Texture2D plateTexture = MonoSingleton<PlateRenderManager>.instance.PollPlate(plateText);
		
		if (plateTexture)
		{
			ApplyPlate(plateTexture);
			platePaintedOnBike = true;
		}		
	}
	
	public void Update()
	{
		if (!platePaintedOnBike)
		{
			FinalizePlate();
		}

		// Flames stay visible only while burn time remains.
		rocketDurationLeft = Mathf.Max(rocketDurationLeft - Time.deltaTime, 0f);
		if (rocketFlames != null)
			rocketFlames.renderer.enabled = rocketDurationLeft > 0f;
	}
	
	public void OnDestroy()
	{
		if (MonoSingleton<PlateRenderManager>.hasInstance)
		{
			MonoSingleton<PlateRenderManager>.instance.CannotCareLessAboutPlate(plateText);
		}
	}
	
	public void SetRenderQueue(int renderQueue)
	{			
		spriteMaterial.renderQueue = renderQueue;
		
		if (rocketFlames == null)
			return;
		Material rocketMaterial = rocketFlames.renderer.sharedMaterial;
		int rocketOffset = 3;
		// The flames use a queue three slots after the bike, so they are drawn later.
		rocketMaterial.renderQueue = renderQueue + rocketOffset;
	}

	float rocketDurationLeft;
	bool _rocketEnabled;
	public bool rocketEnabled
	{
		set
		{
			// Only the false-to-true edge starts a 0.5-second burn, and the true-to-false edge
			// cuts it, so holding true shows flames for only 0.5 seconds.
			if (!_rocketEnabled && value)
			{
				rocketDurationLeft = 0.5f;
			}
			else if (_rocketEnabled && !value)
			{
				rocketDurationLeft = 0f;
			}
			_rocketEnabled = value;
		}
		get
		{
			return _rocketEnabled;
		}
	}
	
	protected void CreateRocket(Transform attachee, MutableDictionary dict)
	{
		MutableDictionary rocketDict = (MutableDictionary)dict["rocket"];
		
		if (rocketDict != null)
		{
			rocketFlames = AnimatedSprite.Create("flames", "rocket_flames", "Materials/Additive No Depth Test") as AnimatedSprite;
			rocketFlames.transform.parent = attachee;
			rocketFlames.transform.localPosition = new Vector3((float)rocketDict["x"], (float)rocketDict["y"], 0f);
			rocketFlames.transform.rotation = Quaternion.Euler(0f, 0f, (float)rocketDict["rotation"]);
			rocketFlames.size = (float)rocketDict["scale"] * rocketFlames.size * 0.00675f;
			rocketFlames.timeBetweenFrames = 0.01f;
			rocketFlames.renderer.enabled = false;

			AnimatedSprite.Settings flameAnimationSettings = new AnimatedSprite.Settings();
			// One column of four rows gives four frames, advanced every 0.01 seconds.
			flameAnimationSettings.columns = 1;
			flameAnimationSettings.rows = 4;
			flameAnimationSettings.frameCount = 4;
			rocketFlames.BuildAnimation(flameAnimationSettings);
		}

	}
				
}
