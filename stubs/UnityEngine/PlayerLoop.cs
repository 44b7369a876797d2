// Stand-in for the Unity engine's player loop, which the host drives: the live objects, the
// lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable,
// OnDestroy), Destroy at frame end and scene loading from the host's scene table.
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// The build's pack step (tools/pack) and the tests set the folders the game works in.
[assembly: InternalsVisibleTo("Pack")]
[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine.Host
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> liveObjects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>While views are built: new objects are prefab assets, with no lifecycle.</summary>
		internal static bool buildingPrefab;
		/// <summary>While a scene or clone is built: Awake waits until its fields are set.</summary>
		internal static int suspendAwake;

		/// <summary>Scene name -> builder of its root objects; the host fills it.</summary>
		public static readonly Dictionary<string, Func<IEnumerable<ObjectSpec>>> scenes = new Dictionary<string, Func<IEnumerable<ObjectSpec>>>();
		static string pendingScene;
		static AsyncOperation pendingOperation;
		static float fixedAccumulator;

		internal static void Register(GameObject go, bool prefab)
		{
			go.isPrefab = prefab;
			if (!prefab) liveObjects.Add(go);
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent: " + type + " is not a component type");
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			if (suspendAwake == 0) RefreshComponent(c);
			return c;
		}

		internal static bool IsLive(GameObject go) { return !go.isPrefab && !go.destroyed; }

		/// <summary>Brings a component's lifecycle state in line with its object's: Awake, OnEnable, OnDisable.</summary>
		internal static void RefreshComponent(Component c)
		{
			if (c.destroyed || !IsLive(c.owner) || !(c is Behaviour)) return;
			bool active = c.owner.activeInHierarchy;
			if (active && !c.m_Awoken)
			{
				c.m_Awoken = true;
				Send(c, "Awake");
				if (c.destroyed) return;
			}
			bool shouldBeEnabled = active && c.m_Awoken && c.isEnabledFlag;
			if (shouldBeEnabled && !c.m_EnabledCalled)
			{
				c.m_EnabledCalled = true;
				Send(c, "OnEnable");
			}
			else if (!shouldBeEnabled && c.m_EnabledCalled)
			{
				c.m_EnabledCalled = false;
				Send(c, "OnDisable");
			}
			if (!active) Coroutines.Stop(c as MonoBehaviour, co => true);
		}

		internal static void RefreshActivation(GameObject go)
		{
			if (suspendAwake > 0 || !IsLive(go)) return;
			foreach (Component c in go.components.ToArray()) RefreshComponent(c);
			foreach (Transform child in go.transform.children.ToArray()) RefreshActivation(child.gameObject);
		}

		internal static void ScheduleDestroy(Object obj, float when)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				liveObjects.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.owner.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_EnabledCalled) { c.m_EnabledCalled = false; Send(c, "OnDisable"); }
			Coroutines.Stop(c as MonoBehaviour, co => true);
			Coroutines.CancelInvoke(c as MonoBehaviour, null);
			if (c.m_Awoken) Send(c, "OnDestroy");
			c.destroyed = true;
		}

		/// <summary>Sends a lifecycle message if the component has it; exceptions are logged.</summary>
		internal static object Send(Component c, string message, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), message, args.Length);
			if (m == null) return null;
			try
			{
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		/// <summary>The most derived method of the name, private ones too, with the given arity (-1: any).</summary>
		internal static MethodInfo FindMethod(Type type, string name, int arity)
		{
			string key = type.FullName + ":" + name + ":" + arity;
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && (arity < 0 || m.GetParameters().Length == arity))
					{
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			methods[key] = found;
			return found;
		}

		/// <summary>SendMessage: the method with one argument when one is given, else with none.</summary>
		internal static bool CallMessage(Component c, string name, object value)
		{
			MethodInfo m = null;
			if (value != null) m = FindMethod(c.GetType(), name, 1);
			if (m == null) m = FindMethod(c.GetType(), name, 0);
			if (m == null) m = FindMethod(c.GetType(), name, 1);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 1 ? new[] { value } : new object[0];
			try
			{
				m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		static IEnumerable<Behaviour> Behaviours()
		{
			foreach (GameObject go in liveObjects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is Behaviour b && !b.destroyed && b.m_EnabledCalled) yield return b;
		}

		/// <summary>One frame of the player loop.</summary>
		public static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			foreach (Behaviour b in Behaviours())
			{
				if (b.m_Started || !b.m_EnabledCalled || b.destroyed) continue;
				b.m_Started = true;
				if (Send(b, "Start") is IEnumerator routine) Coroutines.Start((MonoBehaviour)b, routine);
			}
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				foreach (Behaviour b in Behaviours()) if (b.m_Started && b.m_EnabledCalled && !b.destroyed) Send(b, "FixedUpdate");
				Time.inFixedStep = false;
			}
			foreach (Behaviour b in Behaviours()) if (b.m_Started && b.m_EnabledCalled && !b.destroyed) Send(b, "Update");
			Coroutines.RunInvokes();
			Coroutines.Resume(false);
			foreach (Behaviour b in Behaviours()) if (b.m_Started && b.m_EnabledCalled && !b.destroyed) Send(b, "LateUpdate");
			// Rendering: each enabled camera renders (nothing is drawn), then its object's scripts get OnPostRender.
			foreach (Behaviour b in Behaviours()) if (b.m_Started && b.m_EnabledCalled && !b.destroyed && b.GetComponent<Camera>() is Camera c && c.enabled) Send(b, "OnPostRender");
			Coroutines.Resume(true);
			EndOfFrame();
		}

		static void EndOfFrame()
		{
			foreach (var entry in destroyQueue.ToArray())
			{
				if (entry.Value > Time.time) continue;
				destroyQueue.Remove(entry);
				DestroyNow(entry.Key);
			}
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadScene(scene);
			}
		}

		internal static AsyncOperation RequestScene(string name)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it is not in the host's scene table");
				return null;
			}
			pendingScene = name;
			pendingOperation = new AsyncOperation();
			return pendingOperation;
		}

		internal static bool isLoadingLevel { get { return pendingScene != null; } }
		internal static string loadedLevelName = string.Empty;

		/// <summary>Destroys every root object not kept by DontDestroyOnLoad, then builds the named scene.</summary>
		public static void LoadScene(string name)
		{
			foreach (GameObject go in liveObjects.ToArray())
				if (go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
			destroyQueue.RemoveAll(e => e.Key.destroyed);
			loadedLevelName = name;
			Time.levelLoaded = Time.time;
			Serializer.BuildScene(scenes[name]());
			if (pendingOperation != null) { pendingOperation.isDone = true; pendingOperation = null; }
		}

		/// <summary>OnApplicationPause/Focus/Quit to every live behaviour, as the host says.</summary>
		public static void SendApplicationMessage(string message, params object[] args)
		{
			foreach (GameObject go in liveObjects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed && c.m_Awoken)
						if (args.Length == 1) CallMessage(c, message, args[0]); else Send(c, message, args);
		}

		/// <summary>The active root objects, for the host's tree command.</summary>
		public static IEnumerable<GameObject> Roots() { return liveObjects.Where(go => go.transform.parent == null && go.activeSelf).ToArray(); }
	}
}
