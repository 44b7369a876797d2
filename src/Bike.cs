/*
 * Abstract base for a bike-and-rider component. Subclasses supply the parts indexer, the jump and
 * landing flags, and the positions the shadows follow. Awake creates the dust emitter before Setup
 * gives it the track and colour and before SetPlayerStartNumber sets its render queues. Setup also
 * builds both shadow objects and the engine. Each frame, LateUpdate moves the shadows to the
 * current bike and rider positions.
 */
using UnityEngine;

public abstract class Bike : MonoBehaviour
{
    public const int NumBikes = 7;
    public static readonly int defaultClass = 0;

    
    public float loadConstant = 100000;
    public BikeSound.RiderVoice voice = BikeSound.RiderVoice.Male;
    public MutableDictionary environmentInfo;
    public SimpleShadow bikeShadow;
    public SimpleShadow riderShadow;
	
	[SerializeField] private DustEmitter dustPrefab;
	public DustEmitter dust { get; private set; }
	
    public Engine engine;

    public Vector2 riderPos { get; protected set; }
    public Vector2 bikePos { get; protected set; }
    public float bikeRotation { get; protected set; }
    public Vector2 riderVelocity { get; protected set; }
	public bool riderIsInContact = false;
	public bool riderTorsoIsInContact = false;

    public bool hasCameraFocus
    {
        // True only while the shared bike camera follows this instance.
        get { return MonoSingleton<GameSystem>.instance.bikeCamera.bikeToFollow == this; }
    }

    public int playerStartNumber { get; private set; }
    public void SetPlayerStartNumber(int value)
    {
        // Clamps to 0..NumBikes inclusive. Each player gets a block of 4 render queues, so player
        // 2 puts the bike node at 3009 and the dust at 3010 and 3011.
        playerStartNumber = Mathf.Clamp(value, 0, NumBikes);

        int numBikeSprites = 4;
        int groupOffset = playerStartNumber * numBikeSprites;
        SetBikeNodeRenderQueue(3001 + groupOffset);
        dust.SetRenderQueue(3002 + groupOffset, 3003 + groupOffset);
    }

    protected void SetBikeNodeRenderQueue(int renderQueue)
    {
        bikeNode.SetRenderQueue(renderQueue);
    }

    public BikeNode bikeNode;
    public int bikeClass;

    public bool isReplay { get; protected set; }

    public bool isThrottling { get; protected set; }
    public abstract BikeSprite this[BikePart part] { get; }

    public bool hasCrashed { get; set; }

    public Transform bikeTransform { get; private set; }
    
    public abstract bool isJumping { get; }
    public abstract bool isLanding { get; }

    protected Bike()
        : base()
    {
    }
	
	protected virtual void Awake()
	{
		// Created in Awake so dust exists before Setup and SetPlayerStartNumber use it.
		dust = Instantiate(dustPrefab) as DustEmitter;
		dust.name = "DustEmitter";
		transform.AddChild(dust.transform);
	}

    void OnDestroy()
    {
        if (bikeNode != null)
            bikeNode.OnDestroy();
    }

    public void Setup(Track track, MutableDictionary environmentInfo, int bikeClass)
    {
        var debugSettings = DebugSettings.instance;

        this.bikeClass = bikeClass;

        bikeTransform = transform;

        GameObject go;

        go = new GameObject("Bike Shadow");
        bikeShadow = go.AddComponent<SimpleShadow>();
        bikeShadow.Setup(track, 1.7f, 2.8f, 5, 1, environmentInfo);
        bikeShadow.offset = new Vector3(-0.1f, 0.0f, -0.05f);
        bikeShadow.gameObject.SetActive(!EasterEggManager.useAracuanBike);


        go = new GameObject("Rider Shadow");
        riderShadow = go.AddComponent<SimpleShadow>();
        riderShadow.Setup(track, 0.5f, 2, 5, 1, environmentInfo);
        riderShadow.offset = new Vector3(0.16f, 0.0f, -0.7f);

        dust.track = track;

        go = Instantiate(GameResources.LoadPrefab("Engine_4Stroke")) as GameObject;
		engine = go.GetComponent<Engine>();
        Transform engineTransform = engine.transform;
        // The engine is parented to the bike sprite so it moves with it; the parts indexer must
        // already return a sprite at this point.
        engineTransform.parent = this[BikePart.Bike].sprite.transform;
        engineTransform.position = Vector3.zero;

        // The default Color leaves alpha at 0; only r, g and b are set, from the x, y and z of the
        // environment's dustColor.
        Color dustColor = new Color();
        dustColor.r = (float)environmentInfo["dustColor"]["x"];
        dustColor.g = (float)environmentInfo["dustColor"]["y"];
        dustColor.b = (float)environmentInfo["dustColor"]["z"];
        dust.SetColor(dustColor);

        bikeShadow.gameObject.SetActive(!debugSettings.hideBikes);
        riderShadow.gameObject.SetActive(!debugSettings.hideBikes);
        gameObject.SetActive(!debugSettings.hideBikes);
    }

    public void CameraFocusHasChanged()
    {
        // Tells the dust emitter whether the camera now follows this bike.
        dust.SetHasCameraFocus(hasCameraFocus);
    }

    protected virtual void Update()
    {
        if (bikeNode != null)
			bikeNode.Update();
    }

    protected virtual void LateUpdate()
    {
        if (bikeShadow)
            bikeShadow.UpdateShadow(new Vector3(bikePos.x, bikePos.y, transform.position.z));

        if (riderShadow)
            riderShadow.UpdateShadow(new Vector3(riderPos.x, riderPos.y, transform.position.z));
    }
}
