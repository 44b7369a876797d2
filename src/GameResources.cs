/*
 * Loads assets from runtime asset bundles with Resources as the fallback, and manages an optional
 * high-resolution bundle. DownloadHighResBundle only builds a HighResBundleDownload for the
 * platform's zip. The caller sets its action and runs Enumerator, which downloads, unpacks to the
 * bundle path and reports progress. LoadHighResBundle then opens that file. LoadBundle accepts a
 * bundle only if its version text matches Game.assetBundleVersion, adding it to the static list
 * that LoadFromInternalOrBundle searches before Resources.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class HighResBundleDownload {
	public enum Response {
		Downloading,
		Unpacking,
		Done,
		Failed,
	}

	/// <summary>
	/// Listener receiving the state, a progress from 0 to 1 and a text detail.
	/// </summary>
	public Action<Response, float, string> action;
	WWW www;
	string savePath;

	public HighResBundleDownload(string url, string savePath) {
		// The download starts as soon as the object is constructed.
		www = new WWW(url);
		this.savePath = savePath;
	}

	string FormatBytes(int bytes) {
		// Values over 10 MiB are shown in MiB and values over 10 KiB in KiB: 20,000,000 bytes
		// gives "19.07MiB" and 5,000 bytes gives "5000B".
		if (bytes > 10 * 1024 * 1024) return string.Format("{0:F2}MiB", bytes / (1024.0f * 1024.0f));
		if (bytes > 10 * 1024) return string.Format("{0:F2}KiB", bytes / 1024.0f);
		return string.Format("{0}B", bytes);
	}

	public IEnumerator Enumerator ()
	{
		while (!www.isDone && string.IsNullOrEmpty(www.error)) {
			// Download progress is scaled by 0.99 so that 1.0 is reported only with Done or
			// Failed.
			Call(Response.Downloading, 0.99f * www.progress, "About 15 MiB of data");
			yield return new Wait(0.1f);
		}
		
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Download error: " + www.error);
			Call(Response.Failed, 1.0f);
			yield return new Wait(0.1f);
			yield break;
		}

		Call(Response.Unpacking, 0.99f, "");
		yield return new Wait(0.5f);
		bool couldDecompress = false;
		try
		{
			// Unpacks the entry named Highres.assets from the zip into savePath; an exception is
			// treated like a failed decompress.
			using (var zipStream = new MemoryStream(www.bytes))
			{
				using (var unzippedStream = AtomicFileWriter.Open(savePath))
				{
					couldDecompress = ZipUtil.Decompress("Highres.assets", zipStream, unzippedStream);
				}
			}
		}
		catch (Exception e)
		{
			couldDecompress = false;
			Debug.LogWarning("Failed to decompress bundle of size " + www.bytes.Length + " bytes.");
			Debug.LogException(e);
		}
		
		if (couldDecompress)
		{
			Call(Response.Done, 1.0f);
		}
		else
		{
			// A failed unpack removes the file at savePath, so a later existence check does not
			// count it as an installed pack.
			File.Delete(savePath);
			Call(Response.Failed, 1.0f);
		}		
		yield return new Wait(0.5f);
	}


	void Call(Response value, float progress, String str = "") {
		if (action != null) action(value, progress, str);
	}
}

public class GameResources
{
	public static float bundleLoadingProgress = 0f;

	/// <summary>
	/// Holds the bundles accepted by LoadBundle, which LoadFromInternalOrBundle searches in
	/// insertion order.
	/// </summary>
	static List<AssetBundle> bundles = new List<AssetBundle>();

	static string highresBundleName = "Highres.assets";
	public static string highresBundleBaseUri = "<INSERT ASSET BUNDLE BASE URL HERE>";
	static string highresBundlePath {
		get {
			return Path.Combine(Paths.AssetBundlesPath, highresBundleName);
		}
	}
	
	/// <summary>
	/// Caches the first existence check; LoadHighResBundle overwrites it with the actual outcome of
	/// loading.
	/// </summary>
	static bool? m_hasHighresPack = null;
	public static bool hasHighresPack {
		get {
			if (m_hasHighresPack == null) {
				m_hasHighresPack = File.Exists( highresBundlePath );
			}
			return m_hasHighresPack.Value;
		}
	}

	public static bool isHighresPackLoaded { get; private set; }

	static AssetBundle LoadBundle (string path, out string version)
	{
		version = null;

		Debug.Log("Loading bundle: " + path);

		if (!File.Exists(path))
		{
			Debug.Log("Bundle doesn't exist.");
			return null;
		}
		
		var bundle = AssetBundle.CreateFromFile(path);
		if (bundle == null)
		{
			Debug.Log("Bundle could not be loaded");
			return null;
		}
		
		var t2 = bundle.Load("version", typeof(TextAsset)) as TextAsset;
		if (t2 == null)
		{
			Debug.Log("Could not find version in bundle");
			return null;
		}
		
		version = t2.text;
		
		// A bundle with a different version is unloaded together with its loaded objects and its
		// file is deleted. A failed delete is ignored and the method still returns null.
		if (version == null || version != Game.assetBundleVersion)
		{
			Debug.LogWarning("Wrong bundle version \"" + version + "\" expected \"" + Game.assetBundleVersion + "\".");
			bundle.Unload(true);
			try
			{
				File.Delete(path);
			}
			catch
			{
				//do nothing
			}
			return null;
		}

		Debug.Log("Bundle loaded successfully: " + path);
		bundles.Add(bundle);
		return bundle;
	}


	public static bool LoadHighResBundle()
	{
		string version;
		AssetBundle bundle = LoadBundle( highresBundlePath, out version );
		if ( bundle != null ) {
			m_hasHighresPack = true;		
			isHighresPackLoaded = true;
			return true;
		}

		// The pack is marked absent because a missing, unreadable or outdated file can't be used;
		// LoadBundle has already deleted an outdated one.
		m_hasHighresPack = false;
		return false;
	}

	public static HighResBundleDownload DownloadHighResBundle()
	{
		// The URL has the shape
		// base/asset-bundle-<assetBundleVersion>/<platform>-Highres.assets.zip.
		string url = highresBundleBaseUri + "/asset-bundle-" + Game.assetBundleVersion + "/" + Platform.platform + "-" + highresBundleName + ".zip";
		Debug.Log("Highres asset bundle does not exist, downloading now...");
		Debug.Log(url);

		return new HighResBundleDownload(url, highresBundlePath);
	}

	public static T LoadFromInternalOrBundle <T>( string path, bool onlyFromBundle = false) where T : UnityEngine.Object
	{
		T asset = null;

		// Stops at the first bundle that has the asset. Entries that compare equal to null, such
		// as an unloaded bundle, are removed, and i steps back so the next entry is not skipped.
		for (int i = 0; asset == null && i < bundles.Count; i++)
		{
			if (bundles[i] == null)
			{
				bundles.RemoveAt(i);
				i--;
				continue;
			}

			asset = bundles[i].Load( path, typeof( T ) ) as T;
		}

		// Resources is consulted only when no bundle had the asset and onlyFromBundle is false.
		if ( ! onlyFromBundle && asset == null) {
			asset = Resources.Load( path, typeof( T ) ) as T;
		}

		if ( asset == null ) {
			Debug.LogWarning( "Failed to load asset: " + path );
		}

		return asset;
	}

	public static Texture2D LoadTexture (string file)
	{
		// Tries the quality-suffixed name first and then the bare name. A texture missing under
		// both names is logged as an error and null is returned.
		Texture2D texture = LoadTextureIfExists(file);
		if (texture == null)
		{
			Debug.Log("could not load texture: " + file + " trying with default");
			texture = LoadFromInternalOrBundle< Texture2D >( file );
		}

		if ( texture == null ) {
			Debug.LogError( "Failed to load texture: " + file );
		}
		return texture;
	}

	public static Texture2D LoadTextureIfExists (string file)
	{
		// Appends Platform.GetTextureQualitySuffix() to the name, the form SetTextureQuality
		// relies on after stripping old suffixes.
		string resolvedFile = file + Platform.GetTextureQualitySuffix();

		var texture = LoadFromInternalOrBundle< Texture2D >( resolvedFile );

		return texture;
	}

	public static UIAtlas LoadAtlas (string file)
	{
		string resolvedFile = file;

		var texture = LoadFromInternalOrBundle< UIAtlas >( resolvedFile );

		return texture;
	}

	public static Material LoadMaterial (string file)
	{
		string resolvedFile = file;

		var texture = LoadFromInternalOrBundle< Material >( resolvedFile );

		return texture;
	}
	
	
	public static UnityEngine.Object LoadPrefab (string file)
	{
		return Load(file, typeof(GameObject));
	}
	
	public static Mesh LoadMesh (string file)
	{
		return Load(file, typeof(Mesh)) as Mesh;
	}
	
	public static Font LoadFont (string file)
	{
		return Load(file, typeof(Font)) as Font;
	}
	
	public static UnityEngine.Object Load (string file, System.Type type)
	{
		// Unlike LoadFromInternalOrBundle, this reads only Resources and never the loaded bundles.
		// A miss logs an error and calls Debug.DebugBreak, and null is still returned.
		var result = Resources.Load(file, type);
		
		if (result == null)
		{
			Debug.LogError("Failed to load: " + file);
			Debug.DebugBreak();
		}
		
		return result;
		
	}
	
	public static void FreeMemoryForGameplay()
	{
		Resources.UnloadUnusedAssets();
		
		// Allocates 1024 arrays of 1024 bytes, 1 MiB in all, and drops them just before the forced
		// collection.
		var temp = new byte[1024][];
		for (int i = 0; i < temp.Length; i++)
		{
			temp[i] = new byte[1024];
		}
		temp = null;
		System.GC.Collect();
	}
	
	
}
