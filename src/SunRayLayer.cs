/*
 * Scatters sun-ray sprites along a track from a seeded random sequence and animates the visible
 * ones each frame. BuildSunRays fills the array that Update walks, so it must run before the first
 * Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class SunRayLayer : MonoBehaviour
{
    private SunRay[] sunRays;

    public static SunRayLayer Create()
    {
        GameObject go = new GameObject("Sun Rays");
        SunRayLayer layer = go.AddComponent<SunRayLayer>();
        return layer;
    }

    public void BuildSunRays(UIAtlas atlas, UISpriteData[] sprites, Track track, int seed)
    {
        // Seeding Unity's global generator makes the same seed give the same layout, and it also
        // sets the sequence for other users of Random.
        Random.seed = seed;

        // params
        float heightMin = 9f;
        float heightMax = 20f;
        float distanceMax = 10f;
        float distanceMin = -50f;
        float distanceFromLastMin = 8f;
        float distanceFromLastMax = 50f;

        float alphaMin = 0.1f;
        float alphaMax = 0.75f;

        float scale = 0.09f;

        float scaleMin = 0.085f;
        float scaleMax = 0.21f;

        float minXFromLast = 5f;

        Quaternion siteRotation = Quaternion.Euler(0f, 0f, -45f);
        
        float distance = 0f;

        float lastX = 0f;
        int inARow = 0;
        Transform parent = transform;
         
        Material additiveMaterial = new Material(GameResources.LoadMaterial("Materials/Additive No Depth Test"));

        List<SunRay> rays = new List<SunRay>();

        // add rays along the track
        while (distance < track.actualLength)
        {
            // Up to two short 1–5 gaps in a row, each with a 35% chance; otherwise a long 8–50 gap
            // ends the streak.
            if (inARow < 2 && Random.value < 0.35f)
            {
                distance += Random.Range(1f, 5f);
                ++inARow;
            }
            else
            {
                distance += Random.Range(distanceFromLastMin, distanceFromLastMax);
                inARow = 0;
            }
            float height = Random.Range(heightMin, heightMax);
            // This value becomes the ray's local z, not its x.
            float x = Random.Range(distanceMax, distanceMin);
            if (inARow > 0)
            {
                // Clustered rays re-roll until they lie at least 5 units from the previous ray on
                // this axis.
                while (Mathf.Abs(x - lastX) < minXFromLast)
                {
                    x = Random.Range(distanceMax, distanceMin);
                }
            }

            // distance / scale.x is cut to an int to pick the track point whose height is added.
            height += track.GetHeightAt((int)(distance / track.scale.x));

            UISpriteData sprite = sprites[Random.Range(0, sprites.Length)];
            SunRay ray = SunRay.Create(atlas, sprite, new Vector3(distance, height, x), additiveMaterial);

            ray.alpha = Random.Range(alphaMin, alphaMax);
            ray.alphaProgress = Random.Range(0f, 1f);
            // Alpha phases run at 0.125–0.5 cycles per second and sway phases at 0.01–0.04.
            ray.alphaProgressSpeed = Random.Range(0.25f, 1) * 0.5f;
            ray.xProgress = Random.Range(0f, 1f);
            ray.xProgressSpeed = Random.Range(0.25f, 1f) * 0.04f;

            ray.spriteTransform.parent = parent;
            ray.spriteTransform.localRotation = siteRotation;
            Vector2 s = ray.sprite.size;
            // Width is scaled by 0.09 × 0.085–0.21 and height by 0.09 alone: a 200-wide sprite
            // rolling 0.1 becomes 1.8 wide.
            s.x *= scale * Random.Range(scaleMin, scaleMax);
            s.y *= scale;
            ray.sprite.size = s;

            // Applies the starting alpha and position before the first visible frame; the new size
            // reaches the mesh when the sprite's Start runs ReMesh.
            ray.UpdateSunRay(0f);

            lastX = x;

            rays.Add(ray);
        }

        sunRays = rays.ToArray();
    }

    private void Update()
    {
        // update rays
        for (int i = 0; i < sunRays.Length; ++i)
        {
            SunRay ray = sunRays[i];

            // Rays no camera renders keep their phase until they are seen again.
            if (!ray.spriteRenderer.isVisible)
            {
                continue;
            }

            ray.UpdateSunRay(Time.deltaTime);
        }
    }
}
