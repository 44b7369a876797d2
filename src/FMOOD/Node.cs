using System.Xml;

namespace FMOOD {
	/// <summary>
	/// Base for XML-backed nodes: each subclass supplies a handler that is called for each child
	/// element.
	/// </summary>
	public abstract class Node<T> where T : new() {
		internal delegate void ReadElementBody(XmlReader reader, EventProject project);
		internal abstract ReadElementBody xmlElementParser {
			get;
		}

		protected Node() {
		}

		/// <summary>
		/// Reads child elements until the parent's end tag and stops on that end tag.
		/// </summary>
		internal static Target ReadElement<Target>(XmlReader reader, EventProject project) where Target : Node<Target>, new() {
			Target obj = new Target();
			bool skipped = false;
			while (skipped || reader.Read()) {
				skipped = false;
				if (reader.NodeType == XmlNodeType.Element) {
					int depth = reader.Depth;
					obj.xmlElementParser(reader, project);
					// A parser that skipped its element already stands on the next node.
					skipped = reader.NodeType != XmlNodeType.EndElement || reader.Depth != depth;
				} else if (reader.NodeType == XmlNodeType.EndElement) {
					break;
				}
			}
			return obj;
		}
		
		protected internal static string ExtractXMLStringContent( XmlReader reader ) {
			string ret = null;
			// Reads the text node inside the element and trims it. An empty element yields the end
			// tag's empty value.
			if (reader.Read()) {
				ret = reader.Value.Trim();
			}
			reader.Skip();
			return ret;
		}


	}

}
