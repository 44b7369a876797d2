/*
 * Places colored sign sprites on a track and keeps matching records, which are saved to and loaded
 * from a per-board JSON file under the documents folder. Start loads the current track's signs,
 * and each record holds a sign type and a 2D position. Optional press and click callbacks make a
 * sign interactive. A callback returning true removes its record, so the next SaveAnnotations
 * leaves that sign out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Annotations : MonoBehaviour
{
	public class TrackAnnotation
	{
		public Annotations.AnnotationType signType
		{
			get;
			private set;
		}

		public Vector3 position
		{
			get;
			private set;
		}

		public TrackAnnotation(Annotations.AnnotationType signType, Vector3 position)
		{
			this.signType = signType;
			this.position = position;
		}

		/// <summary>
		/// Reads the sign type by its enum name, plus x and y, with z always 0. This matches the
		/// conversion below, which writes only these three keys.
		/// </summary>
		public static Annotations.TrackAnnotation Create(MutableDictionary dict)
		{
			Annotations.AnnotationType signType = (Annotations.AnnotationType)Enum.Parse(typeof(Annotations.AnnotationType), (string)dict["signType"]);
			float x = (float)dict["x"];
			float y = (float)dict["y"];
			return new Annotations.TrackAnnotation(signType, new Vector3(x, y));
		}

		public static explicit operator MutableDictionary(Annotations.TrackAnnotation annotation)
		{
			MutableDictionary mutableDictionary = new MutableDictionary();
			mutableDictionary["signType"] = annotation.signType.ToString();
			mutableDictionary["x"] = annotation.position.x;
			mutableDictionary["y"] = annotation.position.y;
			return mutableDictionary;
		}
	}

	/// <summary>
	/// Starts at 1, so 0 names no type; a record with an unnamed value gets no sprite.
	/// </summary>
	public enum AnnotationType
	{
		Green = 1,
		Blue,
		Red
	}

	[SerializeField]
	private UIAtlas signAtlas;

	private List<Annotations.TrackAnnotation> annotations = new List<Annotations.TrackAnnotation>();

	/// <summary>
	/// Creates the folder on every read, so callers can write into it directly.
	/// </summary>
	private string pathSaveDirectory
	{
		get
		{
			string text = Path.Combine(Paths.DocumentsPath, "Annotations");
			Directory.CreateDirectory(text);
			return text;
		}
	}

	private void Start()
	{
		// Without a game system there is no current track to load, so nothing is placed.
		if (!MonoSingleton<GameSystem>.hasInstance)
		{
			return;
		}
		this.LoadAnnotations(MonoSingleton<GameSystem>.instance.currentTrackDescriptor, null);
		UIPanel component = base.GetComponent<UIPanel>();
		if (component != null)
		{
			component.widgetsAreStatic = true;
		}
	}

	public GameObject AddAnnotation(Annotations.AnnotationType signType, Vector3 position, Func<AnnotationSign, bool> onPress = null, Func<AnnotationSign, bool> onClick = null)
	{
		return this.AddAnnotation(new Annotations.TrackAnnotation(signType, position), onPress, onClick);
	}

	private GameObject AddAnnotation(Annotations.TrackAnnotation annotation, Func<AnnotationSign, bool> onPress = null, Func<AnnotationSign, bool> onClick = null)
	{
		GameObject gameObject = null;
		string spriteName = null;
		switch (annotation.signType)
		{
		case Annotations.AnnotationType.Green:
			spriteName = "green";
			break;
		case Annotations.AnnotationType.Blue:
			spriteName = "blue";
			break;
		case Annotations.AnnotationType.Red:
			spriteName = "red";
			break;
		}
		if (spriteName != null)
		{
			UISprite uISprite = NGUITools.AddSprite(base.gameObject, this.signAtlas, spriteName);
			if (gameObject != null)
			{
				gameObject.transform.localScale = Vector3.one;
			}
			gameObject = uISprite.gameObject;
			GameObjectTools.AddChild(base.transform, gameObject.transform);
			gameObject.transform.position = annotation.position;
		}
		// The record is kept even when its type has no sprite, so it is still saved.
		this.annotations.Add(annotation);
		// Only interactive signs get a collider, which they need in order to receive press and
		// click events.
		if (onPress != null || onClick != null)
		{
			NGUITools.AddWidgetCollider(gameObject);
			AnnotationSign annotationSign = gameObject.AddComponent<AnnotationSign>();
			if (onPress != null)
			{
				annotationSign.onPress += delegate(AnnotationSign o)
				{
					// Returning true drops only the record; this code leaves the sprite itself in
					// place.
					if (onPress(o))
					{
						this.annotations.Remove(annotation);
					}
				};
			}
			if (onClick != null)
			{
				annotationSign.onClick += delegate(AnnotationSign o)
				{
					if (onClick(o))
					{
						this.annotations.Remove(annotation);
					}
				};
			}
		}
		return gameObject;
	}

	private void AddAnnotations(List<Annotations.TrackAnnotation> annotations, Func<AnnotationSign, bool> onPress)
	{
		foreach (Annotations.TrackAnnotation current in annotations)
		{
			this.AddAnnotation(current, onPress, null);
		}
	}

	private string GetFilename(TrackDescriptor trackDesc)
	{
		// Without a board id there is no file name; LoadAnnotations returns early in that case.
		if (trackDesc.boardId.id == null)
		{
			return null;
		}
		return Path.Combine(this.pathSaveDirectory, Paths.RemoveInvalidCharacters(trackDesc.boardId.id) + ".json");
	}

	public void LoadAnnotations(TrackDescriptor trackDesc, Func<AnnotationSign, bool> onPress = null)
	{
		List<Annotations.TrackAnnotation> list = new List<Annotations.TrackAnnotation>();
		// These early returns, for no board id and for no file, leave the game object in place.
		// Only a file that yields no signs, or that fails to read, reaches the destroy step below.
		if (trackDesc.boardId.id == null)
		{
			return;
		}
		try
		{
			string filename = this.GetFilename(trackDesc);
			if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
			{
				return;
			}
			MutableDictionary mutableDictionary = new MutableDictionary(filename);
			MutableDictionary.Array array = (MutableDictionary.Array)mutableDictionary["annotations"];
			for (int i = 0; i < array.Count; i++)
			{
				// Each entry is parsed on its own, so a malformed one is logged and skipped
				// instead of dropping the rest.
				try
				{
					MutableDictionary dict = (MutableDictionary)array[i];
					list.Add(Annotations.TrackAnnotation.Create(dict));
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}
		}
		catch (Exception exception2)
		{
			UnityEngine.Debug.LogException(exception2);
		}
		// With no signs loaded from a saved file, this whole game object is destroyed, unless signs
		// are being edited (onPress given), where new ones are added to it.
		if (list.Count > 0)
		{
			this.AddAnnotations(list, onPress);
		}
		else if (onPress == null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void SaveAnnotations(TrackDescriptor trackDesc)
	{
		try
		{
			string filename = this.GetFilename(trackDesc);
			MutableDictionary mutableDictionary = new MutableDictionary();
			MutableDictionary.Array array = new MutableDictionary.Array();
			// Writes every current record, including signs added this session, into one
			// "annotations" array. Failures are logged, not thrown.
			foreach (Annotations.TrackAnnotation current in this.annotations)
			{
				array.Add((MutableDictionary)current);
			}
			mutableDictionary["annotations"] = array;
			mutableDictionary.SaveToFile(filename);
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
	}
}
