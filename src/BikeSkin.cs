/*
 * Builds and edits the skin of a bike and rider from settings dictionaries stored as
 * Skins/<type><id>/settings.json. The constructors load settings and pass them to SetupSkin.
 * SetupSkin fills availableDecals from the top-level "decals" list and turns each "parts" entry
 * into a BikeSkinPart keyed by BikePart; the constructors then apply default colors. ChangeParts,
 * ReplacePart and ReplaceSkinSet swap in parts from other settings while keeping the current
 * colors. ToDictionary writes the skin back in the shape SetupSkin reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BikeSkin
{
	/// <summary>
	/// LoadPart stores the head part here and also under BikePart.Head in skinParts, as the same
	/// object.
	/// </summary>
	public HeadSkinPart head;
	public Dictionary<BikePart, BikeSkinPart.Decal> availableDecals;
	public int bikeNumber;
	public string numberPlateText;
	public Dictionary<BikePart, BikeSkinPart> skinParts = new Dictionary<BikePart, BikeSkinPart>();

	/// <summary>
	/// Makes a deep copy: decals, color overlays and parts are duplicated through their copy
	/// constructors, so editing the copy leaves other unchanged.
	/// </summary>
	public BikeSkin(BikeSkin other)
	{
		this.head = ((other.head != null) ? new HeadSkinPart(other.head) : null);
		this.bikeNumber = other.bikeNumber;
		this.numberPlateText = other.numberPlateText;
		// A null availableDecals in the source stays null in the copy.
		if (other.availableDecals != null) {
			this.availableDecals = new Dictionary<BikePart, BikeSkinPart.Decal>();
			foreach (var item in other.availableDecals) {
				this.availableDecals.Add(item.Key, new BikeSkinPart.Decal(item.Value));
			}
		}
		foreach (var item2 in other.skinParts) {
			// When the source's Head entry is the same object as other.head, the new head copy is
			// reused, so the copy keeps head and skinParts[Head] identical. Otherwise the entry is
			// copied as a plain BikeSkinPart.
			this.skinParts.Add(item2.Key, (item2.Key == BikePart.Head && this.head != null && item2.Value == other.head) ? this.head : new BikeSkinPart(item2.Value));
		}
	}

	/// <summary>
	/// Builds from one combined dictionary and applies no default colors.
	/// </summary>
	public BikeSkin(MutableDictionary composite)
	{
		this.availableDecals = new Dictionary<BikePart, BikeSkinPart.Decal>();
		this.SetupSkin(composite);
	}

	public static Color32 defaultPrimaryColor = ColorUtil.HexToColor("ffd800");
	public static Color32 defaultSecondaryBikeColor = ColorUtil.HexToColor("4156a3");
	public static Color32 defaultSecondaryRiderColor = ColorUtil.HexToColor("ffffff");

	/// <summary>
	/// Bike settings are loaded first by this(bikeId), then rider settings are layered on top.
	/// SetColor(true, ...) then touches rider parts only, and only their first two color slots.
	/// </summary>
	public BikeSkin(int bikeId, int riderId) : this(bikeId)
	{
		MutableDictionary newSkin = BikeSkin.LoadSettingsDictionary(riderId, "rider");
		this.SetupSkin(newSkin);
		this.SetColor(true, new Color?[] {
			defaultPrimaryColor,
			defaultSecondaryRiderColor
		});
	}

	public BikeSkin(int bikeId)
	{
		this.availableDecals = new Dictionary<BikePart, BikeSkinPart.Decal>();
		MutableDictionary newSkin = BikeSkin.LoadSettingsDictionary(bikeId, "bike");
		this.SetupSkin(newSkin);
		// false limits the defaults to non-rider parts, so rider colors loaded with the settings
		// are kept here.
		this.SetColor(false, new Color?[] {
			defaultPrimaryColor,
			defaultSecondaryBikeColor
		});
	}

	/// <summary>
	/// Loads the new set and, for each part that exists in both skins, overwrites the leading
	/// entries of its "colors" list with the current colors before applying it, so the current
	/// colors survive the swap. For example, 3 current colors against 2 in the file replace both
	/// file entries. Parts whose settings have no "colors" key take the file's values.
	/// </summary>
	public void ChangeParts(int id, string type)
	{
		if (type == "bike") {
			this.bikeNumber = id;
		}
		MutableDictionary mutableDictionary = BikeSkin.LoadSettingsDictionary(id, type);
		MutableDictionary mutableDictionary2 = (MutableDictionary)mutableDictionary["parts"];
		foreach (KeyValuePair<string, object> keyValuePair in mutableDictionary2.hashtable) {
			Dictionary<string, object> dictionary = (Dictionary<string, object>)keyValuePair.Value;
			if (!dictionary.ContainsKey("colors")) {
				continue;
			}
			List<object> list = dictionary["colors"] as List<object>;
			// Enum.Parse throws if the settings name a part that BikePart does not define.
			BikePart key = (BikePart)((int)Enum.Parse(typeof(BikePart), keyValuePair.Key));
			if (this.skinParts.ContainsKey(key) && list != null) {
				BikeSkinPart bikeSkinPart = this.skinParts[key];
				int num = 0;
				while (bikeSkinPart.colors != null && num < Mathf.Min(list.Count, bikeSkinPart.colors.Length)) {
					list[num] = ColorUtil.ColorToHex(bikeSkinPart.colors[num].color);
					num++;
				}
			}
		}
		this.ReplaceSkinSet(mutableDictionary);
	}

	/// <summary>
	/// Builds the path as AppContentDataPath/Skins/ + type + id + /settings.json; for example, type
	/// "bike" and id 3 give .../Skins/bike3/settings.json. On any exception it loads id 0 instead
	/// and stores the requested id under "id". If id 0 also fails, the exception propagates.
	/// </summary>
	public static MutableDictionary LoadSettingsDictionary(int id, string type)
	{
		string text = Paths.AppContentDataPath + "/Skins/";
		MutableDictionary result;
		try {
			result = new MutableDictionary(text + type + id + "/settings.json");
		} catch {
			Debug.LogError(text + type + id + "/settings.json not found, using id=0 instead");
			result = new MutableDictionary(text + type + 0 + "/settings.json");
			result["id"] = id;
		}
		return result;
	}

	/// <summary>
	/// The part must already be in skinParts, because its colors are read through the indexer. The
	/// colors are captured before SetupSkinPart replaces the entry, then copied into the new part.
	/// </summary>
	public void ReplacePart(BikePart part, int id, string type)
	{
		string name = Enum.GetName(typeof(BikePart), part);
		MutableDictionary skinSource = BikeSkin.LoadSettingsDictionary(id, type);
		MutableDictionary mutableDictionary = (MutableDictionary)skinSource["parts"];
		if (mutableDictionary != null) {
			BikeSkinPart.ColorOverlay[] colors = this.skinParts[part].colors;
			MutableDictionary skin = (MutableDictionary)mutableDictionary[name];
			this.SetupSkinPart(skin, name);
			BikeSkin.SetColors(colors, this.skinParts[part]);
		}
	}

	/// <summary>
	/// Copies only color values, not rects, over the shorter of the two arrays. A null on either
	/// side does nothing.
	/// </summary>
	private static void SetColors(BikeSkinPart.ColorOverlay[] sourceColors, BikeSkinPart destination)
	{
		if (sourceColors != null && destination.colors != null) {
			int num = Mathf.Min(destination.colors.Length, sourceColors.Length);
			for (int i = 0; i < num; i++) {
				destination.colors[i].color = sourceColors[i].color;
			}
		}
	}

	/// <summary>
	/// Parts missing from otherSkin, and parts without colors, are left unchanged.
	/// </summary>
	public void CopyColorsFromSkin(BikeSkin otherSkin)
	{
		foreach (KeyValuePair<BikePart, BikeSkinPart> keyValuePair in this.skinParts) {
			if (otherSkin.skinParts.ContainsKey(keyValuePair.Key) && keyValuePair.Value.colors != null) {
				BikeSkinPart bikeSkinPart = otherSkin.skinParts[keyValuePair.Key];
				BikeSkin.SetColors(bikeSkinPart.colors, keyValuePair.Value);
			}
		}
	}

	/// <summary>
	/// Walks every BikePart value. Each non-null entry in paramColors overwrites the slot with the
	/// same index, so (null, red) changes only the second slot. Extra entries beyond a part's color
	/// count are ignored.
	/// </summary>
	public void SetColor(bool rider, params Color?[] paramColors)
	{
		foreach (object obj in Enum.GetValues(typeof(BikePart))) {
			BikePart part = (BikePart)obj;
			BikeSkinPart skinPart = this.GetSkinPart(part);
			if (skinPart == null || rider != this.IsRiderPart(part)) {
				continue;
			}
			BikeSkinPart.ColorOverlay[] colors = skinPart.colors;
			if (colors != null) {
				for (int i = 0; i < paramColors.Length && i < colors.Length; i++) {
					if (paramColors[i] != null) {
						colors[i].color = (Color)paramColors[i];
					}
				}
			}
		}
	}

	/// <summary>
	/// These ten parts are treated as rider parts; every other part counts as bike for SetColor.
	/// </summary>
	private bool IsRiderPart(BikePart part)
	{
		switch (part) {
			case BikePart.RightHand:
			case BikePart.RightShoulder:
			case BikePart.RightFoot:
			case BikePart.RightLeg:
			case BikePart.Head:
			case BikePart.Body:
			case BikePart.LeftHand:
			case BikePart.LeftShoulder:
			case BikePart.LeftFoot:
			case BikePart.LeftLeg:
				return true;
		}
		return false;
	}

	/// <summary>
	/// For each part named in target's "parts", the old entry and any available decal keyed to that
	/// part are removed first. SetupSkin then reloads them, while parts the new set does not
	/// mention keep their old entries. Names are taken from dictionary keys or, if "parts" is an
	/// array, from its elements.
	/// </summary>
	public void ReplaceSkinSet(MutableDictionary target)
	{
		MutableDictionary mutableDictionary = (MutableDictionary)target["parts"];
		MutableDictionary.Array array = (MutableDictionary.Array)target["parts"];
		IEnumerable enumerable = null;
		if (mutableDictionary != null) {
			enumerable = mutableDictionary.Keys;
		} else if (array != null) {
			enumerable = array;
		}
		if (enumerable != null) {
			foreach (object obj in enumerable) {
				BikePart key;
				// Names that do not parse to a BikePart are skipped rather than treated as errors.
				if (BikeSkin.EnumTryParse<BikePart>(obj as string, out key)) {
					this.skinParts.Remove(key);
					this.availableDecals.Remove(key);
				}
			}
			this.SetupSkin(target);
		}
	}

	private void SetupSkin(MutableDictionary skin)
	{
		// The current number plate text is passed as the fallback when the dictionary has none.
		this.numberPlateText = skin["number plate"].WithDefault(this.numberPlateText);
		MutableDictionary.Array array = (MutableDictionary.Array)skin["decals"];
		// Decals that fail to parse or have a null id are skipped. A later decal for the same
		// forPart replaces an earlier one.
		for (int i = 0; array != null && i < array.Count; i++) {
			MutableDictionary decalDict = (MutableDictionary)array[i];
			BikeSkinPart.Decal decal = BikeSkinPart.Decal.Parse(decalDict);
			if (decal != null && decal.id != null) {
				this.availableDecals[decal.forPart] = decal;
			}
		}
		MutableDictionary mutableDictionary = (MutableDictionary)skin["parts"];
		if (mutableDictionary != null) {
			foreach (string text in mutableDictionary.Keys) {
				MutableDictionary skin2 = (MutableDictionary)mutableDictionary[text];
				this.SetupSkinPart(skin2, text);
			}
		} else {
			Debug.LogError("parts must be either stored in a list or dictionary");
		}
	}

	/// <summary>
	/// A FrontSuspension with id 0 is stored as FrontSuspensionCover, which matches the sprite
	/// fallback in BikePhysFrame. A missing or empty "colors" list leaves colors null, so
	/// LoadFromDictionary creates defaults. Decal entries that fail to parse leave null slots in
	/// the decal array.
	/// </summary>
	private void SetupSkinPart(MutableDictionary part, string partName)
	{
		int num = (int)part["id"];
		if (partName == "FrontSuspension" && num == 0) {
			partName = "FrontSuspensionCover";
		}
		BikeSkinPart.ColorOverlay[] array = null;
		MutableDictionary.Array array2 = (MutableDictionary.Array)part["colors"];
		if (array2 != null && array2.Count > 0) {
			array = new BikeSkinPart.ColorOverlay[array2.Count];
			for (int i = 0; i < array2.Count; i++) {
				array[i] = new BikeSkinPart.ColorOverlay(ColorUtil.HexToColor((string)array2[i]));
			}
		}
		// bikeNumber follows the id of the Bike part whenever that part is loaded.
		if (partName == "Bike") {
			this.bikeNumber = num;
		}
		BikeSkinPart.Decal[] array3 = null;
		MutableDictionary.Array array4 = (MutableDictionary.Array)part["decals"];
		if (array4 != null && array4.Count > 0) {
			array3 = new BikeSkinPart.Decal[array4.Count];
			for (int j = 0; j < array4.Count; j++) {
				BikeSkinPart.Decal decal = BikeSkinPart.Decal.Parse((MutableDictionary)array4[j]);
				if (decal != null) {
					array3[j] = decal;
				}
			}
		}
		this.LoadPart(partName, num, array, array3);
	}

	private void LoadPart(string bikePart, int skinId, BikeSkinPart.ColorOverlay[] colors, BikeSkinPart.Decal[] decals)
	{
		BikePart part;
		if (BikeSkin.EnumTryParse<BikePart>(bikePart, out part)) {
			this.LoadPart(part, skinId, colors, decals);
		} else {
			Debug.LogError("part: " + bikePart + " could not be parsed");
		}
	}

	/// <summary>
	/// The part is stored even when it is disabled (negative id) or its descriptor fails to load. A
	/// failed load is only logged, and the part keeps its default placement.
	/// </summary>
	private void LoadPart(BikePart part, int skinId, BikeSkinPart.ColorOverlay[] colors, BikeSkinPart.Decal[] decals)
	{
		BikeSkinPart bikeSkinPart = null;
		if (part == BikePart.Head) {
			this.head = new HeadSkinPart(skinId, colors, decals);
			bikeSkinPart = this.head;
		} else {
			bikeSkinPart = new BikeSkinPart(part, skinId, colors, decals);
		}
		if (bikeSkinPart.isEnabled) {
			string descriptorFile = bikeSkinPart.GetDescriptorFile();
			if (!bikeSkinPart.LoadFromFile(descriptorFile)) {
				Debug.LogError("Failed to load bike skin part \"" + descriptorFile + "\".");
			}
		}
		this.skinParts[part] = bikeSkinPart;
	}

	/// <summary>
	/// Returns null for absent parts, except the two front suspension variants. For those, a
	/// disabled placeholder with id -1 is built on each call and never stored.
	/// </summary>
	public BikeSkinPart GetSkinPart(BikePart part)
	{
		BikeSkinPart result = null;
		if (this.skinParts.ContainsKey(part)) {
			result = this.skinParts[part];
		} else if (part == BikePart.FrontSuspensionCover || part == BikePart.FrontSuspension) {
			result = new BikeSkinPart(part, -1, null, null);
		}
		return result;
	}

	/// <summary>
	/// Catches any exception from Enum.Parse, including the one for a null string, and returns
	/// false with the enum's default value.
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

	/// <summary>
	/// Produces "parts" keyed by enum name, each with id, colors as hex strings and decals, plus
	/// the top-level decals and number plate. "bike class" carries bikeNumber, but SetupSkin reads
	/// bikeNumber from the Bike part's id instead.
	/// </summary>
	public Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
		dictionary["parts"] = dictionary2;
		foreach (KeyValuePair<BikePart, BikeSkinPart> keyValuePair in this.skinParts) {
			Dictionary<string, object> dictionary3 = new Dictionary<string, object>();
			dictionary3["id"] = keyValuePair.Value.bikeId;
			if (keyValuePair.Value.colors != null) {
				List<object> list = new List<object>(keyValuePair.Value.colors.Length);
				for (int i = 0; i < keyValuePair.Value.colors.Length; i++) {
					list.Add(ColorUtil.ColorToHex(keyValuePair.Value.colors[i].color));
				}
				dictionary3["colors"] = list;
			}
			// A null decal array gives null, so the "decals" key is left out for that part.
			List<object> list2 = BikeSkinPart.Decal.ConvertToJsonStructure(keyValuePair.Value.decals);
			if (list2 != null) {
				dictionary3["decals"] = list2;
			}
			string name = Enum.GetName(typeof(BikePart), keyValuePair.Key);
			dictionary2[name] = dictionary3;
		}
		List<object> list3 = new List<object>();
		foreach (BikeSkinPart.Decal decal in this.availableDecals.Values) {
			list3.Add(decal.ToDictionary());
		}
		dictionary["decals"] = list3;
		dictionary["bike class"] = this.bikeNumber;
		// A null plate text is left out, so reloading keeps whatever text the target skin already
		// has.
		if (this.numberPlateText != null) {
			dictionary["number plate"] = this.numberPlateText;
		}
		return dictionary;
	}
}
