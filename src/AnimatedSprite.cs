/*
 * Turns a textured quad into a looping sprite-sheet animation. The factory methods build the
 * component in one of two ways: from a texture file with its own material copy, or from an atlas
 * entry that uses the atlas material. BuildAnimation must then run to shrink the quad to one cell
 * and precompute one UV set per frame. SetFrame swaps those UVs into the mesh and restarts the
 * timer, and LateUpdate steps one frame each time the timer runs out, wrapping to frame 0.
 */
using UnityEngine;

public class AnimatedSprite : Sprite
{
    public float timeBetweenFrames = .2f;

    public class Settings
    {
        public int columns = 1;
        public int rows = 1;
        public int frameCount = 1;
    }

    protected Settings settings;
    /// <summary>
    /// One UV array per frame, indexed by frame number, each as long as the base mesh UV array.
    /// </summary>
    protected Vector2[][] uvs;

    /// <summary>
    /// Time.time after which LateUpdate moves to the next frame.
    /// </summary>
    float nextFrame = 0;
    int currentFrame = 0;

    static public new Sprite Create(string file)
    {
        return CreateComponent(new GameObject(file), file);
    }
    
    static public Sprite Create(string name, string file)
    {
        return Create(name, file, "Materials/Alpha Blend No Depth Test");
    }
    
    static public Sprite Create(string name, string file, string materialPath)
    {
        return CreateComponent(new GameObject(name), file, materialPath);
    }

    static public Sprite Create(UIAtlas atlas, UISpriteData sprite)
    {
        return CreateComponent(new GameObject(sprite.name), atlas, sprite);
    }

    static public new Sprite CreateComponent(GameObject go, string file)
    {
        return CreateComponent(go, file, "Materials/Alpha Blend No Depth Test");
    }

    static public new Sprite CreateComponent(GameObject go, string file, string materialPath)
    {
        Texture2D tex = GameResources.LoadTexture(file);
        // The loaded material is copied, so setting mainTexture changes only this sprite's
        // material.
        Material mat = new Material(GameResources.LoadMaterial(materialPath));
        mat.mainTexture = tex;

        AnimatedSprite sprite = go.AddComponent<AnimatedSprite>();
        sprite.renderer.material = mat;
        sprite.SetSizeFromTexture();
        sprite.renderer.castShadows = false;
        sprite.renderer.receiveShadows = false;

        return sprite;
    }

    static public new Sprite CreateComponent(GameObject go, UIAtlas atlas, UISpriteData sprite)
    {
        AnimatedSprite spriteObj = go.AddComponent<AnimatedSprite>();

        spriteObj.nguiSprite = sprite;
        // Atlas sprites share the atlas material instead of getting their own copy.
        spriteObj.renderer.sharedMaterial = atlas.spriteMaterial;
        spriteObj.atlas = atlas;
        spriteObj.SetSizeFromTexture();

        return spriteObj;
    }

    public void BuildAnimation(Settings settings)
    {
        this.settings = settings;

        // The mesh is generated lazily
        // Force generation so the sizes can be adjusted based on the texture atlas
        if (vertices == null)
            CreateQuadMesh();

        Texture texture = renderer.sharedMaterial.mainTexture;
        if (texture)
        {
            // Make the UVs scaled
            size = new Vector2(size.x / settings.columns, size.y / settings.rows);
            ReMesh();
        }

        uvs = new Vector2[settings.frameCount][];
        for (int r = 0; r < settings.rows; ++r)
        {
            for (int c = 0; c < settings.columns; ++c)
            {
                // Frames run row by row. With 4 columns and frameCount 6, row 1 gives frames 4 and
                // 5, then c = 2 gives 6 and the rest of the row is skipped.
                int frame = c + r * settings.columns;
                if (frame >= settings.frameCount)
                    break;

                uvs[frame] = new Vector2[uv.Length];

                for (int i = 0; i < uv.Length; ++i)
                {
                    // Base UVs are squeezed into one cell and shifted by its column and row; with
                    // 4 columns, a u of 0..1 in column 1 becomes 0.25..0.5. Row 0 sits at the
                    // lowest v.
                    uvs[frame][i] = new Vector2(uv[i].x / settings.columns + (float)c / settings.columns,
                                                uv[i].y / settings.rows + (float)r / settings.rows);
                }
            }
        }

        SetFrame(0);
    }

    /// <summary>
    /// frame must be below frameCount, and BuildAnimation must have filled uvs first.
    /// </summary>
    public void SetFrame(int frame)
    {
        currentFrame = frame;
        nextFrame = Time.time + timeBetweenFrames;

        m_mesh.uv = uvs[currentFrame];
    }

    void LateUpdate()
    {
        // At most one frame is stepped per call, even if several intervals have passed. This
        // relies on settings set by BuildAnimation.
        if (Time.time > nextFrame)
        {
            ++currentFrame;
            if (currentFrame >= settings.frameCount)
                currentFrame = 0;

            SetFrame(currentFrame);
        }
    }
}
