/*
 * Defines the per-frame replay parts, each of which can interpolate between two samples and write
 * and read itself in a compact binary form. Positions, angles, engine values and scales are
 * quantized to bytes with fixed scale factors or header ranges, so reading restores values only to
 * that precision. A reader must use the same methods, in the same order, with the same header as
 * the writer.
 */
using UnityEngine;
using System.IO;

public struct ReplayBikePart
{
	/// <summary>
	/// Positions step in 1/32 units, and rotations use 64/π steps per radian, so ±π maps to ±64.
	/// </summary>
	public const int MultPos = 32;
    public const float MultRot = (128f / 2f) / Mathf.PI;
	public const float InvMultPos = 1f / MultPos;
	public const float InvMultRot = 1f / MultRot;
	
    public float x;
    public float y;
    public float rot;
    public void SetTransform(PlayerBikeNode.PhysicsBikeSprite sprite)
    {
        x = sprite.physicsPosition.x;
        y = sprite.physicsPosition.y;
        rot = sprite.physicsRotation;
    }

    public void Interpolate(ReplayBikePart start, ReplayBikePart end, float t)
    {
        x = start.x + (end.x - start.x) * t;
        y = start.y + (end.y - start.y) * t;

        // we need to make sure that we interpolate along the shortest arc
        // to prevent nasty rotations (i.e. spinning the wrong way 360 degrees when we would only need to rotate a few degrees)
        float angleDelta = end.rot - start.rot;

        // Wraps the difference into -π..π: from 3.0 to -3.0, the raw delta of -6.0 becomes about
        // 0.28, turning forward through π instead of almost a full turn back.
        if (angleDelta < -Mathf.PI)
            angleDelta = 2*Mathf.PI + angleDelta;
        else if (angleDelta > Mathf.PI)
            angleDelta = -2*Mathf.PI + angleDelta;

        rot = start.rot + angleDelta * t;
    }
	
	static byte[] buffer = null;
	public void SaveToFileCompressed(BinaryWriter writer, ReplayBikePart relativeTo)
	{
		if (buffer == null)
			buffer = new byte[3];
		
		// Positions are stored as signed byte offsets from relativeTo: with relativeTo.x 10 and x
		// 9.5 the stored value is 16, and reading gives 10 - 16/32 = 9.5. An sbyte covers about
		// ±3.97 units; rotation is stored as an absolute value.
		buffer[0] = (byte)(sbyte)((relativeTo.x - x) * MultPos);
		buffer[1] = (byte)(sbyte)((relativeTo.y - y) * MultPos);
		buffer[2] = (byte)(sbyte)(rot * MultRot);
		
        writer.Write(buffer);
	}
	
	public void SaveToFileUncompressed(BinaryWriter writer)
	{
		writer.Write(x);
		writer.Write(y);
		writer.Write(rot);
	}
	
	public void ReadFromFileCompressed(BinaryReader reader, ReplayBikePart relativeTo)
	{
		sbyte binaryX = reader.ReadSByte();
        sbyte binaryY = reader.ReadSByte();
        sbyte binaryRot = reader.ReadSByte();

        x = relativeTo.x - (binaryX * InvMultPos);
        y = relativeTo.y - (binaryY * InvMultPos);
		rot = binaryRot * InvMultRot;
	}
	
	public void ReadFromFileUncompressed(BinaryReader reader)
	{
		x = reader.ReadSingle();
		y = reader.ReadSingle();
		rot = reader.ReadSingle();
	}
}

public struct ReplayWheel
{
    public const float MinAngVel = -25f;
    public const float MaxAngVel = 90f;
	
	public float angVel;
    public float x;
    public float y;
    public float suspensionAngle;
	
	byte[] buffer;
	
