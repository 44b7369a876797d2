/*
 * Draws a textured shadow strip under an object, shaped to the track's height profile. The public
 * Setup must run before UpdateShadow: it loads the shadow texture and material, builds UVs and
 * triangle indices for a grid of the given slice counts, and uploads them to the mesh.
 * UpdateShadow then rewrites vertex positions on each call around the given position, sampling the
 * track height per column.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SimpleShadow : MonoBehaviour
{        
    // Private members
    private Texture2D msm_texture;
    private Track m_track;

    [SerializeField]
    private float m_length;

    [SerializeField]
    private float m_width;

    private int m_lengthSlices;
    private int m_widthSlices;
    private float m_invLengthSlices;
    private float m_invWidthSlices;
    private float m_stepZ;

    private int[] m_indices;
    private Vector3[] m_vertices;
    private Vector2[] m_uv;

    private Mesh mesh;

    [SerializeField]
    private Vector3 m_offset = Vector3.zero;

    private Color shadowColor = Color.black;

    // Constructors
    public SimpleShadow()
    {
    }

    // Properties
    public Vector3 offset { set { m_offset = value; } }

    // Methods
    private void Setup(MutableDictionary environmentInfo)
    {
        // The mesh is fetched from the MeshFilter only once and then reused by later Setup calls.
        if (mesh == null)
        {
            MeshFilter mf = GetComponent<MeshFilter>();

            if (mf != null)
            {
                mesh = mf.mesh;
            }          
        }

        msm_texture = GameResources.LoadTexture("biker_shadow");

        Material material = GameResources.LoadMaterial("Materials/Alpha Blend Multiply No Depth Test");
        renderer.material = material;
        renderer.material.mainTexture = msm_texture;
        renderer.material.renderQueue = 2456;
    }

    public void UpdateShadow(Vector3 pos)
    {
        m_stepZ = m_width * m_invWidthSlices;

        // Example: x 10, length 1, 10 length slices and zero offset give da 7.5 and db 12.5, so
        // eleven columns are placed 0.5 apart; the strip reaches 2 plus half the length on each
        // side of x.
        float distFromGround = 4;
        float x = pos.x;
        float x0 = x - distFromGround / 2.0f;
        float x1 = x + distFromGround / 2.0f;

        float da = (x0 - m_length * 0.5f) + m_offset.x;
        float db = (x1 + m_length * 0.5f) + m_offset.x;
        float dy = db - da;
        float stepX = dy * m_invLengthSlices;

        float z = pos.z - m_width * 0.5f + m_offset.z;
        Vector3 tvec = new Vector3(da, 0, 0);

        for (int ip = 0, iv = 0; ip < m_lengthSlices + 1; ++ip)
        {
            // Each column gets two vertices, at z and z + m_stepZ, raised to the track height at
            // that x plus offset.y; x advances only after both are stored.
            tvec.y = m_offset.y + m_track.GetInterpolatedHeightAt(tvec.x);
            tvec.z = z;
            m_vertices[iv++] = tvec;
            tvec.z = z + m_stepZ;
            m_vertices[iv++] = tvec;
            tvec.x += stepX;
        }

        mesh.vertices = m_vertices;
        mesh.RecalculateBounds();
    }

    public void Setup(Track track, float length, float width, int lengthSlices, int widthSlices, MutableDictionary environmentInfo)
    {
        Setup(environmentInfo);

        m_track = track;
        m_length = length;
        m_width = width;

        m_lengthSlices = lengthSlices;
        m_widthSlices = widthSlices;

        m_invLengthSlices = 1.0f / lengthSlices;
        m_invWidthSlices = 1.0f / widthSlices;

        int numVertices = (m_lengthSlices + 1) * (m_widthSlices + 1);
        // Sized as 6 * lengthSlices * widthSlices, matching the 6 indices per quad written below.
        int numIndices = 6 * m_lengthSlices * m_widthSlices;

        m_uv = new Vector2[numVertices];
        m_vertices = new Vector3[numVertices];
        m_indices = new int[numIndices];

        int at = 0;
        for (int il = 0, face = 0; il < m_lengthSlices; ++il)
        {
            for (int iw = 0; iw < m_widthSlices; ++iw)
            {
                // n is the first vertex of column il and s the first of the next column, each
                // column holding widthSlices + 1 vertices. Each cell becomes triangles (n+iw,
                // n+iw+1, s+iw) and (s+iw, n+iw+1, s+iw+1).
                int n = il * (m_widthSlices + 1);
                int s = n + (m_widthSlices + 1);

                m_indices[face * 6] = n + iw;
                m_indices[face * 6 + 1] = n + iw + 1;
                m_indices[face * 6 + 2] = s + iw;

                m_indices[face * 6 + 1 + 2] = s + iw;
                m_indices[face * 6 + 2 + 2] = n + iw + 1;
                m_indices[face * 6 + 3 + 2] = s + iw + 1;

                face++;
                at += 6;
            }
        }

        float v = 0.0f;
        float u = 0.0f;
        for (int il = 0, iv = 0; il < m_lengthSlices + 1; ++il)
        {
            // u runs from 0 to 1 along the length and v from 0 to 1 across the width, in the same
            // column-by-column vertex order the indices use.
            u = il * m_invLengthSlices;
            for (int iw = 0; iw < m_widthSlices + 1; ++iw)
            {
                v = iw * m_invWidthSlices;
                m_uv[iv].x = u;
                m_uv[iv].y = v;

                iv++;
            }
        }

        setShadowColor(environmentInfo);

        // Clear drops the old triangles first, so vertex arrays of a different size can be
        // assigned without the previous indices pointing past them.
        mesh.Clear();
        mesh.vertices = m_vertices;
        mesh.uv = m_uv;
        mesh.triangles = m_indices;
    }

    private void setShadowColor(MutableDictionary environmentInfo)
    {
        // The value is read as six hex digits, two each for red, green and blue; a null value
        // gives black, and alpha is always 1.
        string clr = (string)environmentInfo["bikeShadowColor"];
        if (clr == null)
        {
            shadowColor = Color.black;
        }
        else
        {
            shadowColor.r = byte.Parse(clr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            shadowColor.g = byte.Parse(clr.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            shadowColor.b = byte.Parse(clr.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            shadowColor.a = 1f;
        }
    }
}
