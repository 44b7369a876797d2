/*
 * Captures one replay sample of the bike and rider and moves it between a live bike, playback and
 * a binary stream. UpdateFromBike copies sprite transforms, wheel spin, flags, dust strength and
 * engine state from a PlayerBike. Interpolate blends two stored samples for playback at times
 * between them. SaveToFile and ReadFromFile write and read the fields in one fixed order. Torso
 * comes before the eight limb parts because each limb is stored relative to it.
 */
using System.IO;
using UnityEngine;

public class BikePhysFrame
{
	public const int StorageSize = 81;
	public float timeSinceStart;
	public ReplayBikePart frame;
	public ReplayBikePart torso;
	public ReplayFrameFlags flags;
	public ReplayWheel frontWheel;
	public ReplayWheel rearWheel;
	public ReplayBikePart leftLowerArm;
	public ReplayBikePart leftUpperArm;
	public ReplayBikePart leftCalf;
	public ReplayBikePart leftThigh;
	public ReplayBikePart rightLowerArm;
	public ReplayBikePart rightUpperArm;
	public ReplayBikePart rightCalf;
	public ReplayBikePart rightThigh;
	public ReplayDust frontDust;
	public ReplayDust rearDust;
	public ReplayEngine engine;
	public ReplayArm arm;
	public BikePhysFrame()
	{
	}

	public void UpdateFromBike(PlayerBike bike, float replayTime)
	{
		PlayerBikeNode playerBikeNode = bike.playerBikeNode;
		frame.SetTransform(playerBikeNode.GetSprite(BikePart.Bike));
		torso.SetTransform(playerBikeNode.GetSprite(BikePart.Body));
		float num;
		float num2;
		// A capture at or before replay time zero records no wheel spin. BikePose relies on this
		// when it saves with time 0.
		if (replayTime <= 0f)
		{
			num = 0f;
			num2 = 0f;
		}
		else
		{
			num = bike.rearWheel.angVel;
			num2 = bike.frontWheel.angVel;
		}
		// Falls back to FrontSuspensionCover when there is no FrontSuspension sprite.
		// BikeSkin.SetupSkinPart stores a FrontSuspension with id 0 under FrontSuspensionCover, so
		// only one of the two may exist.
		PlayerBikeNode.PhysicsBikeSprite sprite = playerBikeNode.GetSprite(BikePart.FrontSuspension);
		if (sprite == null)
		{
			sprite = playerBikeNode.GetSprite(BikePart.FrontSuspensionCover);
		}
		rearWheel.SetTransform(playerBikeNode.GetSprite(BikePart.RearWheel), playerBikeNode.GetSprite(BikePart.RearSuspension), num);
		frontWheel.SetTransform(playerBikeNode.GetSprite(BikePart.FrontWheel), sprite, num2);
		// Replay limb names map onto sprite parts as follows: lower arm from hand, upper arm from
		// shoulder, calf from foot and thigh from leg.
		leftLowerArm.SetTransform(playerBikeNode.GetSprite(BikePart.LeftHand));
		leftUpperArm.SetTransform(playerBikeNode.GetSprite(BikePart.LeftShoulder));
		leftCalf.SetTransform(playerBikeNode.GetSprite(BikePart.LeftFoot));
		leftThigh.SetTransform(playerBikeNode.GetSprite(BikePart.LeftLeg));
		rightLowerArm.SetTransform(playerBikeNode.GetSprite(BikePart.RightHand));
		rightUpperArm.SetTransform(playerBikeNode.GetSprite(BikePart.RightShoulder));
		rightCalf.SetTransform(playerBikeNode.GetSprite(BikePart.RightFoot));
		rightThigh.SetTransform(playerBikeNode.GetSprite(BikePart.RightLeg));
		// Only the right arm's upper-arm scale is captured into the single arm record.
		arm.upperArmScale = playerBikeNode.rightArm.upperArmScale;
		flags.throttling = bike.isThrottling;
		flags.crashing = bike.hasCrashed;
		flags.usingRocket = bike.bikeNode.rocketEnabled;
		rearDust.strength = bike.dust.rearWheelStrength;
		frontDust.strength = bike.dust.frontWheelStrength;
		engine.rpm = bike.engine.RPM;
		engine.load = bike.engine.load;
		timeSinceStart = replayTime;
	}

