/*
 * Drives two DustParticleSystem instances, one for dust and one for lumps, that Awake clones from
 * prefabs and parents under this object. Most members pass the same call on to both.
 * UpdateWithBike turns each wheel's penetration and spin into an emission strength. It smooths
 * that strength, gates it by ground contact and sends it to both systems. UpdateWithReplay emits
 * using the strengths already stored in the replay. Awake must run before any other member is
 * used, because they all dereference dust and lumps.
 */
using UnityEngine;
using System;

public class DustEmitter : MonoBehaviour
{
	[SerializeField] private DustParticleSystem dustPrefab;
	[SerializeField] private DustParticleSystem lumpsPrefab;
	private DustParticleSystem dust;
	private DustParticleSystem lumps;
	
	[SerializeField] private float contactCooldown;
	/// <summary>
	/// These count calls, not seconds. Each call made while the wheel is off the ground subtracts
	/// 1.
	/// </summary>
	private float contactCooldownTickFront;
	private float contactCooldownTickRear;
	[SerializeField] private float throttlePowerIncrease;
	[SerializeField] private float throttlePowerDecrease;
	[SerializeField] private float throttlePowerPenetrationBoost;
	[SerializeField] private float throttlePowerAngVelBoost;
	/// <summary>
	/// Starts at 1 and drains while the rider throttles with the rear wheel on the ground. It
	/// refills at other times, capped at 1. Only the draining value is passed on as power, so the
	/// throttle boost is strongest when throttling begins and then fades.
	/// </summary>
	private float throttlePower = 1.0f;
	
	[SerializeField] private float strengthFalloff;
	private float strengthDrag = 0.0f;
	private float strengthDragFront = 0.0f;
	[SerializeField] private float minAngVel;
	[SerializeField] private float maxAngVel;
	[SerializeField] private float maxPenetration;
	
	public float rearWheelStrength = 0.0f;
	public float frontWheelStrength = 0.0f;
	
	public bool isPaused
	{
		// Reports paused only when both systems are paused.
		get { return this.dust.isPaused && this.lumps.isPaused; }
		set {
			this.dust.isPaused = this.lumps.isPaused = value;
		}
	}
	
	public void SetRenderQueue(int dustQueue, int lumpQueue)
	{
		this.dust.renderer.material.renderQueue = dustQueue;
		this.lumps.renderer.material.renderQueue = lumpQueue;
	}
	
	public void Clear()
	{
		this.dust.particleSystem.Clear(false);
		this.lumps.particleSystem.Clear(false);
	}
	
	public Track track { set { this.dust.track = this.lumps.track = value; } }
	
	private void Awake()
	{
		this.dust = UnityEngine.Object.Instantiate(this.dustPrefab) as DustParticleSystem;
		this.lumps = UnityEngine.Object.Instantiate(this.lumpsPrefab) as DustParticleSystem;
		this.dust.name = "DustParticles";
		this.lumps.name = "LumpParticles";
		
		GameObjectTools.AddChild(this.transform, this.dust.transform);
		GameObjectTools.AddChild(this.transform, this.lumps.transform);
	}
	
	public void SetHasCameraFocus(bool hasCameraFocus)
	{
		this.dust.SetHasCameraFocus(hasCameraFocus);
		this.lumps.SetHasCameraFocus(hasCameraFocus);
	}

	public void SetColor(Color color)
	{
		this.dust.SetColor(color);
		this.lumps.SetColor(color);
	}
	
	public void UpdateWithReplay(Replay replay, float dt)
	{
		Replay.Wheel rear = replay.rearWheel;
		Replay.Wheel front = replay.frontWheel;
		Vector3 rearWheel = new Vector3(rear.pos.x, rear.pos.y, 0.0f);
		Vector3 frontWheel = new Vector3(front.pos.x, front.pos.y, 0.0f);
		// Replay strengths go straight to Emit, without the smoothing and contact gating that
		// EmitParticles applies to live bikes.
		dust.Emit(true, rearWheel, rear.vel, rear.dustStrength);
		lumps.Emit(true, rearWheel, rear.vel, rear.dustStrength);
		dust.Emit(false, frontWheel, front.vel, front.dustStrength);
		lumps.Emit(false, frontWheel, front.vel, front.dustStrength);
	}
	
