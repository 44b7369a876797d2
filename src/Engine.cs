/*
 * Models engine RPM and load and feeds both to engineMixer as "rpm" and "load". For a live bike,
 * UpdateEngine works out RPM from low-pass-filtered rear-wheel speed through a five-gear box that
 * shifts by itself. In the air it uses the rider's lean instead. It then smooths RPM and load.
 * UpdateEngineTo sets RPM, load, volume and pan directly. Start builds the load curve, sets
 * rpmMagic and the shift cooldown, then calls Reset to return the gear, counters, RPM and load to
 * idle. Update hides the mixer object whenever race sounds are muted.
 */
using System;
using UnityEngine;

public class Engine : MonoBehaviour
{
	public FMOOD_Event engineMixer;
	[SerializeField] private int gear;
	public float gearCoolDown;
	public float gearCoolDownTime;

	public float RPM { get; private set; }
	public float load { get; private set; }
	
	
	[SerializeField] private AudioSource gearShiftSound;
	
	[SerializeField] private int inAirFrames;
	[SerializeField] private int clutchForFrames;
	
	[NonSerialized]
	public float idleRPM = 1400.0f;
	[NonSerialized]
	public float maxRPMGround = 10400.0f;
	[NonSerialized]
	public float maxRPMAir = 11000.0f;
	
	[NonSerialized]
	float idleLoad = 0.565f;
	[NonSerialized]
	float inAirLoad = 0.6f;
	
	float optimalHighRPM = 10000.0f;
	float optimalLowRPM = 8000.0f;
	

	[NonSerialized]
	public float minLoad = 0.5f;
	[NonSerialized]
	public float maxLoad = 0.65f;

	private float lastWheelRPM;
	
	float secondsThrottlingOnLimiter = 0;
	
	public AnimationCurve curve;

	public float rpmMagic;

	void Start()
	{
		this.curve = new AnimationCurve();
		// Maps rear-wheel speed to load while throttling: 0.65 up to a speed of 25, falling to
		// 0.58 at 55.
		this.curve.AddKey(new Keyframe(0, 0.65f, 0, 0));
		this.curve.AddKey(new Keyframe(25, 0.65f, 0, 0));
		this.curve.AddKey(new Keyframe(55, 0.58f, 0, 0));
		
		// These assignments overwrite any inspector values of these public fields when Start runs.
		this.rpmMagic = 3.5f;
		this.gearCoolDownTime = 0.2f;
		Reset();
	}
	
	public void Reset()
	{
		this.inAirFrames = 0;
		this.clutchForFrames = 0;
		this.gear = 0;
		this.gearCoolDown = 0;
		
		this.lastWheelRPM = 0;
		
		this.secondsThrottlingOnLimiter = 0.0f;
		
		this.RPM = this.idleRPM;
		this.load = this.idleLoad;
	}
	
	public void Update()
	{
		this.engineMixer.gameObject.SetActive(!MonoSingleton<GameSoundManager>.instance.muteRaceSounds);
	}
	
