// Stand-in for the native bike-physics plug-in's static facade: a plain kinematic ride. The bike
// is one rigid body (a fixed rest pose of its 48 particles) that rolls along the track's height
// field, speeds up with throttle and rockets, slows with brake and the slope, flies off crests,
// turns with the lean input in the air, and crashes when it lands on its back or head.
using System;
using UnityEngine;

public static class MadSkillsPhysics
{
	const float WheelBase = 1.6f, WheelRadius = 0.4f, Gravity = 9.81f;
	const float ThrottleAccel = 7f, BrakeAccel = 12f, RocketAccel = 14f, RollingDrag = 0.15f, MaxSpeed = 30f;
	const float LeanAccel = 9f, LandingTolerance = 1.2f, RocketTime = 1.5f;

	/// <summary>The rest pose: each particle's place relative to the point between the axles.</summary>
	static readonly Vector2[] restPose = BuildRestPose();

	static Track track;
	static PlayerBike bike;
	static Vector2 center, velocity;
	static float angle, angularVelocity, rearSpin, frontSpin, rearSpinAngle, frontSpinAngle, rocketLeft, riderDamp;
	static bool onGround;

	static Vector2[] BuildRestPose()
	{
		var pose = new Vector2[(int)PhysicsPart.NumParticles];
		for (int i = 0; i < 15; i++) pose[i] = new Vector2(-WheelBase / 2, 0f);
		for (int i = 15; i < 31; i++) pose[i] = new Vector2(WheelBase / 2, 0f);
		pose[(int)PhysicsPart.HandleBar] = new Vector2(0.45f, 0.85f);
		pose[(int)PhysicsPart.Fork] = new Vector2(0.55f, 0.5f);
		pose[33] = new Vector2(0f, 0.5f);
		pose[(int)PhysicsPart.RearDamperAttachment] = new Vector2(-0.15f, 0.55f);
		pose[35] = new Vector2(-0.45f, 0.45f);
		pose[(int)PhysicsPart.RightHand] = pose[(int)PhysicsPart.LeftHand] = new Vector2(0.4f, 0.9f);
		pose[(int)PhysicsPart.RightElbow] = pose[(int)PhysicsPart.LeftElbow] = new Vector2(0.2f, 1.1f);
		pose[(int)PhysicsPart.Shoulder] = new Vector2(0f, 1.45f);
		pose[(int)PhysicsPart.Ass] = new Vector2(-0.35f, 0.95f);
		pose[(int)PhysicsPart.RightKnee] = pose[(int)PhysicsPart.LeftKnee] = new Vector2(0.05f, 0.85f);
		pose[(int)PhysicsPart.RightFoot] = pose[(int)PhysicsPart.LeftFoot] = new Vector2(-0.05f, 0.4f);
		pose[(int)PhysicsPart.BikeCenterOfMass] = new Vector2(0f, 0.45f);
		pose[(int)PhysicsPart.RiderCenterOfMass] = new Vector2(-0.15f, 1.1f);
		return pose;
	}

	public static void AddTrack(Track newTrack) { track = newTrack; }

	public static void AddBike(PlayerBike newBike) { bike = newBike; }

	/// <summary>Puts the bike at rest with its wheels on the ground at (x, y), and hands the new pose to the bike.</summary>
	public static void ResetBike(PlayerBike target, float x, float y, bool atStart)
	{
		bike = target;
		float rear = Ground(x - WheelBase / 2), front = Ground(x + WheelBase / 2);
		angle = Mathf.Atan2(front - rear, WheelBase);
		center = new Vector2(x, Mathf.Max(y, (rear + front) / 2) + WheelRadius);
		velocity = Vector2.zero;
		angularVelocity = rocketLeft = 0f;
		riderDamp = 0f;
		onGround = true;
		bike.hasCrashed = false;
		bike.riderIsInContact = bike.riderTorsoIsInContact = false;
		bike.physics.firstTime = true;
		WriteParticles();
		bike.physics.FixedUpdate();
		bike.ResetBike();
	}

	public static void UseRocket(PlayerBike target) { rocketLeft = RocketTime; }

