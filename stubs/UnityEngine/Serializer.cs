// Stand-in for what the Unity engine's deserializer does with scenes and prefabs: builds objects
// from the host's scene table and from views (content/Resources/*.json), sets their serialized
// fields, gives each null engine/NGUI-typed field of the game's own components a child named after
// it, and clones objects for Instantiate (serialized fields copied, inner references re-pointed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Host
{
	/// <summary>One object of a scene or view: a view to instantiate, or a name with components.</summary>
	public class ObjectSpec
	{
		public string name;
		public string view;
		public string tag;
		public int? layer;
		public bool active = true;
		public List<ComponentSpec> components = new List<ComponentSpec>();
		public List<ObjectSpec> children = new List<ObjectSpec>();
	}

	/// <summary>A component and its field values: numbers, strings, bools, lists, dictionaries,
	/// "@path" for an object of the tree, {"view": path} for a prefab.</summary>
	public class ComponentSpec
	{
		public Type type;
		public Dictionary<string, object> fields = new Dictionary<string, object>();
		public ComponentSpec(Type type) { this.type = type; }
	}

	static class Serializer
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
		static Dictionary<string, Type> typesByName;

		internal static Type FindType(string name)
		{
			if (typesByName == null)
			{
				typesByName = new Dictionary<string, Type>();
				var types = typeof(Serializer).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsNested)
					.OrderBy(t => t.Namespace == null ? 0 : t.Namespace == "NGUI" ? 1 : 2);
				foreach (Type t in types)
				{
					typesByName[t.FullName] = t;
					if (!typesByName.ContainsKey(t.Name)) typesByName[t.Name] = t;
				}
			}
			if (typesByName.TryGetValue(name, out Type type)) return type;
			throw new ArgumentException("Unknown component type " + name);
		}

		/// <summary>Engine and NGUI types: the ones the deserializer gives a child when a field is null.</summary>
		internal static bool IsEngineType(Type t) { return t.Namespace == "UnityEngine" || t.Namespace == "NGUI"; }

		internal static void BuildScene(IEnumerable<ObjectSpec> roots)
		{
			PlayerLoop.suspendAwake++;
			var built = new List<KeyValuePair<GameObject, ObjectSpec>>();
			List<GameObject> rootObjects;
			try
			{
				rootObjects = roots.Select(spec => Build(spec, null, built)).ToList();
				Func<string, GameObject> resolve = path =>
				{
					string[] parts = path.Split(new[] { '/' }, 2);
					GameObject root = rootObjects.FirstOrDefault(r => r.name == parts[0]);
					return root == null || parts.Length == 1 ? root : root.transform.Find(parts[1])?.gameObject;
				};
				Wire(built, resolve);
			}
			finally
			{
				PlayerLoop.suspendAwake--;
			}
			foreach (GameObject root in rootObjects) PlayerLoop.RefreshActivation(root);
		}

		/// <summary>A view's tree as a prefab asset: fields set and filled, no lifecycle.</summary>
		internal static GameObject BuildPrefab(ObjectSpec spec)
		{
			bool wasPrefab = PlayerLoop.buildingPrefab;
			PlayerLoop.buildingPrefab = true;
			PlayerLoop.suspendAwake++;
			try
			{
				var built = new List<KeyValuePair<GameObject, ObjectSpec>>();
				GameObject root = Build(spec, null, built);
				Wire(built, path => path.Length == 0 ? root : root.transform.Find(path)?.gameObject);
				return root;
			}
			finally
			{
				PlayerLoop.suspendAwake--;
				PlayerLoop.buildingPrefab = wasPrefab;
			}
		}

		static GameObject Build(ObjectSpec spec, Transform parent, List<KeyValuePair<GameObject, ObjectSpec>> built)
		{
			GameObject go;
			if (spec.view != null)
			{
				var prefab = Resources.Load(spec.view, typeof(GameObject)) as GameObject;
				if (prefab == null) throw new ArgumentException("Missing view " + spec.view);
				go = (GameObject)Clone(prefab, !PlayerLoop.buildingPrefab);
				if (spec.name != null) go.name = spec.name;
			}
			else go = new GameObject(spec.name ?? "GameObject");
			if (parent != null) go.transform.SetParent(parent, false);
			Merge(go, spec, built);
			return go;
		}

		/// <summary>Applies the spec to the object; a view entry naming a child that is already there
		/// (from a nested view) adds to it.</summary>
		static void Merge(GameObject go, ObjectSpec spec, List<KeyValuePair<GameObject, ObjectSpec>> built)
		{
			if (spec.tag != null) go.tag = spec.tag;
			if (spec.layer.HasValue) go.layer = spec.layer.Value;
			go.activeSelfFlag = spec.active;
			foreach (ComponentSpec c in spec.components)
				if (go.GetComponent(c.type) == null) go.AddComponent(c.type);
			built.Add(new KeyValuePair<GameObject, ObjectSpec>(go, spec));
			foreach (ObjectSpec child in spec.children)
			{
				Transform existing = child.view == null && child.name != null ? go.transform.Find(child.name) : null;
				if (existing != null) Merge(existing.gameObject, child, built);
				else Build(child, go.transform, built);
			}
		}

		static void Wire(List<KeyValuePair<GameObject, ObjectSpec>> built, Func<string, GameObject> resolve)
		{
			foreach (var entry in built)
				foreach (ComponentSpec c in entry.Value.components)
				{
					Component target = entry.Key.GetComponent(c.type);
					foreach (var field in c.fields) SetMember(target, field.Key, field.Value, resolve);
				}
			foreach (var entry in built)
				foreach (Component c in entry.Key.components.ToArray())
					if (!IsEngineType(c.GetType())) Fill(c);
		}

		/// <summary>Every null engine/NGUI-typed serialized field gets a child named after the field.</summary>
		static void Fill(Component c)
		{
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				Type t = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(t) || !IsEngineType(t) || t.IsAbstract) continue;
				if (f.GetValue(c) as Object) continue;
				if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				{
					Transform child = c.transform.Find(f.Name);
					if (child == null)
					{
						child = new GameObject(f.Name).transform;
						child.SetParent(c.transform, false);
					}
					if (t == typeof(GameObject)) f.SetValue(c, child.gameObject);
					else f.SetValue(c, child.GetComponent(t) ?? child.gameObject.AddComponent(t));
				}
				else f.SetValue(c, Resources.Placeholder(t, f.Name));
			}
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (serializedFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
					if (!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
						list.Add(f);
			return serializedFields[type] = list.ToArray();
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static void SetMember(Component target, string name, object value, Func<string, GameObject> resolve)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, All);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType, resolve)); return; }
				// Unlike Unity's deserializer, which sets only serialized fields, a spec may name
				// any field of the type or its bases, private or marked NonSerialized included, or
				// any writable property.
				PropertyInfo p = t.GetProperty(name, All);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, resolve)); return; }
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + name);
		}

		static object Convert(object value, Type type, Func<string, GameObject> resolve)
		{
			if (value == null) return null;
			if (type.IsInstanceOfType(value) && !(value is IList) && !(value is IDictionary)) return value;
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object obj;
				if (value is string s && s.StartsWith("@")) obj = resolve(s.Substring(1));
				else if (value is IDictionary<string, object> d && d.ContainsKey("view")) obj = Resources.Load((string)d["view"], typeof(GameObject));
				else return Resources.Load((string)value, type);
				if (obj == null) throw new ArgumentException("Nothing at " + value);
				if (type.IsInstanceOfType(obj)) return obj;
				Component c = ((GameObject)obj).GetComponent(type);
				if (c == null) throw new ArgumentException(value + " has no " + type.Name);
				return c;
			}
			if (type.IsEnum) return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, System.Convert.ToInt64(value));
			if (type == typeof(string)) return value.ToString();
			if (type.IsPrimitive) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			var list = value as IList;
			if (list != null)
			{
				float F(int i) { return i < list.Count ? System.Convert.ToSingle(list[i], CultureInfo.InvariantCulture) : 0f; }
				if (type == typeof(Vector2)) return new Vector2(F(0), F(1));
				if (type == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
				if (type == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
				if (type == typeof(Color)) return new Color(F(0), F(1), F(2), list.Count > 3 ? F(3) : 1f);
				if (type == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList result = type.IsArray ? Array.CreateInstance(element, list.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < list.Count; i++)
				{
					object item = Convert(list[i], element, resolve);
					if (type.IsArray) result[i] = item; else result.Add(item);
				}
				return result;
			}
			if (value is IDictionary<string, object> fields)
			{
				object obj = Activator.CreateInstance(type, true);
				foreach (var field in fields)
				{
					FieldInfo f = type.GetField(field.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f == null) throw new ArgumentException(type.Name + " has no field " + field.Key);
					f.SetValue(obj, Convert(field.Value, f.FieldType, resolve));
				}
				return obj;
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		internal static Object Instantiate(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = original.Copy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Object clone = Clone(original, true);
			GameObject root = clone as GameObject ?? ((Component)clone).gameObject;
			root.name = (original as GameObject ?? ((Component)original).gameObject).name + "(Clone)";
			PlayerLoop.RefreshActivation(root);
			return clone;
		}

		/// <summary>Copies the object's tree; a component clones its object's tree and answers its copy.</summary>
		internal static Object Clone(Object original, bool live)
		{
			if (!(original is GameObject) && !(original is Component)) return original;
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			bool wasPrefab = PlayerLoop.buildingPrefab;
			PlayerLoop.buildingPrefab = !live;
			PlayerLoop.suspendAwake++;
			try
			{
				CloneTree(source.transform, null, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component from && !(from is Transform))
						foreach (FieldInfo f in SerializedFields(from.GetType()))
							f.SetValue(pair.Value, CopyValue(f.GetValue(from), map, 0));
			}
			finally
			{
				PlayerLoop.suspendAwake--;
				PlayerLoop.buildingPrefab = wasPrefab;
			}
			return map[original];
		}

		static void CloneTree(Transform from, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject src = from.gameObject;
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			map[from] = go.transform;
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.m_LocalPosition = from.m_LocalPosition;
			go.transform.m_LocalRotation = from.m_LocalRotation;
			go.transform.m_LocalScale = from.m_LocalScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.owner = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in from.children) CloneTree(child, go.transform, map);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			if (value is Object obj) return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (value is IList list)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			Type type = value.GetType();
			// Past depth 7, and for any UnityEngine value that is not an Object, the same instance
			// is handed to the clone instead of a copy, so the two share it. Unity's Instantiate
			// gives the clone its own copies of nested serializable classes.
			if (type.Namespace == "UnityEngine" || depth > 7) return value;
			object result = type.IsValueType ? value : Activator.CreateInstance(type, true);
			foreach (FieldInfo f in SerializedFields(type)) f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
			return result;
		}
	}
}
