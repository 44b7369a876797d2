using System;
using UnityEngine;

public class LevelBar : MonoBehaviour
{
	public UILabel levelLabel;

	public UIFilledSprite fgSprite;       // So called "foreground" sprite image.
	public UIFilledSprite glowSprite;     // This sprite is added to foreground sprite to give it "charging" shimmer effect.

	public float period = 1;                // Period of glowSprite change
	public float startTransparency = 1;     // From this value glowSprite will be animated increasing transparency 
	public float endTransparency = 0;       // Till this value

	[NonSerialized]
	public float displayValue;
    
	float rdyValue       = 1;               // How much value we are ready to display
	float barValue       = 0;
	
    [NonSerialized]
    public TimeBasedLerp glowAlpha;
    
    bool aniRunning;
    float transparency;
    float interval;

    const float interpolationSpeed = 3;     // Speed of interpolation between values

    void Awake()
    {
        // The glow uses six sprites, so one interval is a sixth of the period.
        interval = period / 6f;             // 1/6 of period means 1/6 of round anglar way

        glowAlpha = new TimeBasedLerp();
		glowAlpha.reverseOnFinish = true;
		
        aniRunning = true;
    }
  
    void Update()
    {
        // Idle only while ready is full and the display has caught up.
        if (!aniRunning && (rdyValue == 1) && (Mathf.Approximately(displayValue, barValue) || (barValue < rdyValue)))
        {
			// Nothing to do
            return;
        }
        
        aniRunning = true;
        
		{
        	// Phases span only the ready part; ready 0.5 halves each interval.
        	interval = period / 6f * rdyValue;
		}

		// Glow single gradient process:
		{
	        glowAlpha.Update(Time.deltaTime);
	        transparency = Mathf.Lerp(startTransparency, endTransparency, glowAlpha.val);
	            
	        Color glowColor = glowSprite.color;
	        glowColor.a = 1 - transparency;
	        glowSprite.color = glowColor;
		}
        
        if (Mathf.Abs(displayValue - barValue) > 0.00001f)
        {
            // Display value is a copying of bar value with temporal offset
            displayValue = Time.deltaTime * interp( Mathf.Abs(displayValue - barValue) ) * 
                           Mathf.Sign(barValue - displayValue) + displayValue;
            
            // Mathf.Sign(0) is 1, so any frame ending above barValue snaps to it.
            if (Mathf.Sign(barValue - displayValue) != Mathf.Sign(barValue - barValue)) // time to stop
            {
                displayValue = barValue;
            }
        }
        
        // Redraw foreground sprite and phase sprite if display's value changed only
        if (fgSprite.fillAmount != displayValue)
        {
            fgSprite.fillAmount = displayValue;
            glowSprite.fillAmount = displayValue;
        }

        // Detection of image change at phases of periodical anglar inteval
        string phaseSprite = SpritByIndex((int)Mathf.Floor(displayValue / interval));
        if (glowSprite.spriteName != phaseSprite)
        {
            glowSprite.spriteName = phaseSprite;
		}
        
        // Animation stop condition:
        if ((Mathf.Abs(rdyValue-1) <= 0.00001f) && (barValue == displayValue))
        {
            aniRunning = false;
        }
    }
    
    public void SetRdyValue(float value, bool dropChanges)
    {
        if (value > 1.0f)
          value = 1.0f;
        
        // Ready is kept in 0..1; dropChanges makes the display jump without animation.
        rdyValue = Mathf.Max(0, value);
        
        if (dropChanges)                    // For big change
        {
            barValue = displayValue = value;
        }
        else
        {
            barValue = value;
        }

        aniRunning = true;
    }
    
    float interp(float v)
    {
        return interpolationSpeed * 0.1f + v;
    }
    
    string SpritByIndex(int i)
    {
        i = Mathf.Clamp(i, 0, 5);
        
        // Order is reversed: phase 0 uses suffix 5, phase 5 suffix 0.
        return glowSprite.name + (5 - i).ToString();
    }
    
}
