/*
 * Displays the player's nation flag on a UITexture. It tries a shared in-memory copy first, then a
 * local file cache, then the server. Start builds the flag URL base, hides the texture and
 * launches DisplayImage. A downloaded image is saved to the cache directory as PNG, and a cached
 * file counts as fresh for fourteen days by its last write time. ApplyTexture builds an unlit
 * material and sizes the texture to the widget's width, keeping at least 36 units of height.
 */
using System;
using System.Collections;
using System.IO;
using Drasania.Net;
using UnityEngine;

public class CountryFlag : MonoBehaviour
{
	private UITexture sprite;

	private string flagsUrl;

	private string flagsSuffix = ".png";

	private static readonly float timeLimitOnStorageCache = (float)TimeSpan.FromDays(14.0).TotalSeconds;

	/// <summary>
	/// The last loaded flag and its nation id are shared by all instances, so a second flag widget
	/// for the same nation skips loading.
	/// </summary>
	private static string cachedFlagNationId = null;

	private static Texture2D cachedFlagTexture = null;

	public static string CacheDirectory
	{
		get
		{
			string text = Path.Combine(Paths.AppTemporaryDataPath, "Flags");
			// Creates the folder if it is absent, so each read of the property ensures that it
			// exists.
			Directory.CreateDirectory(text);
			return text;
		}
	}

	private void Start()
	{
		this.flagsUrl = MonoSingleton<TurboNet>.instance.TurbonetUrl + "/flags/png250px/";
		if (this.sprite == null)
		{
			this.sprite = base.GetComponent<UITexture>();
			if (this.sprite == null)
			{
				return;
			}
		}
		this.sprite.enabled = false;
		PublicProfile me = PublicProfile.GetMe();
		Nation nation = me.nation;
		if (nation != null)
		{
			base.StartCoroutine(this.DisplayImage(nation));
		}
	}

	public IEnumerator DisplayImage(Nation nation)
	{
		if (CountryFlag.cachedFlagTexture != null && CountryFlag.cachedFlagNationId == nation.id)
		{
			this.ApplyTexture(CountryFlag.cachedFlagTexture);
		}
		else
		{
			bool fromCache = this.IsCachedUpToDate(nation);
			WWW wwwLoader;
			if (fromCache)
			{
				wwwLoader = new WWW("file:///" + this.GetFlagLocalPath(nation));
			}
			else
			{
				wwwLoader = new WWW(this.GetFlagURL(nation));
			}
			yield return wwwLoader;
			if (wwwLoader.error != null)
			{
				Debug.Log("URL: " + wwwLoader.url);
				Debug.LogError(wwwLoader.error);
			}
			else
			{
				Texture2D texture = wwwLoader.texture;
				this.ApplyTexture(texture);
				if (!fromCache && string.IsNullOrEmpty(wwwLoader.error))
				{
					string localPath = this.GetFlagLocalPath(nation);
					if (File.Exists(localPath))
					{
						File.Delete(localPath);
					}
					using (FileStream fileStream = File.OpenWrite(localPath))
					{
						byte[] array = texture.EncodeToPNG();
						fileStream.Write(array, 0, array.Length);
					}
				}
				CountryFlag.cachedFlagTexture = texture;
				CountryFlag.cachedFlagNationId = nation.id;
			}
		}
		yield break;
	}

	private void ApplyTexture(Texture2D texture)
	{
		Shader shader = Shader.Find("Unlit/Transparent Colored");
		float num = 36f;
		if (shader != null)
		{
			Material material = new Material(shader);
			material.mainTexture = texture;
			material.mainTexture.filterMode = FilterMode.Bilinear;
			this.sprite.material = material;
			this.sprite.color = Color.white;
			float num2 = (float)this.sprite.width;
			// This height keeps the texture's aspect at the widget's width, e.g. width 100 with a
			// 250x150 texture gives 60.
			float num3 = num2 / (float)texture.width * (float)texture.height;
			// If the height is below 36 it is raised to 36 and the UV width shrinks to num3/36,
			// e.g. 18/36 shows the left half of the texture.
			if (num3 < num)
			{
				float x = num3 / num;
				num3 = num;
				Rect uvRect = new Rect(0f, 0f, x, 1f);
				this.sprite.uvRect = uvRect;
			}
			this.sprite.height = (int)num3;
			this.sprite.enabled = true;
		}
	}

	private string GetFlagURL(Nation nation)
	{
		return this.flagsUrl + "/" + nation.id.ToLower() + this.flagsSuffix;
	}

	private string GetFlagLocalPath(Nation nation)
	{
		string text = CountryFlag.CacheDirectory.Replace("\\", "/");
		return text + "/" + nation.id.ToLower() + this.flagsSuffix;
	}

	private bool IsCachedUpToDate(Nation nation)
	{
		string flagLocalPath = this.GetFlagLocalPath(nation);
		return File.Exists(flagLocalPath) && TimeUtil.IsUpToDate(DateTime.Now, File.GetLastWriteTime(flagLocalPath), CountryFlag.timeLimitOnStorageCache);
	}
}
