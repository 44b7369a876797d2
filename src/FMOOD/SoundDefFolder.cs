/*
 * Reads a folder of sound definitions from project XML and stores each child sounddef in soundDefs
 * under its name; a SoundDef also registers itself with the project when its name element is read.
 * Two definitions with the same name make Dictionary.Add throw.
 */
using System.Xml;
using System.Collections.Generic;

namespace FMOOD {
	public class SoundDefFolder : Node<SoundDefFolder> {
		public string name;
		internal Dictionary<string, SoundDef> soundDefs = new Dictionary<string, SoundDef>();
		internal Dictionary<string, SoundDefFolder> soundDefFolders = new Dictionary<string, SoundDefFolder>();

		public SoundDefFolder() {
		}

		internal override Node<SoundDefFolder>.ReadElementBody xmlElementParser {
			get {
				return delegate(XmlReader reader, EventProject project) {
					switch (reader.Name) {
					case "name":
						name = ExtractXMLStringContent(reader);
						break;
					case "sounddef":
						var def = ReadElement<SoundDef>(reader, project);
						this.soundDefs.Add(def.name, def);
						break;
					default:
						reader.Skip();
						break;
					}
				};
			}
		}
	}
}
