/*
 * Describes one skin piece: its BikePart, the skin id that selects its folder, its color overlays
 * and decals, and its placement (position, rotation, scales, hotspot). BikeSkin creates it with
 * the part constructor and, when isEnabled, calls LoadFromFile with the path from
 * GetDescriptorFile. That fills the placement and gives each color overlay its texture rects. The
 * nested Decal round-trips through ToDictionary and Parse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BikeSkinPart
{
	private BikePart m_part;
	private int width;
	private int height;
	private int m_id;
	private BikeSkinPart.ColorOverlay[] m_colors;
	private BikeSkinPart.Decal[] m_decals;
	public Vector2 position;
	public float degRotation;
	public float scaleX = 1f;
	public float scaleY = 1f;
	public float scale = 1f;
	public Vector2? hotspot;

	/// <summary>
	/// Deep-copies the color and decal arrays element by element. Placement fields are value types,
	/// so plain assignment copies them.
	/// </summary>
	public BikeSkinPart(BikeSkinPart other)
	{
		this.m_part = other.m_part;
		this.width = other.width;
		this.height = other.height;
		this.m_id = other.m_id;
		if (other.m_colors != null) {
			this.m_colors = new BikeSkinPart.ColorOverlay[other.m_colors.Length];
			for (int i = 0; i < this.m_colors.Length; i++) {
				this.m_colors[i] = new BikeSkinPart.ColorOverlay(other.m_colors[i]);
			}
		}
		if (other.m_decals != null) {
			this.m_decals = new BikeSkinPart.Decal[other.m_decals.Length];
			for (int j = 0; j < this.m_decals.Length; j++) {
				this.m_decals[j] = new BikeSkinPart.Decal(other.m_decals[j]);
			}
		}
		this.position = other.position;
		this.degRotation = other.degRotation;
		this.scaleX = other.scaleX;
		this.scaleY = other.scaleY;
		this.scale = other.scale;
		this.hotspot = other.hotspot;
	}

	/// <summary>
	/// The arrays are stored as given, not copied, so the caller's arrays become this part's state.
	/// </summary>
	public BikeSkinPart(BikePart part, int id, BikeSkinPart.ColorOverlay[] colors, BikeSkinPart.Decal[] decals)
	{
		this.m_part = part;
		this.m_id = id;
		this.m_colors = colors;
		this.m_decals = decals;
	}

	/// <summary>
	/// A negative id marks a disabled part; GetSkinPart's placeholder uses -1.
	/// </summary>
	public bool isEnabled {
		get {
			return this.m_id >= 0;
		}
	}

	/// <summary>
	/// A missing file returns false without logging. A parse error is logged and returns false, and
	/// fields set before the failure keep their new values.
	/// </summary>
	public bool LoadFromFile(string filepath)
	{
		if (!System.IO.File.Exists(filepath)) {
			return false;
		}
		try {
			MutableDictionary dict = new MutableDictionary(filepath);
			this.LoadFromDictionary(dict);
			return true;
		} catch (Exception ex) {
			Debug.LogException(ex);
		}
		return false;
	}

	protected virtual void LoadFromDictionary(MutableDictionary dict)
	{
		// The offset is scaled by a fixed factor, with x negated, then rotated by degRotation
		// about the z axis and added to posX/posY. For example, degRotation 90 and offset (100,0)
		// give (-0.675,0), which rotates to (0,-0.675), so the position becomes (posX,
		// posY-0.675).
		this.degRotation = (float)dict["degRotation"];
		Vector3 a = Vector3.zero;
		a.x = -((float)dict["offset"]["x"] * 0.00675f);
		a.y = (float)dict["offset"]["y"] * 0.00675f;
		a = Quaternion.AngleAxis(this.degRotation, Vector3.forward) * a;
		this.position.x = (float)dict["posX"] + a.x;
		this.position.y = (float)dict["posY"] + a.y;
		if (dict.HasKey("scaleX")) {
			this.scaleX = (float)dict["scaleX"];
		}
		if (dict.HasKey("scaleY")) {
			this.scaleY = (float)dict["scaleY"];
		}
		if (dict.HasKey("scale")) {
			this.scale = (float)dict["scale"];
		}
		if (dict.HasKey("hotspot")) {
			this.hotspot = new Vector2?(new Vector2((float)dict["hotspot"]["x"], (float)dict["hotspot"]["y"]));
		}
		if (dict.HasKey("layers")) {
			MutableDictionary mutableDictionary = (MutableDictionary)dict["layers"];
			// The base rect is read from the "base" key plus the platform's texture-quality
			// suffix. It becomes every overlay's baseRect.
			Rect baseRect = new Rect((float)mutableDictionary["base" + Platform.GetTextureQualitySuffix()]["x"], (float)mutableDictionary["base" + Platform.GetTextureQualitySuffix()]["y"], (float)mutableDictionary["base" + Platform.GetTextureQualitySuffix()]["w"], (float)mutableDictionary["base" + Platform.GetTextureQualitySuffix()]["h"]);
			// The layer count treats the entries after the base one as groups of three. For
			// example, 7 entries give 2 layers.
			int num = (mutableDictionary.Count - 1) / 3;
			// Default overlays are created only when no colors were supplied: slots 0 and 1 are
			// yellow and the rest mid grey.
			if (this.m_colors == null) {
				this.m_colors = new BikeSkinPart.ColorOverlay[num];
				for (int i = 0; i < this.m_colors.Length; i++) {
					this.m_colors[i] = new BikeSkinPart.ColorOverlay((i <= 1) ? Color.yellow : new Color(0.5f, 0.5f, 0.5f, 1f));
				}
			}
			// Only the first min(layers, colors) overlays get rects. A missing layer entry leaves
			// that overlay's rects unset.
			int num2 = Mathf.Min(num, this.m_colors.Length);
			for (int j = 0; j < num2; j++) {
				MutableDictionary mutableDictionary2 = (MutableDictionary)mutableDictionary[string.Empty + j + Platform.GetTextureQualitySuffix()];
				if (mutableDictionary2 != null) {
					this.m_colors[j].rect = new Rect((float)mutableDictionary2["x"], (float)mutableDictionary2["y"], (float)mutableDictionary2["w"], (float)mutableDictionary2["h"]);
					this.m_colors[j].baseRect = baseRect;
				}
			}
		}
	}

	/// <summary>
	/// Returns a path without AppContentDataPath, for example "Skins/bike3/Bike" for the Bike part
	/// with id 3.
	/// </summary>
	public string GetImageFile()
	{
		return "Skins/" + this.GetTypeOfPart() + this.m_id + "/" + Enum.GetName(typeof(BikePart), this.m_part);
	}

	/// <summary>
	/// Only the six wheel, frame and suspension parts map to "bike"; every other part, including
	/// Head and Body, maps to "rider".
	/// </summary>
	private string GetTypeOfPart()
	{
		switch (this.m_part) {
			case BikePart.FrontSuspensionCover:
			case BikePart.Bike:
			case BikePart.RearSuspension:
			case BikePart.FrontSuspension:
			case BikePart.RearWheel:
			case BikePart.FrontWheel:
				return "bike";
			default:
				return "rider";
		}
	}

	/// <summary>
	/// Left and right limbs share one descriptor and both wheels share Wheel.json; other parts use
	/// their enum name. For example, LeftFoot with id 2 gives
	/// AppContentDataPath/Skins/rider2/Foot.json.
	/// </summary>
	public string GetDescriptorFile()
	{
		string arg;
		switch (this.m_part) {
			case BikePart.RightShoulder:
			case BikePart.LeftShoulder:
				arg = "Shoulder";
				break;
			case BikePart.RightLeg:
			case BikePart.LeftLeg:
				arg = "Leg";
				break;
			case BikePart.RightFoot:
			case BikePart.LeftFoot:
				arg = "Foot";
				break;
			case BikePart.RightHand:
			case BikePart.LeftHand:
				arg = "Hand";
				break;
			case BikePart.RearWheel:
			case BikePart.FrontWheel:
				arg = "Wheel";
				break;
			default:
				arg = Enum.GetName(typeof(BikePart), this.part);
				break;
		}
		return string.Concat(new object[]{
			Paths.AppContentDataPath,
			"/Skins/",
			this.GetTypeOfPart(),
			this.bikeId,
			"/",
			arg,
			".json"
		});
	}

	public int bikeId {
		get {
			return this.m_id;
		}
	}

	public BikePart part {
		get {
			return this.m_part;
		}
	}

	/// <summary>
	/// Returns the internal array itself, so BikeSkin.SetColor and SetColors change this part in
	/// place.
	/// </summary>
	public BikeSkinPart.ColorOverlay[] colors {
		get {
			return this.m_colors;
		}
	}

	public BikeSkinPart.Decal[] decals {
		get {
			return this.m_decals;
		}
		set {
			this.m_decals = value;
		}
	}

	/// <summary>
	/// rect marks the layer's region and baseRect the base layer's region; both are set by
	/// LoadFromDictionary.
	/// </summary>
	public class ColorOverlay
	{
		public Rect rect;
		public Rect baseRect;
		public int height;
		public int width;
		public Color color;

		public ColorOverlay(Color color)
		{
			this.color = color;
		}

		public ColorOverlay(BikeSkinPart.ColorOverlay other)
		{
			this.rect = other.rect;
			this.baseRect = other.baseRect;
			this.height = other.height;
			this.width = other.width;
			this.color = other.color;
		}
	}

	public class Decal
	{
		public string id;
		public Vector2 offset;
		public BikePart forPart;

		public Decal(BikeSkinPart.Decal other)
		{
			this.id = other.id;
			this.offset = other.offset;
			this.forPart = other.forPart;
		}

		public Decal(string id, Vector2 offset, BikePart forPart)
		{
			this.id = id;
			this.offset = offset;
			this.forPart = forPart;
		}

		/// <summary>
		/// Produces the shape Parse reads back: id, a nested "offset" with x and y, and forPart as
		/// its enum name.
		/// </summary>
		public Dictionary<string, object> ToDictionary()
		{
			return new Dictionary<string, object> {
				{
					"id",
					this.id
				},
				{
					"offset",
					new Dictionary<string, object> {
						{
							"x",
							this.offset.x
						},
						{
							"y",
							this.offset.y
						}
					}
				},
				{
					"forPart",
					Enum.GetName(typeof(BikePart), this.forPart)
				}
			};
		}

		public string GetImageFile()
		{
			string text = this.id;
			return "Skins/Decals/" + text;
		}

		/// <summary>
		/// A null array gives null rather than an empty list, which lets BikeSkin.ToDictionary omit
		/// the key.
		/// </summary>
		public static List<object> ConvertToJsonStructure(BikeSkinPart.Decal[] decals)
		{
			if (decals == null) {
				return null;
			}
			List<object> list = new List<object>(decals.Length);
			for (int i = 0; i < decals.Length; i++) {
				list.Add(decals[i].ToDictionary());
			}
			return list;
		}

		/// <summary>
		/// Returns null for a null dict, a null id or an unknown forPart. The offset is read from
		/// the nested "offset" that ToDictionary writes.
		/// </summary>
		public static BikeSkinPart.Decal Parse(MutableDictionary decalDict)
		{
			if (decalDict == null) {
				return null;
			}
			// This starting value is always overwritten by the out argument below.
			BikePart forPart = BikePart.RightHand;
			string text = (string)decalDict["id"];
			if (text == null) {
				Debug.LogError("decal can not have a null id: " + decalDict.Serialize());
				return null;
			}
			if (!BikeSkinPart.Decal.EnumTryParse<BikePart>((string)decalDict["forPart"], out forPart)) {
				Debug.LogError("part (" + text + ") : " + forPart + " could not be parsed");
				return null;
			}
			MutableDictionary.Wrapper_DoNotUseDirectly wrapper_DoNotUseDirectly = decalDict["offset"]["x"];
			MutableDictionary.Wrapper_DoNotUseDirectly wrapper_DoNotUseDirectly2 = decalDict["offset"]["y"];
			return new BikeSkinPart.Decal(text, new Vector2((float)wrapper_DoNotUseDirectly, (float)wrapper_DoNotUseDirectly2), forPart);
		}

		/// <summary>
		/// Catches any exception from Enum.Parse, including one for a null string. On failure it
		/// returns false and the enum's default value.
		/// </summary>
		private static bool EnumTryParse<TEnum>(string value, out TEnum result) where TEnum : struct
		{
			bool result2;
			try {
				Type typeFromHandle = typeof(TEnum);
				result = (TEnum)((object)Enum.Parse(typeFromHandle, value));
				result2 = true;
			} catch {
				result = default(TEnum);
				result2 = false;
			}
			return result2;
		}
	}
}