	public void UpdateWithBike(PlayerBike bike, float dt)
	{
		float power = 0.0f;
		if (bike.isThrottling && bike.rearWheel.inContact)
		{
			// For example, throttlePowerDecrease 2 and dt 0.1 take throttlePower from 1.0 to 0.8,
			// and it stops at 0.
			throttlePower = Mathf.Max(0.0f, throttlePower - throttlePowerDecrease *dt);
			power = throttlePower;
		}
		else throttlePower = Mathf.Min(1.0f, throttlePower + throttlePowerIncrease * dt);
		
		
		float zPos = bike.bikeTransform.localPosition.z;
		rearWheelStrength = EmitParticles(bike.rearWheel, true, power, dt, zPos);
		// The front wheel always gets zero power, so the throttle boosts only rear-wheel emission.
		frontWheelStrength = EmitParticles(bike.frontWheel, false, 0.0f, dt, zPos);
	}
	
	private float EmitParticles(PlayerBike.Wheel wheel, bool isRearWheel, float power, float dt, float zPos)
	{
		float penetration = wheel.penetration;
		float angVel = wheel.angVel;
		
		
		// Power raises penetration, which is then scaled by maxPenetration and capped at 1. For
		// example, penetration 0.05, power 0.5 and boost 2 give 0.1, and with maxPenetration 0.2
		// that becomes 0.5.
		penetration *= 1.0f + power * throttlePowerPenetrationBoost;
		penetration = Mathf.Min(penetration / maxPenetration, 1.0f);
		
		angVel *= 1.0f + power * throttlePowerAngVelBoost;
		// Maps spin into 0–1 between minAngVel and maxAngVel. For example, with a range of 10 to
		// 30, a spin of 20 gives 0.5, and multiplied by a penetration of 0.5 that yields a
		// strength of 0.25.
		angVel = (angVel - minAngVel) / (maxAngVel - minAngVel);
		angVel = Mathf.Clamp01(angVel);
		
		float strength = angVel * penetration;
		// Rises at once but decays by strengthFalloff per call, so a brief spike lingers.
		// strengthDrag holds the rear wheel's value and strengthDragFront the front wheel's.
		float drag = isRearWheel ? strengthDrag : strengthDragFront;
		if (strength > drag)
		{
			drag = strength;
		}
		else 
		{
			// For example, with strengthFalloff 0.1, a held 1.0 followed by strengths of 0 decays
			// to 0.9, then 0.81, and so on.
			drag = Mathf.Lerp(drag, strength, strengthFalloff);
		}
		if (isRearWheel) strengthDrag = drag; else strengthDragFront = drag;

		strength = drag;
		
		if (isRearWheel)
		{
			// Contact resets the countdown, so emission carries on for about contactCooldown calls
			// after the wheel leaves the ground and is then forced to zero. The smoothed drag
			// value is still kept up to date while emission is forced to zero.
			if (wheel.inContact)
				contactCooldownTickRear = contactCooldown;
			else if (contactCooldownTickRear > 0f)
				contactCooldownTickRear -= 1.0f;
			else strength = 0.0f;
		}
		else
		{
			if (wheel.inContact)
				contactCooldownTickFront = contactCooldown;
			else if (contactCooldownTickFront > 0f)
				contactCooldownTickFront -= 1.0f;
			else strength = 0.0f;
		}
		
		Vector3 pos = (Vector3)wheel.pos;
		dust.Emit (isRearWheel, pos, wheel.vel, strength);
		lumps.Emit (isRearWheel, pos, wheel.vel, strength);
		// The value returned is the smoothed, contact-gated strength that was actually emitted.
		return strength;
	}
}
