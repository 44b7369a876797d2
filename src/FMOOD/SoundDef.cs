using System.Xml;

namespace FMOOD {
	public class SoundDef : Node<SoundDef> {
	
		public string name;
		internal string waveformFilename;

		public SoundDef() {
		}

		internal override Node<SoundDef>.ReadElementBody xmlElementParser {
			get {
				return delegate(XmlReader reader, EventProject project) {
					switch (reader.Name) {
					case "name":
						this.name = ExtractXMLStringContent(reader);
						// Registration happens when the name is read, so the name element must
						// come before anything that depends on lookup.
						project.RegisterSoundDef( this );
						break;
					case "waveform":
						// The waveform element is walked inline: only filename is read, and its
						// end tag is left for the caller to read past.
						bool skipped = false;
						while(skipped || reader.Read()) {
							skipped = false;
							if( reader.NodeType == XmlNodeType.Element)
							{
								switch( reader.Name )
								{
								case "filename":
									waveformFilename = ExtractXMLStringContent( reader );
									break;
								default:
									reader.Skip ();
									skipped = true;
									break;
								}
							}
							else if	( reader.NodeType == XmlNodeType.EndElement )
							{
								break;
							}
						}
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
