/*
 * Emits dust particles from wheel positions and moves them along the track surface in LateUpdate.
 * Emit spawns one particle for each emitThresholds entry and stops at the first threshold that the
 * strength fails. The offset, launch angle, speed and size of each particle come from random
 * ranges, and angle, speed and size also grow with strength. LateUpdate caps the particle count
 * depending on camera focus and kills particles that leave the track's x range. It pushes
 * particles that sink below the surface back onto it, damps their velocity and can recolour them
 * from the track lighting. Start allocates the buffers, sets the particle system and converts the
 * angles to radians.
 */
using UnityEngine;

public class DustParticleSystem : MonoBehaviour
{
	public Track track;

	[SerializeField] private string texturePath;
	[SerializeField] private float upSpeed;
	[SerializeField] private float rearMaxSize;
	[SerializeField] private float rearMinSize;
	[SerializeField] private float frontMaxSize;
	[SerializeField] private float frontMinSize;
	/// <summary>
	/// Marks particles that the count cap killed in the current LateUpdate, so the main loop skips
	/// them once and clears the mark. It always has the same length as particles.
	/// </summary>
	bool[] particleMapOfDeath;
	/// <summary>
	/// Rises by one on each LateUpdate, which rotates which quarter of the particles gets updated.
	/// </summary>
	int updateOffset = 0;
	Color32 dustColor;
	
	private new ParticleSystem particleSystem;
	private ParticleSystem.Particle[] particles;
	private bool hasCameraFocus = false;
	
	[SerializeField] private float friction = 0.1f;
	/// <summary>
	/// Raised to the fourth power in Start, because each particle is updated only one frame in
	/// four. For example, a friction of 0.1 gives 0.9^4 ≈ 0.656.
	/// </summary>
	private float oneMinusFrictionTimeScaled = 1.0f;
	[SerializeField] private float damping = 0.1f;
	private float oneMinusDampingTimeScaled = 1.0f;
	
	[SerializeField] private float xMinOffset = -0.4f;
	[SerializeField] private float xMaxOffset = 0.4f;
	[SerializeField] private float yMinOffset = -0.8f;
	[SerializeField] private float yMaxOffset = -1.2f;
	[SerializeField] private float minAngle = 2.0f;
	[SerializeField] private float maxAngle = 25.0f;
	[SerializeField] private float strengthAngle = 55.0f;
	[SerializeField] private float minSpeed = 4.0f;
	[SerializeField] private float maxSpeed = 6.0f;
	[SerializeField] private float strengthSpeed = 6.0f;
	[SerializeField] private float timeToLive = 1.1f;
	[SerializeField] private float velocityInheritance = 0.95f;
	[SerializeField] private float[] emitThresholds = new float[2];

	/// <summary>
	/// Each particle is updated on one frame out of every four, staggered by updateOffset so the
	/// updated set rotates.
	/// </summary>
	private const int updateEveryNFrame = 4;
	
	public bool isPaused
	{
		get { return particleSystem.isPaused; }
		set 
		{ 
			// Calls Pause or Play only when the state actually changes, and passes false so that
			// child systems are not affected.
			if (value != this.particleSystem.isPaused)
			{
				if (value) this.particleSystem.Pause(false);
				else this.particleSystem.Play(false);
			}
		}
	}
	
	private void Start()
	{
		// Apply friction
		this.oneMinusFrictionTimeScaled = Mathf.Pow(1.0f - this.friction, 4);
		this.oneMinusDampingTimeScaled = Mathf.Pow(1.0f - this.damping, 4);
		
		// After Start these fields hold radians, not the degrees shown in the inspector.
		this.minAngle = Mathf.Deg2Rad * this.minAngle;
		this.maxAngle = Mathf.Deg2Rad * this.maxAngle;
		this.strengthAngle = Mathf.Deg2Rad * this.strengthAngle; 
		
		// For example, a maxParticlesSelf of 300 and a maxParticlesOthers of 100 give min(200,
		// 300) + 50 = 250 slots. LateUpdate enlarges the buffer if the system ever holds more
		// particles.
		this.particles = new ParticleSystem.Particle[Mathf.Min(200, Mathf.Max(Platform.device.maxParticlesSelf, Platform.device.maxParticlesOthers)) + 50];
		this.particleMapOfDeath = new bool[particles.Length];
		this.particleSystem = base.particleSystem;
		
		// Sets the texture on the shared material, so every renderer that uses this material shows
		// it.
		Material mat = this.particleSystem.renderer.sharedMaterial;
		mat.mainTexture = GameResources.LoadTexture(texturePath);
	}
	
