/*
 * Tracks 48 two-dimensional points packed as x,y pairs in positions. FixedUpdate derives each
 * point's velocity from how far it moved since the previous call, divided by the fixed time step.
 */
using UnityEngine;

public class BikePhysics {
	public float[] positions;
	private float[] oldPositions;
	public Vector2 [] velocities;
	public bool firstTime = true;

	public BikePhysics() {
		positions = new float[96];
		oldPositions = new float[96];
		velocities = new Vector2[96];
	}

	public Vector2 GetPosition(PhysicsPart index) {
		// Part index i reads positions[2i] and positions[2i+1].
		return new Vector2(this.positions[(int)index*2],this.positions[(int)index*2+1]);
	}

	public void FixedUpdate() {
		float deltaTime = Time.fixedDeltaTime;
		for(int i = 0; i < 48; i++) {	
			// The first call has no earlier positions, so velocities stay at their zero defaults
			// and only the snapshot is taken.
			if(!firstTime) {
				velocities[i].x = (positions[i*2+0]-oldPositions[i*2+0])/deltaTime;
				velocities[i].y = (positions[i*2+1]-oldPositions[i*2+1])/deltaTime;
			}
			oldPositions[i*2+0] = positions[i*2+0];
			oldPositions[i*2+1] = positions[i*2+1];
		}
		firstTime = false;
	}
}
