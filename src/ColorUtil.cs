/*
 * Pixel-array helpers for compositing: premultiplying alpha, blending one Color32 array over
 * another, applying a color through a mask with the overlay blend mode, and converting colors to
 * and from six-digit hex strings. Blends happen either index by index or at an offset inside a
 * larger image. Every blend writes into the destination array in place. The rectangle variants map
 * source pixel (row i, column j) to destination index (i - offset_y) * dstWidth + (j + offset_x),
 * skipping negative indices and ending the row at indices past an array's end.
 */
using System.Globalization;
using UnityEngine;

public static class ColorUtil
{
	/// <summary>
	/// Scales r, g and b by the pixel's own alpha and keeps alpha, so (1, 0.5, 0, 0.5) becomes
	/// (0.5, 0.25, 0, 0.5).
	/// </summary>
	public static void PremultiplyAlpha (Color[] data)
	{
		int count = data.Length;
		for (int i = 0; i < count; i++)
		{
			float a = data[i].a;
			data[i].r *= a;
			data[i].g *= a;
			data[i].b *= a;
		}
	}
	
	
	/// <summary>
	/// Composites overlay over baseData in place, pixel by pixel, for the length of the shorter
	/// array.
	/// </summary>
	public static void AlphaBlend (Color32[] baseData, Color32[] overlay)
	{
		int count = baseData.Length;
		for (int i = 0; i < count; i++)
		{
			if (i >= overlay.Length)
			{
				break;
			}
      		int overlayAlpha = (int)overlay[i].a;
      		// This is the combined alpha scaled by 255. Base alpha 255 under overlay alpha 128
      		// gives 255*127 + 128*255 = 65025, so finalAlpha is 255.
      		int blendWeight = (int)baseData[i].a * (255 - overlayAlpha) + overlayAlpha * 255;
      		int finalAlpha = blendWeight / 255;
      		// Both pixels are fully transparent; skipping them also avoids dividing by a zero
      		// blendWeight.
      		if (finalAlpha == 0)
      		{
      			continue;
      		}
      		// Dividing by the combined alpha weight un-premultiplies. Example: base (200, a=255) under overlay
      		// (100, a=128) gives (200*127+100*128)/255 = 149.
      		baseData[i].r = (byte)(((int)baseData[i].r * baseData[i].a * (255 - overlayAlpha) + (int)overlay[i].r * overlayAlpha * 255) / blendWeight);
      		baseData[i].g = (byte)(((int)baseData[i].g * baseData[i].a * (255 - overlayAlpha) + (int)overlay[i].g * overlayAlpha * 255) / blendWeight);
      		baseData[i].b = (byte)(((int)baseData[i].b * baseData[i].a * (255 - overlayAlpha) + (int)overlay[i].b * overlayAlpha * 255) / blendWeight);
      		baseData[i].a = (byte)finalAlpha;
		}
	}
	
	public static void AlphaBlend (
		float alpha,
		Color32[] overlay,
		Rect overlayRect,
		Color32[] dst,
		Rect dstRect,
		int offset_x,
		int offset_y
		)
	{
		int overlayWidth = Mathf.RoundToInt(overlayRect.width);
		int dstWidth = Mathf.RoundToInt(dstRect.width);
		// alpha scales the whole overlay's opacity: 0.5 turns an overlay pixel of alpha 200 into
		// 100.
		alpha = Mathf.Clamp01(alpha);
		
		for (int i = 0; i < overlayRect.height; i++)
		{
			for (int j = 0; j < overlayRect.width; j++)
			{
				int dstIndex = (i - offset_y) * dstWidth + (j + offset_x);
				int overlayIndex = i * overlayWidth + j;
				
				if (overlayIndex < 0 || dstIndex < 0)
				{
					continue;
				}
				
				// break only leaves the inner loop, so processing resumes with the next overlay
				// row.
				if (overlayIndex >= overlay.Length || dstIndex >= dst.Length)
				{
					break;
				}
				
				//alpha blend
				int overlayAlpha = (byte)(overlay[overlayIndex].a * alpha);
				// Overlay pixels that end up fully transparent leave the destination untouched,
				// and a nonzero overlayAlpha keeps blendWeight above zero.
				if (overlayAlpha == 0)
				{
					continue;
				}
	      		int blendWeight = (int)dst[dstIndex].a * (255 - overlayAlpha) + overlayAlpha * 255;
	      		int finalAlpha = blendWeight / 255;
	      		dst[dstIndex].r = (byte)(((int)dst[dstIndex].r * dst[dstIndex].a * (255 - overlayAlpha) + (int)overlay[overlayIndex].r * overlayAlpha * 255) / blendWeight);
	      		dst[dstIndex].g = (byte)(((int)dst[dstIndex].g * dst[dstIndex].a * (255 - overlayAlpha) + (int)overlay[overlayIndex].g * overlayAlpha * 255) / blendWeight);
	      		dst[dstIndex].b = (byte)(((int)dst[dstIndex].b * dst[dstIndex].a * (255 - overlayAlpha) + (int)overlay[overlayIndex].b * overlayAlpha * 255) / blendWeight);
	      		dst[dstIndex].a = (byte)finalAlpha;
			}
		}
	}
	