	public void SetColor(Color color)
	{
		this.dustColor = color;
	}
	
	public void SetHasCameraFocus(bool hasCameraFocus)
	{
		this.hasCameraFocus = hasCameraFocus;
	}
	
	public void Emit(bool isRearWheel, Vector3 position, Vector2 velocity, float strength)
	{
		// Returns before Start has run, because the field is still unset until then.
		if (!this.particleSystem) return;
		
		// For example, with thresholds {0.1, 0.5}, a strength of 0.3 emits one particle, 0.6 emits
		// two, and 0.05 emits none.
		for (int i = 0; i < this.emitThresholds.Length; i++)
		{
			if (strength < emitThresholds[i])
				return; // Dont emit at this one, because we are under the treshold level.
			EmitParticle(isRearWheel, position, velocity, strength);
		}
	}
	
	private void EmitParticle(bool isRearWheel, Vector3 position, Vector2 velocity, float strength)
	{
		Plane2 plane = this.track.GetPlaneAt(position.x);
		Vector2 normal = plane.normal;
		// The tangent is the plane normal turned by 90 degrees, so the random x and y offsets are
		// applied along the track surface and across it.
		Vector2 tangent = new Vector2(-plane.normal.y, plane.normal.x);
		float xOff = Random.Range(xMinOffset, xMaxOffset);
		float yOff = Random.Range(yMinOffset, yMaxOffset);
		position.x += -xOff * tangent.x + yOff * normal.x;
		position.y += -xOff * tangent.y + yOff * normal.y;

		// Replaces the velocity component along the normal with upSpeed and keeps the tangential
		// part. Only x is then scaled by velocityInheritance.
		velocity = velocity + (upSpeed - Vector2.Dot(velocity, normal)) * normal;
		velocity.x *= this.velocityInheritance;
		
		// For example, with the defaults and a strength of 1, the angle lies between 57 and 80
		// degrees and the speed between 10 and 12. The velocity added is speed times the tangent
		// rotated by -angle.
		float angle = Random.Range(this.minAngle, maxAngle) + this.strengthAngle * strength;
		float speed = Random.Range(this.minSpeed, maxSpeed) + this.strengthSpeed * strength;

		Vector2 deviation = speed * Math.Rotate(tangent, -angle);
		velocity = velocity + deviation;
		
		float max, min;
		if (isRearWheel)
		{
			max = this.rearMaxSize;
			min = this.rearMinSize;
		}
		else
		{
			max = this.frontMaxSize;
			min = this.frontMinSize;
		}
		float particleSize = Random.Range(min, max) * strength;
		
		// dir is one frame of travel. The particle starts one frame back, and the light is sampled
		// ten frames' travel ahead.
		Vector3 dir = (Vector3)velocity * Time.deltaTime;

		Color32 color;
		if (Platform.device.wantedQuality <= 2)
		{
			// Darken the color depending on the environment around the position
			color = this.track.GetLightColorAt(position.x + 10.0f * dir.x);
			// Multiplies each light channel by the dust colour. For example, 200 * 128 / 255 gives
			// 100.
			color.r = (byte)(color.r * this.dustColor.r / 255);
			color.g = (byte)(color.g * this.dustColor.g / 255);
			color.b = (byte)(color.b * this.dustColor.b / 255);
		}
		else
		{
			color = this.dustColor;
		}
				
		ParticleSystem.Particle particle = new ParticleSystem.Particle();
		particle.position = position - dir;
		particle.velocity = (Vector3)velocity;
		particle.size = particleSize;
		particle.lifetime = this.timeToLive;
		particle.color = color;
		particle.rotation = (float)Random.Range(0, 360);
		particle.startLifetime = this.timeToLive;
		particle.randomSeed = (uint)Random.seed;
		
		this.particleSystem.Emit(particle);
	}
	
