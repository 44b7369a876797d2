/*
 * Holds a single BikePhysFrame as a standalone pose file. SaveToFile captures the bike at replay
 * time zero, so wheel spin is stored as zero, and writes it with a default Replay.Header.
 * ReadFromFile reads it back with a default header. CenterBikeAt moves the whole pose so that its
 * frame part sits at a given point.
 */
using System.IO;
using UnityEngine;

public class BikePose
{
	public BikePhysFrame frame = new BikePhysFrame();

	public BikePose()
	{

	}

	public void SaveToFile(PlayerBike bike, string filepath)
	{
		// A fresh header is used because the pose format stores no header of its own. Reading must
		// use the same default for the engine record to decode.
		Replay.Header header = new Replay.Header();
		BinaryWriter writer = new BinaryWriterNoAlloc(File.Open(filepath, FileMode.Create));
		frame.UpdateFromBike(bike, 0);
		frame.SaveToFile(writer, header);
		writer.Close();
	}

	public void ReadFromFile(string filepath)
	{
		using(BinaryReader reader = new BinaryReader(File.Open(filepath, FileMode.Open, FileAccess.Read))) {
			Replay.Header header = new Replay.Header();
			frame.ReadFromFile(reader, header);
		}
	}

	/// <summary>
	/// The shift is taken from the frame part's position. For example, frame at (2,1) and target
	/// (5,5) give (3,4), which is added to the frame, both wheels, the torso and all eight limbs.
	/// Dust, engine, arm and flags are left as they are.
	/// </summary>
	public void CenterBikeAt(float centerX, float centerY)
	{
		float num = centerX - this.frame.frame.x;
		float num2 = centerY - this.frame.frame.y;
		this.OffsetBikePart(ref this.frame.frame, num, num2);
		this.OffsetWheel(ref this.frame.frontWheel, num, num2);
		this.OffsetWheel(ref this.frame.rearWheel, num, num2);
		this.OffsetBikePart(ref this.frame.torso, num, num2);
		this.OffsetBikePart(ref this.frame.rightCalf, num, num2);
		this.OffsetBikePart(ref this.frame.rightLowerArm, num, num2);
		this.OffsetBikePart(ref this.frame.rightThigh, num, num2);
		this.OffsetBikePart(ref this.frame.rightUpperArm, num, num2);
		this.OffsetBikePart(ref this.frame.leftCalf, num, num2);
		this.OffsetBikePart(ref this.frame.leftLowerArm, num, num2);
		this.OffsetBikePart(ref this.frame.leftThigh, num, num2);
		this.OffsetBikePart(ref this.frame.leftUpperArm, num, num2);
	}

	private void OffsetBikePart(ref ReplayBikePart part, float x, float y)
	{
		part.x += x;
		part.y += y;
	}

	private void OffsetWheel(ref ReplayWheel wheel, float x, float y)
	{
		wheel.x += x;
		wheel.y += y;
	}
}