	/// <summary>How hard a crashed rider is slowed: the share of speed lost each second.</summary>
	public static void SetRiderDamp(PlayerBike target, float damp) { riderDamp = damp; }

	/// <summary>Whether the bike is past the track's finish line.</summary>
	public static bool CrossedFinishLine(PlayerBike target) { return center.x > track.finishLinePosition; }

	/// <summary>One fixed step of the player's bike.</summary>
	public static void UpdatePhysics(Vector2 lean, bool throttle, bool brake)
	{
		if (bike == null || track == null) return;
		float dt = Time.fixedDeltaTime;
		float landingSpeed = 0f;
		if (bike.hasCrashed) Tumble(dt);
		else if (onGround) Ride(dt, throttle, brake);
		else landingSpeed = Fly(dt, lean, throttle);
		rocketLeft = Mathf.Max(0f, rocketLeft - dt);

		float speed = Vector2.Dot(velocity, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)));
		if (onGround || throttle) rearSpin = speed / WheelRadius;
		if (onGround) frontSpin = speed / WheelRadius;
		SetWheel(bike.rearWheel, onGround && !bike.hasCrashed, rearSpin, landingSpeed);
		SetWheel(bike.frontWheel, onGround && !bike.hasCrashed, frontSpin, landingSpeed);
		WriteParticles();
		bike.physics.FixedUpdate();
		bike.UpdateParticles();
	}

	/// <summary>Rolling along the ground, or leaving it where it falls away faster than gravity pulls.</summary>
	static void Ride(float dt, bool throttle, bool brake)
	{
		Vector2 along = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		float speed = Vector2.Dot(velocity, along);
		float accel = -Gravity * along.y - RollingDrag * speed;
		if (throttle) accel += ThrottleAccel;
		if (rocketLeft > 0f) accel += RocketAccel;
		if (brake) accel -= Mathf.Sign(speed) * Mathf.Min(BrakeAccel, Mathf.Abs(speed) / dt);
		speed = Mathf.Clamp(speed + accel * dt, -MaxSpeed, MaxSpeed);

		Vector2 ballistic = center + speed * along * dt + new Vector2(0f, -Gravity * dt * dt / 2);
		float rear = Ground(ballistic.x - WheelBase / 2), front = Ground(ballistic.x + WheelBase / 2);
		float groundY = (rear + front) / 2 + WheelRadius;
		velocity = speed * along;
		if (ballistic.y > groundY + 0.05f)
		{
			onGround = false;
			velocity.y -= Gravity * dt;
			center = ballistic;
			return;
		}
		angle = Mathf.Atan2(front - rear, WheelBase);
		center = new Vector2(ballistic.x, groundY);
	}

	/// <summary>Flying: gravity, and the lean turning the bike. Answers the landing speed into the ground.</summary>
	static float Fly(float dt, Vector2 lean, bool throttle)
	{
		angularVelocity += -lean.x * LeanAccel * dt;
		angularVelocity *= 1f - 0.5f * dt;
		angle += angularVelocity * dt;
		velocity.y -= Gravity * dt;
		if (rocketLeft > 0f) velocity += RocketAccel * dt * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		center += velocity * dt;

		if (PointBelowGround(Particle(PhysicsPart.Shoulder)) || PointBelowGround(Particle(PhysicsPart.Ass)))
		{
			Crash();
			return 0f;
		}
		Vector2 rearWheel = Particle(PhysicsPart.RearWheelCenter), frontWheel = Particle(PhysicsPart.FrontWheelCenter);
		bool rearTouching = rearWheel.y - WheelRadius <= Ground(rearWheel.x);
		bool frontTouching = frontWheel.y - WheelRadius <= Ground(frontWheel.x);
		if (!rearTouching && !frontTouching) return 0f;

		// The ground's slope under the touching wheel, or between the wheels when both touch.
		float rear = Ground(center.x - WheelBase / 2), front = Ground(center.x + WheelBase / 2);
		float groundAngle = rearTouching && frontTouching ? Mathf.Atan2(front - rear, WheelBase)
			: Slope(rearTouching ? rearWheel.x : frontWheel.x);
		Vector2 along = new Vector2(Mathf.Cos(groundAngle), Mathf.Sin(groundAngle));
		Vector2 normal = new Vector2(-along.y, along.x);
		float impact = -Vector2.Dot(velocity, normal);
		if (impact <= 0f) return 0f;
		float tilt = Mathf.Repeat(angle - groundAngle + Mathf.PI, 2f * Mathf.PI) - Mathf.PI;
		if (Mathf.Abs(tilt) > LandingTolerance)
		{
			Crash();
			return 0f;
		}
		velocity = Vector2.Dot(velocity, along) * along;
		angle = groundAngle;
		angularVelocity = 0f;
		center = new Vector2(center.x, (rear + front) / 2 + WheelRadius);
		onGround = true;
		return impact;
	}

	static void Crash()
	{
		bike.hasCrashed = true;
		onGround = false;
	}

	/// <summary>A crashed bike falls to the ground and slides to a stop, slowed by the rider's damping.</summary>
	static void Tumble(float dt)
	{
		velocity.y -= Gravity * dt;
		velocity *= Mathf.Pow(1f - Mathf.Clamp01(Mathf.Max(riderDamp, 0.5f)), dt);
		angularVelocity *= 1f - 2f * dt;
		angle += angularVelocity * dt;
		center += velocity * dt;
		float lowest = float.MaxValue;
		foreach (PhysicsPart part in new[] { PhysicsPart.RearWheelCenter, PhysicsPart.FrontWheelCenter, PhysicsPart.Shoulder, PhysicsPart.Ass, PhysicsPart.HandleBar })
		{
			Vector2 p = Particle(part);
			lowest = Mathf.Min(lowest, p.y - Ground(p.x));
		}
		bike.riderIsInContact = bike.riderTorsoIsInContact = lowest <= 0f;
		if (lowest < 0f)
		{
			center.y -= lowest;
			velocity.y = Mathf.Max(0f, velocity.y);
		}
	}

	static void SetWheel(PlayerBike.Wheel wheel, bool contact, float spin, float impact)
	{
		// Resting on the ground the wheel sinks 1 cm; a landing presses it deeper, 1 mm more per m/s of impact.
		wheel.penetration = contact ? 0.01f + 0.001f * Mathf.Max(0f, impact) : 0f;
		wheel.angVel = spin;
		wheel.maxStress = contact ? Mathf.Max(0f, impact) : 0f;
	}

	static float Ground(float x) { return track.GetInterpolatedHeightAt(x); }

	static float Slope(float x) { return Mathf.Atan2(Ground(x + 0.2f) - Ground(x - 0.2f), 0.4f); }

	static bool PointBelowGround(Vector2 p) { return p.y < Ground(p.x); }

	static Vector2 Particle(PhysicsPart part) { return center + Rotate(restPose[(int)part], angle); }

	static Vector2 Rotate(Vector2 v, float a)
	{
		float c = Mathf.Cos(a), s = Mathf.Sin(a);
		return new Vector2(c * v.x - s * v.y, s * v.x + c * v.y);
	}

	/// <summary>The 48 positions; the rim particles go round their wheel's centre as the wheel turns.</summary>
	static void WriteParticles()
	{
		float[] positions = bike.physics.positions;
		float dt = Time.fixedDeltaTime;
		for (int i = 0; i < restPose.Length; i++)
		{
			Vector2 p = Particle((PhysicsPart)i);
			if (i >= 1 && i < 15) p += Rotate(new Vector2(WheelRadius, 0f), angle - rearSpinAngle - 2f * Mathf.PI * (i - 1) / 14);
			else if (i >= 16 && i < 31) p += Rotate(new Vector2(WheelRadius, 0f), angle - frontSpinAngle - 2f * Mathf.PI * (i - 16) / 15);
			positions[i * 2] = p.x;
			positions[i * 2 + 1] = p.y;
		}
		rearSpinAngle += rearSpin * dt;
		frontSpinAngle += frontSpin * dt;
	}
}
