// Stand-in for the native bike-physics plug-in's static facade. The kinematic ride comes with
// the career race; until then its calls are not available.
using System;
using UnityEngine;

public static class MadSkillsPhysics
{
	public static void AddTrack(TrackMesh track) { throw new NotImplementedException(); }
	public static void AddBike(PlayerBike bike) { throw new NotImplementedException(); }
	public static void ResetBike(PlayerBike bike, float x, float y, bool atStart) { throw new NotImplementedException(); }
	public static void UpdatePhysics(Vector2 lean, bool throttle, bool brake) { throw new NotImplementedException(); }
	public static void UseRocket(PlayerBike bike) { throw new NotImplementedException(); }
	public static void SetRiderDamp(PlayerBike bike, float damp) { throw new NotImplementedException(); }
	public static void CrossedFinishLine(PlayerBike bike) { throw new NotImplementedException(); }
}
