/*
 * Holds per-atlas pixel scales and texture options, and turns a quality index into a final scale
 * by multiplying it with a per-index platform factor. It also tells whether two atlas prefabs
 * carry matching settings. That check walks from each GameObject to its AtlasSettings component,
 * then to the AtlasSpriteSettings components beside it, and compares each pair in component order.
 */
using UnityEngine;

/// <summary>
/// Per-atlas settings: pixel scale per quality level and texture format options.
/// <remarks>
/// Serialized along with the prefab; sprite border settings are held by
/// AtlasSpriteSettings components on the same object.
/// </remarks>
/// </summary>
public class AtlasSettings : MonoBehaviour
{
    public float pixelScaleHigh = 1f;
    public float pixelScaleMedium = 1f;
    public float pixelScaleLow = 1f;

	public bool dithering = true;
	public bool rgba16bit = true;
	
    /// <summary>
    /// Indices 0, 1 and 2 pick high, medium and low, and any other index returns 0. Example:
    /// pixelScaleMedium 0.5 with Platform.scaleValues[1] of 2 gives 1.
    /// </summary>
    public float GetScale(int scaleIndex) 
    {
        switch(scaleIndex) 
            {
				case 0: // high
                    return pixelScaleHigh * (float)Platform.scaleValues[scaleIndex];
 
 				case 1: // medium
                    return pixelScaleMedium * (float)Platform.scaleValues[scaleIndex];

                case 2: // low
                    return pixelScaleLow * (float)Platform.scaleValues[scaleIndex];
            }

            return 0;
    }
    
    /// <summary>
    /// Two nulls count as equal, and so do two objects that both lack AtlasSettings. If exactly one
    /// side is missing, they count as unequal.
    /// </summary>
    public static bool AtlasSettingsEquals(GameObject a, GameObject b)
    {
        if(a == null && b == null)
        {
            return true;
        }

        if(a == null || b == null)
        {
            return false;
        }
        
        AtlasSettings atlasSettingsA = a.GetComponent<AtlasSettings>();
        AtlasSettings atlasSettingsB = b.GetComponent<AtlasSettings>();
        
        if (atlasSettingsA == null && atlasSettingsB == null)
        {
        	return true;
        }
        
        if(atlasSettingsA == null || atlasSettingsB == null )
        {
        	return false;
        }
        
        // compare settings
        if(!atlasSettingsA.Equals(atlasSettingsB))
        {
        	return false;
        }
        
        // Pairs are compared by index, so the same sprite settings attached in a different order
        // compare unequal.
        AtlasSpriteSettings[] spriteSettingsA = atlasSettingsA.GetComponents<AtlasSpriteSettings>();
         AtlasSpriteSettings[] spriteSettingsB = atlasSettingsB.GetComponents<AtlasSpriteSettings>();
        
        if(spriteSettingsA.Length != spriteSettingsB.Length)
        {
        	return false;
        }
              
        for (int i=0; i < spriteSettingsA.Length; ++i)
        {
        	if (!spriteSettingsA[i].Equals( spriteSettingsB[i]))
        	{
        		return false;
        	}		
        }
       
        return true;
    }
    
    /// <summary>
    /// Only the three pixel scales are compared; dithering and rgba16bit take no part in equality.
    /// </summary>
    public bool Equals(AtlasSettings other)
    {
    
    	if(other == null)
    	{
        	return false;
        }
    
    	return pixelScaleHigh == other.pixelScaleHigh && 
    		pixelScaleMedium == other.pixelScaleMedium && 
    		pixelScaleLow == other.pixelScaleLow;
    }
}