	public void SetTransform(PlayerBikeNode.PhysicsBikeSprite wheel, PlayerBikeNode.PhysicsBikeSprite suspension, float angVel)
	{
        x = wheel.physicsPosition.x;
        y = wheel.physicsPosition.y;
        this.angVel = angVel;
        suspensionAngle = suspension.physicsRotation;
	}
	
	public void Interpolate(ReplayWheel start, ReplayWheel end, float t)
	{
        x = start.x + (end.x - start.x) * t;
        y = start.y + (end.y - start.y) * t;
        angVel = start.angVel + (end.angVel - start.angVel) * t;

        // we need to make sure that we interpolate along the shortest arc
        // to prevent nasty rotations (i.e. spinning the wrong way 360 degrees when we would only need to rotate a few degrees
        float angleDelta = end.suspensionAngle - start.suspensionAngle;
        if (angleDelta < -Mathf.PI)
            angleDelta = 2 * Mathf.PI + angleDelta;
        else if (angleDelta > Mathf.PI)
            angleDelta = -2 * Mathf.PI + angleDelta;

        suspensionAngle = start.suspensionAngle + angleDelta * t;
	}
    public void SaveToFile(BinaryWriter writer)
    {
        if (buffer == null)
            buffer = new byte[2];
		
		// angVel is clamped to -25..90 and mapped to 0..255 in steps of about 0.45; 32.5 stores
		// 127 and reads back as about 32.27.
		buffer[0] = (byte)(255f * Mathf.Clamp01((angVel - MinAngVel) / (MaxAngVel - MinAngVel)));
		buffer[1] = (byte)(sbyte)(suspensionAngle * ReplayBikePart.MultRot);
		
		// A wheel record is ten bytes: two floats, then the two quantized bytes.
		writer.Write(x);
        writer.Write(y);
		writer.Write(buffer);
	}
    public void ReadFromFile(BinaryReader reader)
	{
		x = reader.ReadSingle();
        y = reader.ReadSingle();
		byte binaryAngVel = reader.ReadByte();
        sbyte binarySuspensionAngle = reader.ReadSByte();
		
		// Inverts the byte mapping used in SaveToFile.
		angVel = (MaxAngVel - MinAngVel) * (binaryAngVel / 255f) + MinAngVel;
		suspensionAngle = binarySuspensionAngle * ReplayBikePart.InvMultRot;
	}

}

// If a bike has several different particle emitters, there could be some gains from adding more essential boolean values to this struct, and/or a new generic optional flags field
public struct ReplayFrameFlags
{
    enum Bit
    {
        frontWheelContact = 0,
        rearWheelContact,
        throttling,
        crashing,
		usingRocket,
    }
	
	uint flags; 
	
	/// <summary>
	/// Each Bit value is a bit position in flags, from 0 for frontWheelContact to 4 for
	/// usingRocket.
	/// </summary>
	bool GetBit(Bit bit)
	{
		return ((flags & (1 << (int)bit)) != 0);
	}
	
	void SetBit(Bit bit, bool value)
	{
		uint testBit = (uint)1 << (int)bit;
		
		if (value)
			flags |= testBit;
		else
			flags &= ~testBit;
	}
	
	public bool frontWheelContact { get { return GetBit(Bit.frontWheelContact); } set { SetBit(Bit.frontWheelContact, value); }}
	public bool rearWheelContact { get { return GetBit(Bit.rearWheelContact); } set { SetBit(Bit.rearWheelContact, value); }}
	public bool throttling { get { return GetBit(Bit.throttling); } set { SetBit(Bit.throttling, value); }}
	public bool crashing { get { return GetBit(Bit.crashing); } set { SetBit(Bit.crashing, value); }}
	public bool usingRocket { get { return GetBit(Bit.usingRocket); } set { SetBit(Bit.usingRocket, value); }}

    public void Merge(ReplayFrameFlags replayFlags)
    {
        // A bitwise OR, so a flag set in either value stays set.
        flags |= replayFlags.flags;
    }

    public void Clear()
    {
        flags = 0;
    }
	
