/*
 * Holds one sound placed on a layer and fills it from project XML, one child element per call of
 * the xmlElementParser delegate, keyed on reader.Name. Recognised tags are parsed into fields and
 * every other tag is skipped. Layer later sorts sounds by startPosition and checks overlap with
 * startPosition plus length. When it sets up an AudioSource it reads loopMode, startTimeMode, the
 * autopitch settings, volume and audioClip; audioClip is assigned by Layer after it loads the
 * waveform, not by the parser.
 */
using UnityEngine;

using System.Xml;

using FMOOD;

namespace FMOOD
{
	public class Sound : Node<Sound>
	{
		public enum StartMode { Immedate, WaitForPrevious };
		/// <summary>
		/// Parsed from the integer in the loopmode element, so the declared order is the file's
		/// numbering: 0 is LoopAndCutoff, 1 OneShot, 2 LoopAndPlayToEnd; Layer sets the source to
		/// loop for both loop modes.
		/// </summary>
		public enum LoopMode { LoopAndCutoff, OneShot, LoopAndPlayToEnd };
		public enum StartTimeMode { StartAtBeginning, StartAtRandomTime };
		public enum AutopitchParameter{ EventPrimaryParameter, LayerControlParameter };

		public string name;
		/// <summary>
		/// Read from the x element; together with length (read from width) it gives the span
		/// startPosition to startPosition + length of control-parameter values in which Layer plays
		/// this sound.
		/// </summary>
		public float startPosition;
		public float length;
		public StartMode startMode;
		public LoopMode loopMode;
		public int loopCount;
		/// <summary>
		/// No element sets this in the parser, so a parsed sound keeps the random start, and Layer
		/// seeks to a random point in the clip whenever it assigns a new clip or restarts a stopped
		/// source.
		/// </summary>
		internal StartTimeMode startTimeMode = StartTimeMode.StartAtRandomTime;
		internal AudioClip audioClip;
		public bool autoPitchEnabled;
		public AutopitchParameter autopitchparameter;
		/// <summary>
		/// Layer divides the control parameter by this to get pitch and skips pitching when it is
		/// 0; e.g. parameter 0.5 with reference 0.25 gives pitch 2.
		/// </summary>
		public float autopitchReference;
		public float autopitchAtMin;
		public float fineTune;
		public float volume;
		public int fadeInType;
		public int fadeOutType;

		public Sound()
		{
		}
			
		internal override Node<Sound>.ReadElementBody xmlElementParser {
			get {
				return delegate(XmlReader reader, EventProject project) {
					switch (reader.Name) {
						
					case "name":
						name = ExtractXMLStringContent( reader );
						break;
					case "x":
						// Invariant culture makes a decimal point parse the same under any device
						// locale; on a failed parse TryParse writes 0 into the field.
						float.TryParse( ExtractXMLStringContent( reader ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out startPosition );
						break;
					case "width":
						float.TryParse( ExtractXMLStringContent( reader ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out length );
						break;
					case "loopmode":
						int loopModeInt;
						int.TryParse( ExtractXMLStringContent( reader ), out loopModeInt );
						// The integer is cast without a range check, so the value must follow the
						// enum's declared order.
						loopMode = (LoopMode)loopModeInt;
						break;
					case "loopcount2":
						int.TryParse( ExtractXMLStringContent( reader ), out loopCount );
						break;
					case "autopitchenabled":
						int enabled;
						int.TryParse( ExtractXMLStringContent( reader ), out enabled );
						// Any non-zero integer enables autopitch; a non-numeric value parses as 0
						// and disables it.
						autoPitchEnabled = enabled != 0;
						break;
					case "autopitchreference":
						float.TryParse( ExtractXMLStringContent( reader ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out autopitchReference );
						break;
					case "autopitchatzero":
						float.TryParse( ExtractXMLStringContent( reader ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out autopitchAtMin );
						break;
					case "volume":
						float.TryParse( ExtractXMLStringContent( reader ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out volume );
						break;
					default:
						// Skip moves past the whole element including its children, so the reader
						// is left at the next sibling.
						reader.Skip();
						break;
					}
				};
			}
		}

 	}

}
