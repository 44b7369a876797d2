/*
 * Collects the platform-dependent folders the game reads and writes, plus small file helpers built
 * on System.IO. Folder properties under DocumentsPath and the temporary cache create their
 * directory on each read, so callers can write into the returned path straight away. Temp files,
 * atomic names and file replacement are separate helpers that callers combine themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

public class Paths {
	public static string AppDataPath { get { return Application.dataPath; } }
	public static string AppTemporaryDataPath { get { return Application.temporaryCachePath; } }
	/// <summary>
	/// Builds a file-scheme URI for the temporary cache folder, logging the input path and the
	/// results.
	/// </summary>
	public static Uri AppTemporaryDataUri {
		get {
			var builder = new UriBuilder();
			Debug.Log(AppTemporaryDataPath);
			builder.Scheme = "file";
			builder.Path = AppTemporaryDataPath;
			Debug.Log(builder.Uri.ToString());
			Debug.Log (builder.Uri.AbsoluteUri);
			return builder.Uri;
		}
	}
	/// <summary>
	/// On Android, content lives in an assets folder under persistent data; elsewhere it is the
	/// streaming assets folder.
	/// </summary>
	public static string AppContentDataPath {
		get {
			if (Application.platform == RuntimePlatform.Android) {
				return Path.GetFullPath(Path.Combine(Application.persistentDataPath, "assets/"));
			}
			return Application.streamingAssetsPath;
		}
	}
	public static string AppContentDataUri {
		get {
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return "file://" + Path.Combine(AppDataPath, "Raw");
			}
			else if (Application.platform == RuntimePlatform.Android) {
				return "file://" + AppContentDataPath;
			}
			else {
				return "file://" + Path.Combine(AppDataPath, "StreamingAssets");
			}
		}
	}
	
	/// <summary>
	/// Folds the parts pairwise, so ("a","b","c") becomes Path.Combine(Path.Combine("a","b"),"c");
	/// an empty array makes Aggregate throw InvalidOperationException.
	/// </summary>
	public static string Combine(params string[] paths) {
		return paths.Aggregate ((p1, p2) => Path.Combine (p1, p2));
	}

	public static string DocumentsPath { get { return Application.persistentDataPath; } }
	public static string UserReplaysPath { get { return MakeSureDirectoryExists (Path.Combine (DocumentsPath, "Replays")); } }
	public static string DownloadedTracksPath { get { return MakeSureDirectoryExists (Path.Combine (DocumentsPath, "Tracks")); } }
	public static string SocialPicturesPath { get { return MakeSureDirectoryExists (Path.Combine (AppTemporaryDataPath, "SocialPictures")); } }
	public static string AssetBundlesPath { get { return MakeSureDirectoryExists (Path.Combine (DocumentsPath, "AssetBundles")); } }
	
	/// <summary>
	/// Generates names until one is unused, then creates it as an empty file and closes the handle
	/// so the caller can open it.
	/// </summary>
	public static string CreateTempFile () {
		var tempPath = Path.GetFullPath(Path.Combine(Application.persistentDataPath, "temp/"));
		Directory.CreateDirectory(tempPath);
		while (true) {
            var filename = tempPath + UUID.Generate(null) + ".tmp";
			if (!File.Exists(filename)) {
				File.Create(filename).Close();
				return filename;
			}
		}
	}

	/// <summary>
	/// Replaces every invalid path character, plus '|', with '_'.
	/// </summary>
	public static string RemoveInvalidCharacters( string path ) {
		string cleanPath = path;
		var invalidChars = new List<char>( Path.GetInvalidPathChars() );
		invalidChars.Add( '|' );
		foreach( char c in invalidChars ) {
			cleanPath = cleanPath.Replace( c, '_' );	
		}
		return cleanPath;
	}
	
	public static string AtomicFileFor(string path) {
		var atomicPath = path + ".atomic";
		return atomicPath;
	}

	/// <summary>
	/// Deletes any existing destination, then moves source into place; any exception is swallowed
	/// and reported as false.
	/// </summary>
	public static bool ReplaceFile(string source, string destination) {
		try {
			if (File.Exists(destination)) {
				File.Delete(destination);
			}

			File.Move(source, destination);
		}
		catch (Exception) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Logs the exception and returns false instead of throwing.
	/// </summary>
	public static bool DeleteSafely(string path) {
		try {
			File.Delete(path);
		}
		catch (Exception ex) {
			Debug.LogError("Failed to delete \"" + path + "\": " + ex.ToString());
			return false;
		}
		return true;
	}
	
	private static string MakeSureDirectoryExists(string path) {
		if (!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}
		return path;
	}
	
	/// <summary>
	/// Removes only files directly in the folder, leaving subfolders; each failed delete is just
	/// logged.
	/// </summary>
	public static void DeleteFilesInFolder(string path) {
		if (Directory.Exists(path)) {
			var files = Directory.GetFiles(path);
			foreach (var file in files) {
				Paths.DeleteSafely(file);
			}
		}
	}
}
