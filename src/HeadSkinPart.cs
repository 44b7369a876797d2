/*
 * Head bike skin part that adds headPosition, which the copy constructor copies and which is read
 * from the headX and headY entries after the base load.
 */
using UnityEngine;

[System.Serializable]
public class HeadSkinPart : BikeSkinPart
{
    public Vector2 headPosition;

    public HeadSkinPart(int bikeId, ColorOverlay[] colors, Decal[] decals)
		: base(BikePart.Head, bikeId, colors, decals)
	{ }
	
	public HeadSkinPart(HeadSkinPart other) : base(other)
	{
        headPosition = other.headPosition;
	}
	
	protected override void LoadFromDictionary(MutableDictionary dict)
	{
		base.LoadFromDictionary(dict);

        headPosition.x = (float)dict["headX"];
        headPosition.y = (float)dict["headY"];
	}
}
