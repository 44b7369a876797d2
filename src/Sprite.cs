/*
 * Builds and maintains a four-vertex textured quad on a MeshRenderer/MeshFilter, sized from an
 * atlas sprite rect, from a texture, or as a 100×100 default. The factory methods create a
 * GameObject, add the component, assign a material and set the size. The quad geometry is built
 * lazily by CreateQuadMesh and laid out by ReMesh, which Start runs once unless initialized is
 * already set. The colour, z and UV helpers edit cached arrays and write them back to the mesh. A
 * mesh assigned through the mesh setter switches the quad logic off, and MergeTexturesToAtlas
 * packs several sprites' textures into one texture and remaps their UVs.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Sprite : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// When true, ReMesh and CreateQuadMesh return at once, so a mesh given through the mesh setter
    /// is left as it is.
    /// </summary>
    protected bool customMesh = false;

    /// <summary>
    /// Atlas sprite rect; when set, it decides both the size in SetSizeFromTexture and the UV
    /// sub-rectangle in CreateQuadMesh, and CreateQuadMesh then also reads atlas.
    /// </summary>
    protected UISpriteData nguiSprite = null;
    protected UIAtlas atlas = null;

    /// <summary>
    /// UVs in vertex order, filled by CreateQuadMesh; MergeTexturesToAtlas rewrites this array in
    /// place.
    /// </summary>
    internal Vector2[] uv = null;
    /// <summary>
    /// Fraction of size that lies left of and below the local origin: (0.5, 0.5) centres the quad,
    /// and (0, 0) puts its bottom-left corner on the origin.
    /// </summary>
    public Vector2 anchorPoint = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Null until CreateQuadMesh runs; the methods that edit it call CreateQuadMesh first when it
    /// is null.
    /// </summary>
    protected Vector3[] vertices;

    protected Mesh m_mesh;

    protected Color32[] colors32 = null;

    protected Bounds bounds;
    /// <summary>
    /// Set by Start after its first ReMesh; Create(Sprite) copies it, so a clone of an initialized
    /// sprite skips that ReMesh.
    /// </summary>
    public bool initialized = false;

    /// <summary>
    /// Width and height in local units before transform scale; ReMesh must run after a change for
    /// the mesh to follow it.
    /// </summary>
    public Vector2 size;
    /// <summary>
    /// ReMesh forces the bounds' z extent to this value, so the bounds span z 0 to boundsOffsetZ.
    /// </summary>
    public float boundsOffsetZ = 0f;

    public Mesh mesh
    {
        // Null returns the sprite to its own quad and relays it out; any other mesh sets
        // customMesh and goes straight into the MeshFilter.
        set
        {
            if (value == null)
            {
                customMesh = false;
                ReMesh();
            }
            else
            {
                customMesh = true;
                MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
                meshFilter.mesh = m_mesh = value;
            }
        }
    }

    public Vector2 scaledSize
    {
        // Uses only this transform's localScale: size (100, 50) with localScale (2, 1) gives (200,
        // 50).
        get { return new Vector2(size.x * transform.localScale.x, size.y * transform.localScale.y); }
    }

    /// <summary>
    /// Clones a sprite: atlas-backed sources are rebuilt from their atlas data, and other sources
    /// get a new component whose mesh data is taken from the source mesh.
    /// </summary>
    public static Sprite Create(Sprite sprite)
    {
        GameObject go = new GameObject(sprite.name);

        if (sprite.atlas != null && sprite.nguiSprite != null)
        {
            return CreateComponent(go, sprite.atlas, sprite.nguiSprite);
        }

        Sprite g = go.AddComponent<Sprite>();

        g.renderer.sharedMaterial = sprite.renderer.sharedMaterial;
        g.renderer.castShadows = sprite.renderer.castShadows;
        g.renderer.receiveShadows = sprite.renderer.receiveShadows;

        g.customMesh = sprite.customMesh;
        g.nguiSprite = sprite.nguiSprite;
        g.atlas = sprite.atlas;

        MeshFilter meshFilter = g.gameObject.GetComponent<MeshFilter>();
        g.m_mesh = meshFilter.mesh;
        // Clearing first lets the new vertex array be assigned without the old triangle indices
        // being checked against it.
        g.m_mesh.Clear();

        // Unity's Mesh getters return new arrays, so the clone's cached arrays are its own copies
        // of the source data.
        g.m_mesh.vertices = g.vertices = sprite.m_mesh.vertices;
        g.m_mesh.uv = g.uv = sprite.m_mesh.uv;
        g.m_mesh.colors32 = g.colors32 = sprite.m_mesh.colors32;
        g.m_mesh.bounds = g.bounds = sprite.m_mesh.bounds;
        // Triangles go in after the vertices, because Unity checks the indices against the vertex
        // count already set.
        g.m_mesh.triangles = sprite.m_mesh.triangles;
        g.initialized = sprite.initialized;

        g.anchorPoint = sprite.anchorPoint;
        g.size = sprite.size;

        g.renderer.sharedMaterial.renderQueue = sprite.renderer.sharedMaterial.renderQueue;

        return g;
    }

    public static Sprite Create(string file)
    {
        return CreateComponent(new GameObject(file), file);
    }

    public static Sprite Create(string name, string file)
    {
        return Create(name, file, "Materials/Alpha Blend No Depth Test");
    }

    public static Sprite Create(string name, string file, string materialPath)
    {
        return CreateComponent(new GameObject(name), file, materialPath);
    }

    public static Sprite Create(UIAtlas atlas, UISpriteData sprite)
    {
        return CreateComponent(new GameObject(sprite.name), atlas, sprite);
    }

    public static Sprite Create(UIAtlas atlas, UISpriteData sprite, string materialPath)
    {
        // new Material(...) copies the loaded material, so later changes to this sprite's material
        // leave the loaded one alone.
        Material mat = new Material(GameResources.LoadMaterial(materialPath));
        return Create(atlas, sprite, mat);
    }

    public static Sprite Create(UIAtlas atlas, UISpriteData sprite, Material material)
    {
        Sprite s = CreateComponent(new GameObject(sprite.name), atlas, sprite);
        // The passed material is changed, not copied, so every sprite given the same material ends
        // up with this atlas texture.
        material.mainTexture = atlas.spriteMaterial.mainTexture;
        s.renderer.sharedMaterial = material;
        return s;
    }

    public static Sprite CreateComponent(GameObject go, string file)
    {
        return CreateComponent(go, file, "Materials/Alpha Blend No Depth Test");
    }

    public static Sprite CreateComponent(GameObject go, string file, string materialPath)
    {
        Material mat = new Material(GameResources.LoadMaterial(materialPath));
        // With a null file the material keeps its own main texture, and SetSizeFromTexture sizes
        // from that or falls back to 100×100.
        if (file != null)
        {
            Texture2D tex = GameResources.LoadTexture(file);
            mat.mainTexture = tex;
        }

        Sprite sprite = go.AddComponent<Sprite>();
        // The material must be set before SetSizeFromTexture, which reads the texture from
        // sharedMaterial.
        sprite.renderer.sharedMaterial = mat;
        sprite.SetSizeFromTexture();
        sprite.renderer.castShadows = false;
        sprite.renderer.receiveShadows = false;
        return sprite;
    }

    public static Sprite CreateComponent(GameObject go, UIAtlas atlas, UISpriteData sprite)
    {
        Sprite s = go.AddComponent<Sprite>();
        s.nguiSprite = sprite;
        // Atlas sprites render with the atlas material itself, not a copy.
        s.renderer.sharedMaterial = atlas.spriteMaterial;
        s.atlas = atlas;
        s.SetSizeFromTexture();
        return s;
    }

    protected virtual void SetSizeFromTexture()
    {
        // Reads the shared material so no per-renderer material instance is created.
        Texture tex = renderer.sharedMaterial.mainTexture;
        // Precedence is the atlas rect first, then the main texture, then a fixed 100×100.
        if (nguiSprite != null)
        {
            size = new Vector2(Platform.GetOriginalTextureSize(nguiSprite.width), Platform.GetOriginalTextureSize(nguiSprite.height));
        }
        else if (tex != null)
        {
            size = new Vector2(Platform.GetOriginalTextureSize(tex.width), Platform.GetOriginalTextureSize(tex.height));
        }
        else
        {
            size = new Vector2(100f, 100f);
        }
    }

    /// <summary>
    /// SetColor and SetAlpha loop over colors32, so this must run before either; it makes one
    /// colour per vertex and fills them with white.
    /// </summary>
    public void EnableVertexColors()
    {
        if (vertices == null)
        {
            // Builds the quad so that vertices.Length, four, is known.
            CreateQuadMesh();
        }
        colors32 = new Color32[vertices.Length];
        SetColor((Color32)Color.white);
    }

    public void SetAlpha(byte alpha)
    {
        for (int i = 0; i < colors32.Length; ++i)
        {
            colors32[i].a = alpha;
        }
        // The whole array is written back, since changing the cached copy alone does not change
        // the mesh.
        m_mesh.colors32 = colors32;
    }

    public void SetColor(Color32 color)
    {
        for (int i = 0; i < colors32.Length; ++i)
        {
            colors32[i] = color;
        }
        m_mesh.colors32 = colors32;
    }

    /// <summary>
    /// ReMesh keeps each vertex's z, so a depth set here survives later size or anchor changes.
    /// </summary>
    public void SetZ(float z)
    {
        if (vertices == null)
        {
            CreateQuadMesh();
        }
        for (int i = 0; i < vertices.Length; ++i)
        {
            vertices[i].z = z;
        }
        m_mesh.vertices = vertices;
    }

    public void SetTextureScale(Vector2 scale)
    {
        // Reads the mesh's current UVs rather than the cached uv field, so repeated calls
        // compound: scaling by 2 twice gives 4×.
        Vector2[] uvs = m_mesh.uv;
        for (int i = uvs.Length - 1; i >= 0; --i)
        {
            uvs[i].x *= scale.x;
            uvs[i].y *= scale.y;
        }
        m_mesh.uv = uvs;
    }

    public void ReMesh()
    {
        if (customMesh) return;

        if (vertices == null)
        {
            CreateQuadMesh();
        }

        // Example: size (100, 50) with anchor (0.5, 0.5) gives x from -50 to 50 and y from -25 to
        // 25; with anchor (0, 0) it gives 0 to 100 and 0 to 50.
        float x0 = -anchorPoint.x * size.x;
        float x2 = (1f - anchorPoint.x) * size.x;

        float y0 = -anchorPoint.y * size.y;
        float y2 = (1f - anchorPoint.y) * size.y;

        // Vertex order is bottom-left, top-left, bottom-right, top-right, matching the uv order
        // and the triangle indices.
        vertices[0].Set(x0,   y0, vertices[0].z);
        vertices[1].Set(x0,   y2, vertices[1].z);
        vertices[2].Set(x2,   y0, vertices[2].z);
        vertices[3].Set(x2,   y2, vertices[3].z);

        m_mesh.vertices = vertices;
        m_mesh.RecalculateBounds();

        Bounds box = m_mesh.bounds;
        Vector3 center = box.center;
        Vector3 s = box.size;

        // Centre z at half of the size z puts the box between z 0 and boundsOffsetZ; with the
        // default 0 the bounds are flat.
        s.z = boundsOffsetZ;
        center.z = boundsOffsetZ / 2f;

        box.size = s;
        box.center = center;
        m_mesh.bounds = box;
    }

    protected void CreateQuadMesh()
    {
        if (customMesh)
        {
            return;
        }

        // The vertices start at the origin; ReMesh gives them their positions.
        vertices = new Vector3[4];

        if (nguiSprite == null)
        {
            uv = new Vector2[] {
                new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1),
            };
        }
        else
        {
            Texture t = atlas.texture;
            Rect r = new Rect(nguiSprite.x, nguiSprite.y, nguiSprite.width, nguiSprite.height);
            // Turns the atlas sprite's rect into normalized texture coordinates, so the quad shows
            // only that part of the atlas.
            r = NGUIMath.ConvertToTexCoords(r, t.width, t.height);

            uv = new Vector2[] {
                new Vector2(r.x, r.y),
                new Vector2(r.x, r.y + r.height),
                new Vector2(r.x + r.width, r.y),
                new Vector2(r.x + r.width, r.y + r.height),
            };
        }

        // Two triangles split the quad along the diagonal from vertex 1 (top-left) to vertex 2
        // (bottom-right).
        Triangle[] triangles = new Triangle[]{
            new Triangle(0, 1, 2),
            new Triangle(1, 3, 2),
        };

        int[] triangles2 = new int[triangles.Length * 3];
        for (int i = 0; i < triangles.Length; i++)
        {
            Triangle t = triangles[i];
            triangles2[i * 3] = t.v1;
            triangles2[i * 3 + 1] = t.v2;
            triangles2[i * 3 + 2] = t.v3;
        }

        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        // MeshFilter.mesh rather than sharedMesh gives this renderer a mesh instance of its own to
        // edit.
        m_mesh = meshFilter.mesh;
        m_mesh.Clear();
        m_mesh.vertices = vertices;
        m_mesh.uv = uv;
        m_mesh.triangles = triangles2;
    }

    /// <returns>The UV rects of the packed textures.</returns>
    public static Rect[] MergeTexturesToAtlas(List<Sprite> sprites)
    {
        // PackTextures uses 1-pixel padding and a 2048 maximum size, and returns each texture's
        // place as a normalized rect indexed like the input list.
        Texture2D atlas = new Texture2D(1,1,TextureFormat.ARGB32,false);
        Texture2D[] textures = new Texture2D[sprites.Count];
        for( int i = 0; i < sprites.Count; i++ )
        {
            textures[i] = sprites[i].renderer.sharedMaterial.mainTexture as Texture2D;
        }

        Rect[] uvRects = atlas.PackTextures(textures,1,2048, false);

        // renderer.material makes an instance of the first sprite's material, and that one
        // instance is then shared by every sprite in the list.
        Material mat = sprites[0].renderer.material;
        mat.mainTexture = atlas;

        for( int i = 0; i < sprites.Count; i++ )
        {
            sprites[i].renderer.sharedMaterial = mat;

            Vector2[] uvs = sprites[i].uv;
            // ReMesh calls CreateQuadMesh when vertices is null, which fills uv.
            if( uvs == null )
            {
                sprites[i].ReMesh();
                uvs = sprites[i].uv;
            }

            for( int j = 0; j < uvs.Length; j++ )
            {
                // Maps each old UV into the packed rect: UV (1, 0) into a rect at (0.5, 0) with
                // size (0.25, 0.5) becomes (0.75, 0).
                Vector2 newRect = new Vector2( uvs[j].x * uvRects[i].width + uvRects[i].x, uvs[j].y * uvRects[i].height + uvRects[i].y );
                uvs[j] = newRect;
            }

            sprites[i].m_mesh.uv = uvs;
        }

        return uvRects;
    }
    
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private void OnDrawGizmosSelected()
    {
        // Draws the mesh bounds offset by the world position, ignoring rotation and scale.
        if (DebugSettings.instance.drawSpriteAABB)
        {
            Bounds local = m_mesh.bounds;
            Gizmos.DrawWireCube(transform.position + local.center, local.size);
        }
    }

    protected virtual void Start()
    {
        // A clone that copied initialized = true skips this, keeping the mesh data taken from its
        // source.
        if (!initialized)
        {
            ReMesh();
            initialized = true;
        }
    }

    /// <summary>
    /// Three vertex indices of one triangle, flattened into the mesh index array by CreateQuadMesh.
    /// </summary>
    public struct Triangle
    {
        public Triangle(int v1, int v2, int v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }

        public int v1;
        public int v2;
        public int v3;
    }
}
