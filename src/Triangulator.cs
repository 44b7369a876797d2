using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon (an outline that does not cross itself, given in order, either way
/// round, without repeating the first point at the end) into triangles by ear clipping.
/// </summary>
public class Triangulator
{
  // Below this a corner or a triangle counts as having no area.
  const float epsilon = 1e-10f;

  List<Vector2> points;

  public Triangulator(List<Vector2> points)
  {
    this.points = new List<Vector2>(points);
  }

  /// <summary>
  /// Returns three indices into the points per triangle, n-2 triangles for n points; fewer than
  /// three points give none. Every triangle is wound the same way in the points' own coordinates:
  /// counter-clockwise (positive area with y up) when clockwise is false, clockwise when it is
  /// true. A mesh whose y axis is the flip of the points' (as SVG's y down becomes y up) swaps
  /// the two.
  /// </summary>
  public int[] Triangulate(bool clockwise)
  {
    List<int> indices = new List<int>();

    int n = points.Count;
    if (n < 3)
    {
      return indices.ToArray();
    }

    // The polygon's corners, always walked counter-clockwise, whatever the input's order.
    int[] V = new int[n];
    if (Area() > 0)
    {
      for (int v = 0; v < n; v++)
      {
        V[v] = v;
      }
    }
    else
    {
      for (int v = 0; v < n; v++)
      {
        V[v] = (n - 1) - v;
      }
    }

    int nv = n;
    // Each full round without an ear would repeat forever, so give up after two rounds; that only
    // happens for an outline that crosses itself.
    int count = 2 * nv;
    for (int v = nv - 1; nv > 2; )
    {
      if ((count--) <= 0)
      {
        break;
      }

      int u = v;
      if (nv <= u)
      {
        u = 0;
      }
      v = u + 1;
      if (nv <= v)
      {
        v = 0;
      }
      int w = v + 1;
      if (nv <= w)
      {
        w = 0;
      }

      if (Snip(u, v, w, nv, V))
      {
        int a = V[u];
        int b = V[v];
        int c = V[w];
        if (clockwise)
        {
          indices.Add(a);
          indices.Add(c);
          indices.Add(b);
        }
        else
        {
          indices.Add(a);
          indices.Add(b);
          indices.Add(c);
        }

        // Clip the ear: drop corner v.
        for (int s = v, t = v + 1; t < nv; s++, t++)
        {
          V[s] = V[t];
        }
        nv--;
        count = 2 * nv;
      }
    }

    return indices.ToArray();
  }

  /// <summary>
  /// Signed area, positive when the points run counter-clockwise (with y up).
  /// </summary>
  float Area()
  {
    int n = points.Count;
    float a = 0.0f;
    for (int p = n - 1, q = 0; q < n; p = q++)
    {
      Vector2 pval = points[p];
      Vector2 qval = points[q];
      a += pval.x * qval.y - qval.x * pval.y;
    }
    return a * 0.5f;
  }

  /// <summary>
  /// Whether corners u, v, w make an ear: a convex corner at v whose triangle holds no other
  /// corner.
  /// </summary>
  bool Snip(int u, int v, int w, int n, int[] V)
  {
    Vector2 A = points[V[u]];
    Vector2 B = points[V[v]];
    Vector2 C = points[V[w]];
    if (epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
    {
      return false;
    }
    for (int p = 0; p < n; p++)
    {
      if ((p == u) || (p == v) || (p == w))
      {
        continue;
      }
      Vector2 P = points[V[p]];
      if (InsideTriangle(A, B, C, P))
      {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Whether P lies inside or on the edges of the counter-clockwise triangle A, B, C.
  /// </summary>
  static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
  {
    float cCROSSap = (C.x - B.x) * (P.y - B.y) - (C.y - B.y) * (P.x - B.x);
    float bCROSScp = (A.x - C.x) * (P.y - C.y) - (A.y - C.y) * (P.x - C.x);
    float aCROSSbp = (B.x - A.x) * (P.y - A.y) - (B.y - A.y) * (P.x - A.x);

    return ((cCROSSap >= 0.0f) && (bCROSScp >= 0.0f) && (aCROSSbp >= 0.0f));
  }
}