	private void FixedUpdate()
	{
		// Mirrors the game's pause state onto the particle system on every physics step.
		this.isPaused = GameSystem.instance.isPaused;
	}
	
	private void LateUpdate()
	{
		if (this.track && !GameSystem.instance.isPaused)
		{
			bool recoloringAllowed = Platform.device.shouldUpdateDustColor;
			int nparticles = this.particleSystem.particleCount;
			// Adds 25 spare slots so the buffer is not reallocated every time the count goes up by
			// one.
			if (this.particles.Length < nparticles)
			{
				this.particles = new ParticleSystem.Particle[nparticles + 25];
				this.particleMapOfDeath = new bool[particles.Length];
			}
			
			int maxParts;
			if (this.hasCameraFocus)
				maxParts = Platform.device.maxParticlesSelf;
			else
				maxParts = Platform.device.maxParticlesOthers;
			
			int num = this.particleSystem.GetParticles(this.particles);
			// Sets lifetime to 0 on random particles until the loop has run down to maxParts. For
			// example, with 120 particles and a cap of 100 the loop runs 20 times.
			for (int i = num; i > maxParts; i--)
			{
				int rm = Random.Range(0, i);
				this.particles[rm].lifetime = 0.0f;
				this.particleMapOfDeath[rm] = true;
			}
			
			Vector3 pos;
			float x, y; // abbrivations for pos.x, pos.y
			Vector3 v;
			Plane2 plane;
			float trackScaleX = this.track.scale.x;
			// Any particle whose x falls below 0 or above this length is killed, so GetPlaneAt is
			// only asked about x values inside the track.
			float length = this.track.actualLength - trackScaleX;
			Color32 lightCol;
			for (int i = 0; i < num; i++)
			{
				if (this.particleMapOfDeath[i])
				{
					this.particleMapOfDeath[i] = false;
					continue;
				}

				// False means this particle is left untouched this frame.
				bool shouldThisBeUpdated = ((i + updateOffset) % updateEveryNFrame == 0);
				if (!shouldThisBeUpdated)
				{
					continue;
				}

				pos = this.particles[i].position;
				x = pos.x;
				y = pos.y;

				// Look up track plane
				v = this.particles[i].velocity;
				if (x < 0.0f)
				{
					this.particles[i].lifetime = 0.0f;
					continue;
				}
				else if (x > length)
				{
					x = length;
					this.particles[i].lifetime = 0.0f;
					continue;
				}
				else
				{
					plane = this.track.GetPlaneAt(x);
				}
				
				// Update velocity and position
				float dist = plane.normal.x * x + plane.normal.y * y + plane.d;
				float one_minus_friction;
				if (dist < 0.0f /* particle went beneath the track */)
				{
					// Below the surface, the particle is pushed back onto it along the
					// normal, and the stronger friction is used so it drags along the ground.
					x -= plane.normal.x * dist;
					y -= plane.normal.y * dist;
					one_minus_friction = this.oneMinusFrictionTimeScaled;
				}
				else
				{
					one_minus_friction = this.oneMinusDampingTimeScaled;
				}

				v.x *= one_minus_friction;
				v.y *= one_minus_friction;
				// Zeroing z keeps the particles in the track's plane.
				v.z = 0.0f;

				// Colorize the particle
				
				if (recoloringAllowed)
				{
					this.track.GetInterpolatedLightColorAt(x, out lightCol, trackScaleX);
					lightCol.r = (byte)(lightCol.r * dustColor.r / 255);
					lightCol.g = (byte)(lightCol.g * dustColor.g / 255);
					lightCol.b = (byte)(lightCol.b * dustColor.b / 255);
					// Keeps the particle's current alpha so that the recolouring does not override
					// it.
					lightCol.a = this.particles[i].color.a;
					this.particles[i].color = lightCol;
				}

				this.particles[i].velocity = v;
				pos.x = x;
				pos.y = y;
				this.particles[i].position = pos;
			}
					
			// Writes every read particle back, including the ones set to lifetime 0.
			this.particleSystem.SetParticles(this.particles, num);
			updateOffset = ++updateOffset;
		}
	}
}
