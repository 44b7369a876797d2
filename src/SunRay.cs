/*
 * One animated sun-ray sprite: Create builds an atlas sprite with vertex colours, a bottom-left
 * anchor and a fixed render queue, and remembers its starting x. UpdateSunRay moves two looping
 * phases forward, one pulsing alpha and one swaying local x around that start, and writes the
 * alpha to the vertex colours.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class SunRay : MonoBehaviour
{
    public Sprite sprite;
    
    public Transform spriteTransform;
    public Renderer spriteRenderer;
    
    public float alpha = 0f;
    public float alphaProgress = 0f;
    public float alphaProgressSpeed = 0f;

    protected float x = 0f;
    public float xProgress = 0f;
    public float xProgressSpeed = 0f;

    public static SunRay Create(UIAtlas atlas, UISpriteData atlasSprite, Vector3 pos, Material material)
    {
        Sprite sprite = Sprite.Create(atlas, atlasSprite, material);
        sprite.anchorPoint = Vector2.zero;
        sprite.EnableVertexColors();
     
        SunRay sunRay = sprite.gameObject.AddComponent<SunRay>();
        sunRay.sprite = sprite;
        sunRay.spriteTransform = sprite.transform;
        sunRay.spriteTransform.localPosition = pos;
        sunRay.spriteRenderer = sprite.renderer;

        // Set on the shared material, so every ray using the same material gets this queue.
        sunRay.spriteRenderer.sharedMaterial.renderQueue = 2461;

        sunRay.x = pos.x;

        return sunRay;
    }

    public void UpdateSunRay(float dt)
    {
        alphaProgress += alphaProgressSpeed * dt;
        xProgress += xProgressSpeed * dt;
        // Wraps each phase back below 1; a single subtraction is enough only while a step adds
        // less than 1.
        if (alphaProgress > 1f)
        {
            alphaProgress--;
        }
        if (xProgress > 1f)
        {
            xProgress--;
        }

        // With s = SmoothInOut(alphaProgress), the alpha is alpha × (1 − 0.5s): s 0 keeps the full
        // alpha and s 1 halves it.
        float ap = 1f - (0.5f * Math.SmoothInOut(alphaProgress));
        float a = alpha * ap;

        // position
        Vector3 pos = spriteTransform.localPosition;
        // 2(s − 0.5) maps s from 0..1 to −1..1, so x swings up to 5 units either side of the
        // start.
        float xp = 2f * (Math.SmoothInOut(xProgress) - 0.5f);
        pos.x = x + xp * 5f;
        spriteTransform.localPosition = pos;

        // Example: a = 0.4 gives a vertex alpha of 102.
        sprite.SetColor((new Color32(255, 255, 255, (byte)(255f * a))));
    }
}