	public static void Overlay (BikeSkinPart.ColorOverlay overlay, Color32[] colorMask, Color32[] dst)
	{
		Color color = overlay.color;
		Rect colorMaskRect = overlay.rect;
		Rect dstRect = overlay.baseRect;
		// A small epsilon is added before truncating to int, so a coordinate stored as 11.9999
		// still becomes 12.
		float rectHack = 0.0001f;
		
		// Columns are offset from the left edges and rows from the top edges (y + height). A mask
		// with y = 10 and height 20 over a base with y = 0 and height 40 gives offset_y = -10, so
		// mask row 0 lands on destination row 10.
		int offset_x = (int)(colorMaskRect.x - dstRect.x + rectHack);
		int offset_y = (int)(colorMaskRect.y + colorMaskRect.height - dstRect.y - dstRect.height + rectHack); // b/c of the mask-setup the mask might not be in the same relative locations, so we need an offset
		
		Overlay(color, colorMask, colorMaskRect, dst, dstRect, offset_x, offset_y);
	}
	
	public static void Overlay (
		Color color,
		Color32[] colorMask,
		Rect colorMaskRect,
		Color32[] dst,
		Rect dstRect,
		int offset_x,
		int offset_y
		)
	{
		float rectHack = 0.0001f;
		int colorMaskWidth = (int)(colorMaskRect.width + rectHack);
		int dstWidth = (int)(dstRect.width + rectHack);
		
		for (int i = 0; i < colorMaskRect.height; i++)
		{
			for (int j = 0; j < colorMaskRect.width; j++)
			{
				int dstIndex = (i - offset_y) * dstWidth + (j + offset_x);
				int overlayIndex = i * colorMaskWidth + j;
				
				if (overlayIndex < 0 || dstIndex < 0)
				{
					continue;
				}
				
				if (overlayIndex >= colorMask.Length || dstIndex >= dst.Length)
				{
					break;
				}
					
				// Only the mask's alpha decides how strongly the color applies; the mask's rgb is
				// ignored.
				float alpha = colorMask[overlayIndex].a / 255f;
				if (alpha == 0 ) continue;
				
				float r = dst[dstIndex].r / 255f;
				float g = dst[dstIndex].g / 255f;				
				float b = dst[dstIndex].b / 255f;

				// Overlay blend per channel: dark destination values are multiplied by the color
				// and light ones screened. r = 0.25 with color 0.8 gives 0.4; r = 0.75 with color
				// 0.8 gives 0.9.
				float overlay_r = r < 0.5f ? 2 * r * color.r : 1 - 2 * (1 - r)  * (1 - color.r);
				float overlay_g = g < 0.5f ? 2 * g * color.g : 1 - 2 * (1 - g)  * (1 - color.g);
				float overlay_b = b < 0.5f ? 2 * b * color.b : 1 - 2 * (1 - b)  * (1 - color.b);
				
				//alpha blend
				if ( alpha == 1 ) {
					dst[dstIndex].r = (byte)(overlay_r * 255);
					dst[dstIndex].g = (byte)(overlay_g * 255);
					dst[dstIndex].b = (byte)(overlay_b * 255);
				} else {					
					// Partial mask alpha mixes the overlay result with the original value: alpha
					// 0.5 between 0.9 and 0.75 gives 0.825.
					dst[dstIndex].r = (byte)((overlay_r * alpha + r * (1f - alpha)) * 255);
					dst[dstIndex].g = (byte)((overlay_g * alpha + g * (1f - alpha)) * 255);
					dst[dstIndex].b = (byte)((overlay_b * alpha + b * (1f - alpha)) * 255);
				}
			}
		}
	}

	public static Color32 HexToColor (string hex) {
		// Expects at least six hex digits with no leading #, read as RR GG BB. A shorter string
		// makes Substring throw and non-hex digits make byte.Parse throw; alpha is always 255.
		byte r = byte.Parse (hex.Substring (0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse (hex.Substring (2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse (hex.Substring (4, 2), NumberStyles.HexNumber);
		return new Color32(r,g,b,255);
	}
	
	public static string ColorToHex (Color32 color) {
		// Writes uppercase two-digit hex for r, g and b and drops alpha, so (255, 128, 0) becomes
		// FF8000, which HexToColor reads back.
		return string.Format ("{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b);		
	}
}
