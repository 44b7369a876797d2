// Stand-in for the Unity engine's GameObject: components, active state, tag and layer, the
// scene-wide finds and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Host;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keptOnLoad;
		/// <summary>A prefab asset (a loaded view): never live, no lifecycle.</summary>
		internal bool isPrefab;

		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			PlayerLoop.Register(this, PlayerLoop.buildingPrefab);
			AddComponent(typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (!t.gameObject.activeSelfFlag) return false;
				return !destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			PlayerLoop.RefreshActivation(this);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public Component AddComponent(Type type) { return PlayerLoop.AddComponent(this, type); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		/// <summary>Depth first, this object first; inactive objects only when asked.</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var found = new List<Component>();
			Collect(transform, type, includeInactive, found);
			return found.ToArray();
		}

		static void Collect(Transform t, Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			found.AddRange(t.gameObject.GetComponents(type));
			foreach (Transform child in t.children.ToArray()) Collect(child, type, includeInactive, found);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		/// <summary>
		/// Unity's GetComponentInParent passes over inactive objects by default, while this loop
		/// checks every object up the chain, active or not.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		/// <summary>Calls the method, private ones too, with 0 or 1 argument on every MonoBehaviour here.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				received |= PlayerLoop.CallMessage(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>An active object by name, or by path from a root ("/Root/Child").</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
				foreach (GameObject root in PlayerLoop.liveObjects.ToArray())
				{
					if (root.transform.parent != null || root.name != parts[0]) continue;
					Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return PlayerLoop.liveObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		/// <summary>
		/// No tag table exists here: a tag that was never defined just matches nothing and gives
		/// null, where Unity throws. Likewise, the tag field takes any string, where Unity rejects
		/// an undefined one.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return PlayerLoop.liveObjects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy); }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Light light { get { return GetComponent<Light>(); } }
	}
}