	public void UpdateEngine(PlayerBike bike, bool throttling, bool braking, bool inAir, bool crashed, float WheelAngularVelocity, float slope, float deltaTime, float leanX, float velocityX) {
		DebugSettings debugSettings = DebugSettings.instance;
		
		float volume = debugSettings.engineSound ? GameSystem.instance.volume : 0.0f;
		
		volume *= MonoSingleton<GameSoundManager>.instance.masterVolume;
		engineMixer.volume = volume * debugSettings.engineVolume;
		this.gearShiftSound.volume = volume * debugSettings.engineVolume;

		// Counts down in seconds and stops at 0. Shifting is only allowed once it reaches 0.
		gearCoolDown = Mathf.Max(gearCoolDown - deltaTime, 0);
		// inAir?
		if (inAir) {
			// A jump is treated as airborne only from the fifth call in a row with inAir set. The
			// first four calls are handled as grounded.
			if (++inAirFrames < 5) // debounce a bit
				inAir = false;
		}
		else {
			this.inAirFrames = 0;
		}

		float rpmInterpolateSpeed = 3.0f; // because of air rpm spikes
		float loadInterpolateSpeed = 5.2f;
		
		float newRPM;
		float newLoad = 0.5f;
		
		float maxRPM = inAir ? maxRPMAir : maxRPMGround;
		
		// RPM can only go above maxRPMGround in the air. The time spent there builds up until the
		// bike lands or stops throttling in the air.
		if (RPM > this.maxRPMGround)
		{
			this.secondsThrottlingOnLimiter += deltaTime;
		}
		
		if (inAir) {
			// In the air, leaning back past -0.2 counts as throttling, whatever the throttle input
			// is.
			throttling = leanX < -0.2f;
			rpmInterpolateSpeed = (braking || throttling) ? 3.0f : 0.4f;
			
			if (!throttling) {
				this.secondsThrottlingOnLimiter = 0;
			}
			
			// Once the limiter has been held longer than the debug setting allows, the target
			// drops to the ground maximum.
			bool holdLimiter = this.secondsThrottlingOnLimiter > debugSettings.throttleInAirForSecounds;
			
			if (throttling) {
				newRPM = holdLimiter ? maxRPMGround : maxRPM;
				newLoad = inAirLoad;
			}
			else {
				newRPM = idleRPM;
			}
		}
		else {
			this.secondsThrottlingOnLimiter = 0;
			
			float infIterMagic = 0.15f; // precalced (see old code)
			
			// filter rear wheel spikes with lowpass filter
			float wheelRPM = WheelAngularVelocity * 9.549296f;
			// A low-pass filter that weighs the new reading at 15% and the old at 85%. For
			// example, an old value of 1000 and a new one of 2000 give 1150.
			wheelRPM = wheelRPM * infIterMagic + this.lastWheelRPM * (1.0f - infIterMagic);
			this.lastWheelRPM = wheelRPM;
			
			bool switchedGear = false;
			
			// engine rpm
			if (!braking && gearCoolDown <= 0)
				newRPM = findRPM(false, crashed, wheelRPM, out switchedGear);
			else
				newRPM = calculateRPM (wheelRPM, gear);
			
			// A weight of 1/deltaTime makes the blend below jump straight to newRPM, so on the
			// ground RPM follows the gearbox value exactly.
			rpmInterpolateSpeed = 1.0f / deltaTime;
			
			// engine load
			if (throttling) {
				newLoad = 1.0f;
				if (curve != null) {
					newLoad = curve.Evaluate(bike.rearWheel.vel.magnitude);
				}
			}
			else if (braking && newRPM <= this.idleRPM) {
				newLoad = this.idleLoad;
			}
			else {
				// When coasting, load falls from idleLoad at velocityX 5 to 0 at velocityX 10. For
				// example, velocityX 7.5 gives about 0.28.
				newLoad = Mathf.Lerp(this.idleLoad, 0.0f, Mathf.Clamp01((velocityX - 5.0f) / 5.0f));
			}

			if(switchedGear)
			{
				if(MonoSingleton<GameSoundManager>.instance.muteRaceSounds == false)
				{
					this.gearShiftSound.Play();
				}
				// The clutch block below runs in this same call. It skips RPM smoothing, so RPM
				// keeps the value findRPM set, and it forces load to 0.5.
				this.clutchForFrames = 1;
				this.gearCoolDown = this.gearCoolDownTime;
			}
		}
		
		// super duper gear change override
		if (this.clutchForFrames > 0) {
			this.clutchForFrames--;
			newLoad = 0.5f;
			this.load = 0.5f;
		}
		else {
			// For example, a speed of 3 with deltaTime 0.02 moves RPM 6% of the way toward newRPM.
			rpmInterpolateSpeed = Mathf.Clamp (rpmInterpolateSpeed, 0.0f, 1.0f / deltaTime);
			this.RPM = this.RPM * (1.0f - rpmInterpolateSpeed * deltaTime) + newRPM * (rpmInterpolateSpeed * deltaTime);
		}
		
		this.RPM = Mathf.Min(Mathf.Max(RPM, this.idleRPM), maxRPM);
		
		
		// interpolate load
		float dts = Mathf.Clamp(deltaTime, 0.0f, 1.0f / 15.0f);
		this.load = this.load * (1.0f - loadInterpolateSpeed * dts) + newLoad * loadInterpolateSpeed * dts;
		
		newRPM = this.RPM;
		
		this.engineMixer.SetParameter("load", this.load);
		this.engineMixer.SetParameter("rpm", this.RPM);
	}
	
	public void UpdateEngineTo(float RPM, float load, float volume, float pan)
	{
		if (this.engineMixer)
		{
			float realVolume = DebugSettings.instance.engineSound ? GameSystem.instance.volume : 0.0f;
			realVolume *= volume;
			realVolume *= DebugSettings.instance.engineVolume;
			realVolume *= MonoSingleton<GameSoundManager>.instance.masterVolume;
			engineMixer.volume = realVolume;
			
			engineMixer.pan = pan;
			// The assignments also store the given values in the RPM and load properties.
			this.engineMixer.SetParameter("load", this.load = load);
			this.engineMixer.SetParameter("rpm", this.RPM = RPM);
		}
	}

	private float calculateRPM(float wheelRPM, int gear) {
		float final_drive = 49.0f / 13.0f;
		
		// For example, in gear 0 with a wheel RPM of 500: 1.93 * 3.77 * 500 * 3.5 ≈ 12,700.
		return Engine.gearboxRatios[gear] * final_drive * wheelRPM * rpmMagic;
	}
	
		/// <summary>
		/// Indexed by gear, from 0 to 4. Lower gears have larger ratios and so give a higher engine
		/// RPM for the same wheel speed.
		/// </summary>
		private static readonly float[] gearboxRatios = new float[]
		{
			27.0f / 14.0f, 23.0f / 15.0f, 23.0f / 18.0f, 24.0f / 22.0f, 20.0f / 21.0f
		};
	
	private float findRPM(bool inAir, bool crashed, float wheelRPM, out bool switchedGear) {
		switchedGear = false;
		
		float rpm = calculateRPM (wheelRPM, gear);
		
		if (!inAir && !crashed) {
			// Shifts up above 10000 and down below 8000, and writes RPM directly so the jump is
			// not smoothed. Both checks can fire in one call: if an upshift drops rpm below
			// optimalLowRPM, the second block shifts back down.
			if (rpm > optimalHighRPM && gear < gearboxRatios.Length - 1) {		
				gear++;
				switchedGear = true;
				
				rpm = calculateRPM(wheelRPM, gear);
				this.RPM = rpm;
			}
			if (rpm < optimalLowRPM && gear > 0) {
				gear--;
				switchedGear = true;
				
				rpm = calculateRPM(wheelRPM, gear);
				this.RPM = rpm;
			}
		}

		return rpm;
	}

}
