// Stand-in for the Unity engine's built-in components: renderers, colliders, camera (real
// projection maths), audio (state only), animation (clips finish after their length, unknown
// length at once) and particles keep the state the game sets and reads; nothing is drawn or
// played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Host;

namespace UnityEngine
{
	public enum TransparencySortMode { Orthographic = 2 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public class Renderer : Component
	{
		[SerializeField] Material m_Material;
		bool ownsMaterial;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; ownsMaterial = false; } }

		/// <summary>This renderer's own copy of its material, made on first use.</summary>
		public Material material
		{
			get
			{
				if (!ownsMaterial)
				{
					m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader)null);
					ownsMaterial = true;
				}
				return m_Material;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		bool ownsMesh;

		/// <summary>This filter's own copy of its mesh, made on first use.</summary>
		public Mesh mesh
		{
			get
			{
				if (!ownsMesh)
				{
					m_Mesh = m_Mesh != null ? (Mesh)m_Mesh.Copy() : new Mesh();
					ownsMesh = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; ownsMesh = false; }
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}

	/// <summary>No physics scene: a ray hits nothing.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public struct LayerMask
	{
		static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Menu", "Popup" };
		public static int NameToLayer(string layerName) { return Array.IndexOf(layers, layerName); }
	}

	public class Camera : Behaviour
	{
		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		[SerializeField] int m_CullingMask = -1;

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public RenderTexture targetTexture { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		Matrix4x4 projection { get { return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane); } }

		/// <summary>World to camera space: the camera looks down its +z, the view space down -z.</summary>
		Matrix4x4 worldToCamera
		{
			get { return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * transform.worldToLocalMatrix; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCamera.MultiplyPoint3x4(position);
			Vector3 clip = projection.MultiplyPoint(view);
			return new Vector3((clip.x + 1f) * 0.5f, (clip.y + 1f) * 0.5f, -view.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = 2f * position.z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			var local = new Vector3((position.x - 0.5f) * h * aspect, (position.y - 0.5f) * h, position.z);
			return transform.TransformPoint(local);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			Vector3 near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, m_NearClipPlane));
			return new Ray(near, near - transform.position);
		}
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get; set; }
		public float pan { get; set; }
		public float panLevel { get; set; } = 1f;
		public int priority { get; set; } = 128;
		public float time { get; set; }
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = m_Clip != null; time = 0f; }
		public void Stop() { isPlaying = false; }

		void Update()
		{
			if (!isPlaying) return;
			time += Time.deltaTime * m_Pitch;
			if (time < m_Clip.length) return;
			if (m_Loop) time = 0f;
			else isPlaying = false;
		}
	}

	public class AudioListener : Behaviour { }

	public class AnimationState
	{
		public float length { get; internal set; }
		public bool enabled { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get { return length > 0f ? time / length : 1f; } set { time = value * length; } }
	}

	public class Animation : Behaviour
	{
		[SerializeField] AnimationClip m_Clip;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[SerializeField] bool m_PlayAutomatically = true;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
		public bool isPlaying { get { return states.Values.Any(s => s.enabled); } }

		public AnimationClip GetClip(string name) { return m_Clips.FirstOrDefault(c => c != null && c.name == name); }

		public void AddClip(AnimationClip clip, string newName)
		{
			m_Clips.RemoveAll(c => c != null && c.name == newName);
			m_Clips.Add(clip);
			states.Remove(newName);
		}

		/// <summary>The clip's state; a clip the animation does not know has no length.</summary>
		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState state))
				{
					AnimationClip clip = GetClip(name);
					states[name] = state = new AnimationState { length = clip != null ? clip.length : 0f };
				}
				return state;
			}
		}

		public bool Play() { return m_Clip != null ? Play(m_Clip.name) : m_Clips.Count > 0 && Play(m_Clips[0].name); }

		public bool Play(string animation)
		{
			foreach (AnimationState other in states.Values) other.enabled = false;
			AnimationState state = this[animation];
			state.enabled = true;
			return true;
		}

		public void Stop() { foreach (AnimationState state in states.Values) { state.enabled = false; state.time = 0f; } }

		void Start()
		{
			if (m_PlayAutomatically) Play();
		}

		void Update()
		{
			foreach (AnimationState state in states.Values)
			{
				if (!state.enabled) continue;
				state.time += Time.deltaTime * state.speed;
				if (state.time >= state.length || state.time < 0f) state.enabled = false;
			}
		}
	}

	/// <summary>There is no state machine, so its parameters drive nothing.</summary>
	public class Animator : Behaviour
	{
		public void SetBool(string name, bool value) { }
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public Color32 color { get; set; }
			public uint randomSeed { get; set; }
		}

		readonly List<Particle> particles = new List<Particle>();

		public bool isPaused { get; private set; }
		public int particleCount { get { return particles.Count; } }

		public void Play(bool withChildren = true) { isPaused = false; }
		public void Pause(bool withChildren = true) { isPaused = true; }
		public void Clear(bool withChildren = true) { particles.Clear(); }
		public void Emit(Particle particle) { particles.Add(particle); }

		public int GetParticles(Particle[] into)
		{
			int n = System.Math.Min(into.Length, particles.Count);
			particles.CopyTo(0, into, 0, n);
			return n;
		}

		public void SetParticles(Particle[] from, int size)
		{
			particles.Clear();
			particles.AddRange(from.Take(size).Where(p => p.lifetime > 0f));
		}
	}

	public class Light : Behaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] float m_Intensity = 1f;
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
	}

	public class GUIText : Behaviour { }

	public static class Gizmos
	{
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
	}

	/// <summary>The software keyboard: visible while the host's `type` command is typing.</summary>
	public class TouchScreenKeyboard
	{
		public static bool visible { get; internal set; }
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { normal.textColor = other.normal.textColor; }
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}
}