	/// <summary>
	/// t blends start into end: 0 gives start and 1 gives end. For example, times 1.0 and 1.2 with
	/// t = 0.25 give 1.05. The flags are not blended, so they keep whatever this instance already
	/// held.
	/// </summary>
	public void Interpolate(BikePhysFrame start, BikePhysFrame end, float t)
	{
		frontWheel.Interpolate(start.frontWheel, end.frontWheel, t);
		rearWheel.Interpolate(start.rearWheel, end.rearWheel, t);
		frame.Interpolate(start.frame, end.frame, t);
		torso.Interpolate(start.torso, end.torso, t);
		leftLowerArm.Interpolate(start.leftLowerArm, end.leftLowerArm, t);
		leftUpperArm.Interpolate(start.leftUpperArm, end.leftUpperArm, t);
		leftCalf.Interpolate(start.leftCalf, end.leftCalf, t);
		leftThigh.Interpolate(start.leftThigh, end.leftThigh, t);
		rightLowerArm.Interpolate(start.rightLowerArm, end.rightLowerArm, t);
		rightUpperArm.Interpolate(start.rightUpperArm, end.rightUpperArm, t);
		rightCalf.Interpolate(start.rightCalf, end.rightCalf, t);
		rightThigh.Interpolate(start.rightThigh, end.rightThigh, t);
		timeSinceStart = start.timeSinceStart + ((end.timeSinceStart - start.timeSinceStart) * t);
		frontDust.Interpolate(start.frontDust, end.frontDust, t);
		rearDust.Interpolate(start.rearDust, end.rearDust, t);
		engine.Interpolate(start.engine, end.engine, t);
		arm.Interpolate(start.arm, end.arm, t);
	}

	/// <summary>
	/// The write order must match ReadFromFile field for field, because nothing in the stream marks
	/// where a field begins. Only the engine record receives the header.
	/// </summary>
	public void SaveToFile(BinaryWriter writer, Replay.Header header)
	{
		writer.Write(timeSinceStart);
		frame.SaveToFileUncompressed(writer);
		torso.SaveToFileUncompressed(writer);
		flags.SaveToFile(writer);
		frontWheel.SaveToFile(writer);
		rearWheel.SaveToFile(writer);
		// Limbs are encoded relative to torso, so torso must be written before them and must not
		// change while they are written.
		leftLowerArm.SaveToFileCompressed(writer, torso);
		leftUpperArm.SaveToFileCompressed(writer, torso);
		leftCalf.SaveToFileCompressed(writer, torso);
		leftThigh.SaveToFileCompressed(writer, torso);
		rightLowerArm.SaveToFileCompressed(writer, torso);
		rightUpperArm.SaveToFileCompressed(writer, torso);
		rightCalf.SaveToFileCompressed(writer, torso);
		rightThigh.SaveToFileCompressed(writer, torso);
		frontDust.SaveToFile(writer);
		rearDust.SaveToFile(writer);
		engine.SaveToFile(writer, header);
		arm.SaveToFile(writer);
	}

	/// <summary>
	/// Mirrors SaveToFile exactly. Reordering either method breaks every stream written by the
	/// other.
	/// </summary>
	public void ReadFromFile(BinaryReader reader, Replay.Header header)
	{
		timeSinceStart = reader.ReadSingle();
		frame.ReadFromFileUncompressed(reader);
		torso.ReadFromFileUncompressed(reader);
		flags.ReadFromFile(reader);
		frontWheel.ReadFromFile(reader);
		rearWheel.ReadFromFile(reader);
		// torso was restored above, so each limb is decoded against the same torso it was encoded
		// with.
		leftLowerArm.ReadFromFileCompressed(reader, torso);
		leftUpperArm.ReadFromFileCompressed(reader, torso);
		leftCalf.ReadFromFileCompressed(reader, torso);
		leftThigh.ReadFromFileCompressed(reader, torso);
		rightLowerArm.ReadFromFileCompressed(reader, torso);
		rightUpperArm.ReadFromFileCompressed(reader, torso);
		rightCalf.ReadFromFileCompressed(reader, torso);
		rightThigh.ReadFromFileCompressed(reader, torso);
		frontDust.ReadFromFile(reader);
		rearDust.ReadFromFile(reader);
		engine.ReadFromFile(reader, header);
		arm.ReadFromFile(reader);
	}
}
