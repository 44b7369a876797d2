// Stand-in for the Unity engine's asset types. Art is never shipped: these are blank placeholders
// that keep what the game sets on them; Texture2D keeps its pixels (PNG through BigGustave),
// Mesh its arrays and bounds. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
	/// <summary>
	/// In Unity, Apply uploads the pixels set on the CPU side to the GPU and, when updateMipmaps is
	/// true, rebuilds the mip levels. In this stub it does nothing, and both arguments are ignored.
	/// </summary>
	public enum TextureFormat { ARGB32 = 5 }
	public enum TextureWrapMode { Repeat }
	public enum FilterMode { Bilinear = 1 }
	public enum RenderTextureFormat { ARGB32 = 0 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }

		/// <summary>A blank placeholder: 64 x 64, transparent.</summary>
		Texture2D() : this(64, 64) { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Resize(width, height);
			this.format = format;
			mipmapCount = mipmap ? 1 + (int)System.Math.Log(System.Math.Max(1, System.Math.Max(width, height)), 2) : 1;
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[w * h];
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: wrong number of pixels");
			pixels = (Color32[])colors.Clone();
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		/// <summary>Reads a PNG; rows are stored bottom first, as the engine does.</summary>
		public bool LoadImage(byte[] data)
		{
			Png png;
			try
			{
				png = Png.Open(data);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(png.Width, png.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Pixel p = png.GetPixel(x, height - 1 - y);
					pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			var builder = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
				}
			using (var stream = new MemoryStream())
			{
				builder.Save(stream);
				return stream.ToArray();
			}
		}

		/// <summary>Packs the textures into this one, in rows, and answers each one's UV rect.</summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
		{
			// Unity scales the textures down when they do not all fit within maximumAtlasSize.
			// This stub never scales anything: maximumAtlasSize only starts a new row, and the
			// atlas grows in height without limit. The makeNoLongerReadable argument is ignored.
			var places = new Vector2[textures.Length];
			int x = 0, y = 0, rowHeight = 0, w = 1;
			foreach (var entry in textures.Select((t, i) => new { t, i }).OrderByDescending(e => e.t.height))
			{
				if (x > 0 && x + entry.t.width > maximumAtlasSize) { x = 0; y += rowHeight + padding; rowHeight = 0; }
				places[entry.i] = new Vector2(x, y);
				x += entry.t.width + padding;
				w = System.Math.Max(w, x);
				rowHeight = System.Math.Max(rowHeight, entry.t.height);
			}
			Resize(w, System.Math.Max(1, y + rowHeight));
			var rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D t = textures[i];
				for (int ty = 0; ty < t.height; ty++)
					Array.Copy(t.pixels, ty * t.width, pixels, ((int)places[i].y + ty) * width + (int)places[i].x, t.width);
				rects[i] = new Rect(places[i].x / width, places[i].y / height, (float)t.width / width, (float)t.height / height);
			}
			return rects;
		}

		/// <summary>Nothing is rendered, so what is read is blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public bool useMipMap { get; set; }
		public int antiAliasing { get; set; } = 1;

		internal RenderTexture() { }

		/// <summary>
		/// Unity's RenderTexture keeps the depth and format it is given. This stub ignores both and
		/// keeps only the width and height.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return (Shader)Resources.Placeholder(typeof(Shader), name); }
	}

	public class Material : Object
	{
		[SerializeField] Shader m_Shader;
		[SerializeField] Texture m_MainTexture;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		Material() { }

		public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }

		public Material(Material source)
		{
			name = source.name;
			m_Shader = source.m_Shader;
			m_MainTexture = source.m_MainTexture;
			renderQueue = source.renderQueue;
			mainTextureScale = source.mainTextureScale;
			colors = new Dictionary<string, Color>(source.colors);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return colors.TryGetValue("_Color", out Color c) ? c : Color.white; } set { colors["_Color"] = value; } }

		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return offsets.TryGetValue(propertyName, out Vector2 o) ? o : Vector2.zero; }

		internal override Object Copy() { return new Material(this); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; }
		public Color32[] colors32 { get; set; }
		public Vector3[] normals { get; set; }
		public Vector4[] tangents { get; set; }
		public Bounds bounds { get; set; }

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			colors = null;
			colors32 = null;
			normals = null;
			tangents = null;
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Nothing is lit, so each vertex faces the camera.</summary>
		public void RecalculateNormals() { normals = vertices.Select(v => Vector3.back).ToArray(); }

		internal override Object Copy()
		{
			var copy = (Mesh)MemberwiseClone();
			copy.vertices = (Vector3[])vertices.Clone();
			copy.uv = (Vector2[])uv.Clone();
			copy.triangles = (int[])triangles.Clone();
			return copy;
		}
	}

	public class Font : Object { }

	/// <summary>A blank clip: silent, one second long.</summary>
	public class AudioClip : Object
	{
		[SerializeField] float m_Length = 1f;
		public float length { get { return m_Length; } }
	}

	public class AnimationClip : Object
	{
		[SerializeField] float m_Length;
		public float length { get { return m_Length; } }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		internal TextAsset(byte[] data) { this.data = data; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
	}

	/// <summary>The stand-in's bundle file is a zip of its assets by path (e.g. `version.txt`): a text asset
	/// holds its entry's bytes, art is a blank placeholder named after the path. A missing or unreadable
	/// file opens as null.</summary>
	public class AssetBundle : Object
	{
		System.IO.Compression.ZipArchive archive;

		public static AssetBundle CreateFromFile(string path)
		{
			try { return new AssetBundle { archive = System.IO.Compression.ZipFile.OpenRead(path), name = Path.GetFileName(path) }; }
			catch (Exception) { return null; }
		}

		public Object Load(string name, Type type)
		{
			var entry = archive.Entries.FirstOrDefault(e => e.FullName.StartsWith(name + "."));
			if (entry == null) return null;
			if (type != typeof(TextAsset) && type != typeof(Object)) return Resources.Placeholder(type, name);
			using (Stream s = entry.Open())
			using (var bytes = new MemoryStream())
			{
				s.CopyTo(bytes);
				return new TextAsset(bytes.ToArray()) { name = name };
			}
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// In Unity, Unload(true) also destroys the objects already loaded from the bundle.
			// Here unloadAllLoadedObjects is ignored and only the zip archive is closed.
			archive.Dispose();
		}
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	/// <summary>Keys evaluated as a cubic Hermite curve, as the engine does.</summary>
	public class AnimationCurve
	{
		readonly List<Keyframe> keys = new List<Keyframe>();

		public int AddKey(Keyframe key)
		{
			// Unity's AddKey does not add a key whose time is already taken and returns -1 for it.
			// This stub adds the duplicate anyway and returns an index.
			keys.Add(key);
			keys.Sort((a, b) => a.time.CompareTo(b.time));
			return keys.IndexOf(key);
		}

		public float Evaluate(float time)
		{
			if (keys.Count == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Count - 1].time) return keys[keys.Count - 1].value;
			int i = keys.FindIndex(k => k.time > time) - 1;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
				+ (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
