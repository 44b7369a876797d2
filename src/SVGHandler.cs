/*
 * Builds a Unity mesh and a list of ellipses from an SVG file. Load walks the XML until it meets
 * the svg element. ReadTagSVG reads the document size and sends each path element to ReadTagPath.
 * ReadTagPath turns Inkscape arcs into Ellipse entries and any other path's "d" data into the
 * mesh, so the last such path wins. Points get y flipped from SVG's downward axis and are shifted
 * so that the anchor point, given as a fraction of the document size, becomes the origin.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class SVGHandler
{
  public Vector2 documentSize { get; private set; }
  public Mesh mesh;
  public List<Ellipse> ellipses;

  Vector2 anchorPoint;

  SVGHandler()
  {
  }

  public static SVGHandler Load(string filename, Vector2 anchorPoint)
  {
    SVGHandler result = null;
    
    // A missing file returns null.
    if (File.Exists(filename))
    {
      using (XmlReader reader = XmlReader.Create(filename))
      {
        result = new SVGHandler();
        result.anchorPoint = anchorPoint;

        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            switch (reader.Name)
            {
            case "svg":
              result.ReadTagSVG(reader);
              break;

            default:
              // Other top-level elements are skipped together with their subtrees.
              reader.Skip();
              break;
            }
          }
        }
      }
    }

    return result;
  }

  /// <summary>
  /// The invariant culture keeps "." as the decimal separator whatever the device locale.
  /// </summary>
  Vector2 ParseSVG_XY(string xy)
  {
    string[] commandXY = xy.Split(',');
    // Expects "x,y" with no spaces.
    float x = float.Parse(commandXY[0], System.Globalization.CultureInfo.InvariantCulture);
    float y = float.Parse(commandXY[1], System.Globalization.CultureInfo.InvariantCulture);
    return new Vector2(x, y);
  }

  Vector2 Clamp(Vector2 vec, Vector2 min, Vector2 max)
  {
    vec.x = Mathf.Clamp(vec.x, min.x, max.x);
    vec.y = Mathf.Clamp(vec.y, min.y, max.y);
    return vec;
  }

  Ellipse CreateEllipseFromInkscapeSVGPath(XmlReader reader)
  {
    string transform = reader["transform"];

    float cx = float.Parse(reader["sodipodi:cx"], System.Globalization.CultureInfo.InvariantCulture);
    float cy = float.Parse(reader["sodipodi:cy"], System.Globalization.CultureInfo.InvariantCulture);
    float rx = float.Parse(reader["sodipodi:rx"], System.Globalization.CultureInfo.InvariantCulture);
    float ry = float.Parse(reader["sodipodi:ry"], System.Globalization.CultureInfo.InvariantCulture);

    if (!string.IsNullOrEmpty(transform))
    {
      char[] delimiters = { '(', ' ', ',', ')' };
      // Assumes the form translate(x,y). Splitting "translate(3,4)" gives "translate", "3" and
      // "4", and tokens 1 and 2 shift the center. Any other transform is read the same way.
      string[] tokens = transform.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
      float translateX = float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture);
      float translateY = float.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture);
      cx += translateX;
      cy += translateY;
    }

    Vector2 fixAnchorPoint = new Vector2(anchorPoint.x * documentSize.x, anchorPoint.y * documentSize.y);
    // Same flip and anchoring as the mesh vertices, but without clamping; e.g. in a 100 by 50
    // document with anchor (0.5, 0.5), cy 10 maps to y 15.
    Vector2 center = new Vector2(cx, documentSize.y - cy) - fixAnchorPoint;
    Vector2 radius = new Vector2(rx, ry);

    return new Ellipse(center, radius);
  }

  Mesh CreateMeshFromSVGPath(string data)
  {
		string postData = string.Empty;
		
		// Split with null splits on whitespace, so commands and coordinate pairs must be
		// space-separated, as in "M 10,20 L 30,40 z".
		var segments = data.Split((char[])null);
		
		var curPos = Vector2.zero;
		var path = new List<Vector2>();
	int i;
		
		string previousCommand = string.Empty;
		bool closed = false;

		// Command tokens only set previousCommand; every other token is a coordinate read under
		// the latest command. Parsing stops at the first Z or z.
		for (i = 0; i < segments.Length && !closed; i++)
		{
			switch (segments[i])
			{
				// Horizontal and vertical lines
				case "H":
				case "h":
				case "V":
				case "v":
					Debug.LogError("untested instruction: " + segments[i]);
					postData += segments[i] + " ";
					previousCommand = segments[i];
					break;

				// Absolute MoveTo
				case "M":
				// Relative MoveTo
				case "m":
				// Absolute LineTo
				case "L":
				// Relative LineTo
				case "l":
					postData += segments[i] + " ";
					previousCommand = segments[i];
					break;

				case "Z":
				case "z":					
					closed = true;
					break;
				
				default:
					switch (previousCommand)
					{
						// Absolute MoveTo
						case "M":
							curPos = ParseSVG_XY(segments[i]);
							path.Add(curPos);
							
							// Subsequent pairs are handled as absolute LineTo
							previousCommand = "L";
							break;

						// Relative MoveTo
						case "m":
							// Moves relative to curPos, which starts at zero, so a leading m acts
							// as absolute; e.g. "m 10,20 5,0 0,5" yields (10,20), (15,20) and
							// (15,25).
							curPos += ParseSVG_XY(segments[i]);
							path.Add(curPos);

							// Subsequent pairs are handled as relative LineTo
							previousCommand = "l";
							break;

						// Absolute LineTo
						case "L":
							curPos = ParseSVG_XY(segments[i]);
							path.Add(curPos);
							break;

						// Relative LineTo
						case "l":
							curPos += ParseSVG_XY(segments[i]);
							path.Add(curPos);
							break;

						// Absolute horizontal line
						case "H":
							curPos.x = float.Parse(segments[i], System.Globalization.CultureInfo.InvariantCulture);
							path.Add(curPos);
							break;

						// Relative horizontal line
						case "h":
							curPos.x += float.Parse(segments[i], System.Globalization.CultureInfo.InvariantCulture);
							path.Add(curPos);
							break;

						// Absolute vertical line
						case "V":
							curPos.y = float.Parse(segments[i], System.Globalization.CultureInfo.InvariantCulture);
							path.Add(curPos);
							break;

						// Relative vertical line
						case "v":
							curPos.y += float.Parse(segments[i], System.Globalization.CultureInfo.InvariantCulture);
							path.Add(curPos);
							break;

						default:
							Debug.Log("Unknown command: " + previousCommand);
							break;
					}
					break;
			}
		}

    // The triangles index into path in point order, which is why vertices and uv below are built
    // with the same indices.
    Triangulator triangulator = new Triangulator(path);
    int[] triangles = triangulator.Triangulate(false);

    Vector3[] vertices = new Vector3[path.Count];
    Vector2[] uv = new Vector2[path.Count];
    for (i = 0; i < vertices.Length; i++)
    {
      // E.g. point (10,10) in a 100 by 50 document with anchor (0.5, 0.5) is flipped to (10,40)
      // and clamped inside the document, giving vertex (-40,15) and uv (0.1, 0.8).
      Vector2 curPoint = this.Clamp(new Vector2(path[i].x, this.documentSize.y - path[i].y), Vector2.zero, this.documentSize);
      Vector2 fixAnchorPoint = new Vector2(this.anchorPoint.x * this.documentSize.x, this.anchorPoint.y * this.documentSize.y);
      vertices[i] = curPoint - fixAnchorPoint;
      uv[i].x = curPoint.x / this.documentSize.x;
      uv[i].y = curPoint.y / this.documentSize.y;
    }

    Mesh result = new Mesh();
    result.vertices = vertices;
    result.uv = uv;
    result.triangles = triangles;
    result.RecalculateNormals();
    result.RecalculateBounds();

    return result;
  }

  public void TransformMesh(Vector2 scale, Vector2 offset)
  {
    // Scales x and y about the anchor origin and then shifts them, keeping z. Requires mesh to be
    // set.
    Vector3[] vertices = mesh.vertices;
    for (int i = 0; i < vertices.Length; i++)
    {
      vertices[i].x = vertices[i].x * scale.x + offset.x;
      vertices[i].y = vertices[i].y * scale.y + offset.y;
    }
    mesh.vertices = vertices;

    mesh.RecalculateBounds();
  }

  void ReadTagPath(XmlReader reader)
  {
		 string type = reader["sodipodi:type"];
    switch (type)
    {
      case "arc":
        // Inkscape object, have to do our best to parse it
        if (ellipses == null)
          ellipses = new List<Ellipse>();
        ellipses.Add(this.CreateEllipseFromInkscapeSVGPath(reader));
        break;
      default:
       string postData = reader["d"];
    if (postData != null)
    {
      mesh = CreateMeshFromSVGPath(postData);
    }
        break;
    }
  }

  void ReadTagSVG(XmlReader reader)
  {
    string widthString = reader.GetAttribute("width");
    string heightString = reader.GetAttribute("height");

    while (reader.Read())
    {
      // The size is set from the svg element's width and height at the start of each read, before
      // any child path is handled, so every path sees the document size. Both must be plain
      // numbers, since a unit suffix such as "px" makes float.Parse throw.
      if (widthString != null)
        this.documentSize = new Vector2(float.Parse(widthString, System.Globalization.CultureInfo.InvariantCulture), this.documentSize.y);

      if (heightString != null)
        this.documentSize = new Vector2(this.documentSize.x, float.Parse(heightString, System.Globalization.CultureInfo.InvariantCulture));

      if (reader.NodeType == XmlNodeType.Element)
      {
        if (!reader.IsStartElement())
          return;

        switch (reader.Name)
        {
        case "path":
          ReadTagPath(reader);
          break;

        default:
          break;
        }
      }
    }
  }

  #region Inner Classes
  public class Ellipse
  {
    public Vector2 center;
    public Vector2 radius;

    public Ellipse(Vector2 center, Vector2 radius)
    {
      this.radius = radius;
      this.center = center;
    }
  }
  #endregion
}
