/*
 * Extension methods that compare lists and dictionaries by content, and point an atlas's material
 * at the texture for the current quality level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public static class Extensions
{

	public static bool IsContentEqual <TSource> (this IList<TSource> first, IList<TSource> second) where TSource : IEquatable<TSource>
	{
		// The same reference, including both being null, counts as equal before any element is
		// read.
		if (first == second ) return true;
		if ( first == null || second == null ) return false;
		if ( first.Count != second.Count ) return false;

	    // Order matters: [1, 2] and [2, 1] are not equal.
	    for ( int i = 0; i < first.Count; i++ ) {
			if ( ! EqualityComparer<TSource>.Default.Equals( first[i], second[i] ) ) {
				return false;
			}
		}

		return true;
	}

	public static bool IsContentEqual< TKey, TValue>(this IDictionary< TKey, TValue> first, IDictionary< TKey, TValue> second) where TKey : IEquatable< TKey > where TValue : IEquatable< TValue > {
		if ( first == second ) return true;		
		if ( first == null || second == null ) return false;
		if ( first.Count != second.Count ) return false;

	    // Since the counts are equal, finding every key of first in second means both hold the
	    // same keys.
	    foreach ( var f in first ) {			
			TValue sv;
			if ( ! second.TryGetValue( f.Key, out sv ) ) {
				return false;
			}	

			// A null value equals only another null value.
			if ( f.Value != null && sv != null ) {
				if ( ! f.Value.Equals( sv ) ) { 
					return false; 
				}
			} else if ( f.Value != null || sv != null ) {
				return false;
			}
		}

	return true;
	}

	/// <summary>
	/// Gives the atlas the texture made for the current quality level: its texture's name with the
	/// quality suffix (e.g. "stadium_medium"), as GameResources.LoadTexture resolves it.
	/// </summary>
	public static void SetTextureQuality(this UIAtlas atlas)
	{
		Material material = atlas.spriteMaterial;
		// Falls back to the atlas's own name when the material has no texture yet.
		string name = material.mainTexture != null ? material.mainTexture.name : atlas.name;
		// Strips a trailing _suffix for each known scale suffix so the loader can append the
		// current one; a name without such a suffix is used unchanged.
		foreach (string suffix in Platform.scaleSuffixes) {
			if (name.EndsWith("_" + suffix)) {
				name = name.Substring(0, name.Length - suffix.Length - 1);
			}
		}
		material.mainTexture = GameResources.LoadTexture(name);
	}
}
