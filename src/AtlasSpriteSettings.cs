/*
 * Stores nine-slice border sizes for one named sprite and writes them, scaled, onto sprite data;
 * the component must sit beside an AtlasSettings.
 */
using UnityEngine;

[RequireComponent(typeof(AtlasSettings))]
public class AtlasSpriteSettings : MonoBehaviour
{
    public string spriteName;
    public int borderTop;
    public int borderBottom;
    public int borderLeft;
    public int borderRight;
    
    /// <summary>
    /// Each border is multiplied and then rounded up, so a border of 3 at scale 0.5 becomes
    /// CeilToInt(1.5) = 2. At any positive scale, a positive border never drops to 0.
    /// </summary>
    public void Apply(UISpriteData sprite, float scale)
    {
        sprite.borderTop = Mathf.CeilToInt(borderTop * scale);
        sprite.borderBottom = Mathf.CeilToInt(borderBottom * scale);
        sprite.borderLeft = Mathf.CeilToInt(borderLeft * scale);
        sprite.borderRight = Mathf.CeilToInt(borderRight * scale);
    }
    
    /// <summary>
    /// All five fields must match, and the sprite name is compared with ordinal string equality.
    /// </summary>
    public bool Equals(AtlasSpriteSettings other)
    {
    	if (other == null)
    	{
    		return false;	
    	}
    
    	return 	spriteName == other.spriteName &&
    	borderTop  == other.borderTop &&
        borderBottom == other.borderBottom &&
        borderLeft == other.borderLeft &&
        borderRight == other.borderRight;
    }
}
