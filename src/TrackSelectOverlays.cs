/*
 * Scrolls one texture across every OverlayObject mesh in the scene. Init runs lazily from Update
 * and retries each frame until an object exists. It shifts each mesh's UVs by the object's world
 * position, then zeroes the material offset. After the start delay, Update advances the offset of
 * the first object's shared material, which moves every object using that material. Each time the
 * offset passes ±1 it wraps and the delay restarts, which pauses between sweeps.
 */
using UnityEngine;

/// <summary>
/// Animate the OverlayObjects on the track select menu
/// </summary>
public class TrackSelectOverlays : MonoBehaviour
{
    public float scale = 0.4f;
    public float scew = 0.2f;
    public float delayTime;
    public float animationSpeed = 0.6f;
    public bool horizontal = true;

    private float delayTimer;

    private bool initialized;
    private Material sharedMaterial;
    private OverlayObject[] meshObjects;

    private void Init()
    {
        // Determine offset our of the texture to get heights, observe scaling
        meshObjects = FindObjectsOfType<OverlayObject>();
        if (meshObjects.Length > 0)
        {
            // All overlays are animated through this one material.
            sharedMaterial = meshObjects[0].renderer.sharedMaterial;
            foreach (OverlayObject plane in meshObjects)
            {
                MeshFilter meshFilter = plane.GetComponent<MeshFilter>();
                Mesh sharedMesh = meshFilter.mesh;

                Vector2[] uv = sharedMesh.uv;
                for (int i = 0; i < uv.Length; i++)
                {
                    if (horizontal)
                    {
                        // The UVs shift by position scaled, minus the other axis skewed. For x=2,
                        // y=1, scale 0.4 and scew 0.2, u shifts by 0.8-0.2=0.6, so neighbouring
                        // planes sample different parts of the texture.
                        uv[i].x -= plane.transform.position.x * scale - plane.transform.position.y * scew;
                    }
                    else
                    {
                        uv[i].y -= plane.transform.position.y * scale - plane.transform.position.x * scew;
                    }
                }
                sharedMesh.uv = uv;
            }

            sharedMaterial.SetTextureOffset("_MainTex", Vector2.zero);

            initialized = true;
        }
    }

    private void OnEnable()
    {
        // Each time the object is enabled, the delay starts over.
        delayTimer = delayTime;
    }

    private void Update()
    {
        // The delay is checked first, so Init runs only after the first delay has run out;
        // animation starts on the following frame.
        if (delayTimer > 0)
        {
            delayTimer -= Time.deltaTime;
        }
        else if (initialized)
        {
            Vector2 offset = sharedMaterial.GetTextureOffset("_MainTex");

            if (horizontal)
            {
                offset.x += animationSpeed * Time.deltaTime;
                // For example 0.95 plus 0.6*0.1 gives 1.01, which restarts the delay; the line
                // below then wraps it to 0.01.
                if (offset.x < -1f || offset.x > 1f)
                {
                    delayTimer = delayTime;
                }
                // Dropping the integer part keeps the offset within (-1, 1).
                offset.x -= (int)offset.x;
            }
            else
            {
                offset.y += animationSpeed * Time.deltaTime;
                if (offset.y < -1f || offset.y > 1f)
                {
                    delayTimer = delayTime;
                }
                offset.y -= (int)offset.y;
            }

            sharedMaterial.SetTextureOffset("_MainTex", offset);
        }
        else
        {
            Init();
        }
    }
}