	public void ReadFromFile(BinaryReader reader)
    {
        flags = reader.ReadUInt32();
    }

    public void SaveToFile(BinaryWriter writer)
	{
        writer.Write(flags);
	}
}

public struct ReplayDust
{
	public float strength;
	
	public void Interpolate(ReplayDust start, ReplayDust end, float t)
	{
		strength = start.strength + (end.strength - start.strength) * t;
	}

    public void SaveToFile(BinaryWriter writer)
	{
		// Truncates rather than rounds: 0.5 stores 127 and reads back as about 0.498.
		byte binaryStrength = (byte)(strength*255f);
		
		writer.Write(binaryStrength);
	}
	
	public void ReadFromFile(BinaryReader reader)
	{
		strength = reader.ReadByte()/255f;
	}
}

public struct ReplayEngine
{
	public float rpm;
	public float load;
	
	public void Interpolate(ReplayEngine start, ReplayEngine end, float t)
	{
		rpm = start.rpm + (end.rpm - start.rpm) * t;
		load = start.load + (end.load - start.load) * t;
	}
	
	float NormalizeInRange(float value, float min, float max)
	{
		return (value-min)/(max-min);
	}
	
	float ScaleInRange(float normalizedValue, float min, float max)
	{
		return normalizedValue*(max-min)+min;
	}
	
	/// <summary>
	/// Base-2 logarithms make the quantization steps equal in ratio rather than in size; the
	/// header's RPM bounds must be positive for the logarithm.
	/// </summary>
	float LogNormalizeInRange(float value, float min, float max)
	{
		return NormalizeInRange(Mathf.Log(value,2f), Mathf.Log(min,2f), Mathf.Log(max,2f));
	}
	
	float LogScaleInRange(float logNormalizedValue, float min, float max)
	{
		return Mathf.Pow(2f, ScaleInRange(logNormalizedValue, Mathf.Log(min,2f), Mathf.Log(max, 2f)));
	}
	
    public void SaveToFile(BinaryWriter writer, Replay.Header header)
	{
		// Clamping keeps the normalized value within 0..1, so the byte does not wrap.
		float clampedRPM = Mathf.Clamp(rpm, header.minRPM, header.maxRPM);
		float clampedLoad = Mathf.Clamp(load, header.minLoad, header.maxLoad);
        // With a range of 1000 to 16000, 4000 sits halfway in log terms, stores 127 and reads back
        // as about 3978.
        byte binaryRPM = (byte)(LogNormalizeInRange(clampedRPM, header.minRPM, header.maxRPM) * 255);
        byte binaryLoad = (byte)(NormalizeInRange(clampedLoad, header.minLoad, header.maxLoad) * 255);
		
        writer.Write(binaryRPM);
        writer.Write(binaryLoad);
	}
	
    public void ReadFromFile(BinaryReader reader, Replay.Header header)
	{
        byte binaryRPM = reader.ReadByte();
        byte binaryLoad = reader.ReadByte();
		
		rpm = LogScaleInRange(binaryRPM / 255f, header.minRPM, header.maxRPM);
		load = ScaleInRange(binaryLoad / 255f, header.minLoad, header.maxLoad);
	}
}

public struct ReplayArm
{
    public float upperArmScale;

    public void Interpolate(ReplayArm start, ReplayArm end, float t)
    {
        upperArmScale = start.upperArmScale + (end.upperArmScale - start.upperArmScale) * t;
    }

    public void SaveToFile(BinaryWriter writer)
    {
        // Stores the amount above 0.5, so the encoded range is 0.5 to 1.5; 1.0 stores 127 and
        // reads back as about 0.998.
        byte clamp = (byte)((upperArmScale-0.5f)*255f);
        writer.Write(clamp);
    }
    public void ReadFromFile(BinaryReader reader)
    {
        upperArmScale = 0.5f + reader.ReadByte() / 255f;
    }
}
