using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using FMOOD.Internal;

namespace FMOOD {
	/// <summary>
	/// One layer of an event: a set of sounds placed along the control parameter's range, played
	/// through one or two audio sources and cross-faded where neighbouring sounds overlap.
	/// </summary>
	public class Layer : Node<Layer> {

		public string name;
		public float volume = 1;
		public string controlParameterName;
		public Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
		public Event evnt;
		public float pan = 0f;
		public EventParameter controlParameter;
		public Envelope envelope;
		private Sound[] sortedSounds;
		private Internal.Blender linearBlender = new Internal.Blender();
		private List<AudioSource> audioSources = new List<AudioSource>();
		internal EventProject project;


		public Layer() {
		}

		public Layer Clone() {
			Layer ret = new Layer();
			ret.name = name;
			ret.controlParameterName = controlParameterName;
			ret.evnt = evnt;
			// The sound dictionary is shared with the original, not copied, so both layers see the
			// same Sound objects and clips.
			ret.sounds = sounds;
			ret.envelope = envelope.Clone();
			ret.project = project;
			return ret;
		}

		// The Init in the current Monobehaviour wasn't called in time. Setup needs to be externally called before it's used
		public void Start( GameObject go = null )
		{
			// Start must run after the event's parameters exist, because the control parameter is
			// looked up by name here.
			controlParameter = evnt.GetParameter(controlParameterName);
			envelope.Setup( evnt );

			// Sort sounds array by start position.
			sortedSounds = new Sound[sounds.Count];
			int i = 0;
			foreach (Sound sound in sounds.Values) {
				sortedSounds[i++] = sound;
			}
			// Sorting by start position is what lets the blend code treat index-1 and index+1 as
			// the neighbours on the parameter axis.
			System.Array.Sort(sortedSounds, delegate(Sound snd1, Sound snd2) {
				return snd1.startPosition.CompareTo(snd2.startPosition);
			});
			
			audioSources.Add( Helper.Create<AudioSource>( go, name ) );

			// Create second audio source if overlapping sounds exist
			if (CheckIfOverlappingSoundsExists() == true) {
				audioSources.Add( Helper.Create<AudioSource>( go, name + "_helper" ) );
			}
			
			for( int InstanceIterator = 0; InstanceIterator < sortedSounds.Length; ++InstanceIterator )
			{
				// Load the waveform
				string soundFilename = project.GetRegistratedSoundDef( sortedSounds[ InstanceIterator ].name ).waveformFilename;
				// Only the part before the first dot is kept, so a name like "a.b.wav" loads "a";
				// the path is used as a Resources path without extension.
				string noextFilename = soundFilename.Split( '.' )[ 0 ];
				AudioClip audioClip = Resources.Load( noextFilename ) as AudioClip;
				sortedSounds[ InstanceIterator ].audioClip = audioClip;
			}
			
			UpdateSounds( );
			
			for( int All = 0; All < audioSources.Count; ++All )
			{
				audioSources[ All ].panLevel = 0.25f;
				audioSources[ All ].Play();
			}
		}

		public int priority {
			get {
				// Reads only the first source; the setter keeps all sources equal, so any one of
				// them stands for the layer.
				return audioSources[0].priority;
			}
			set {
				for (int i = 0; i < audioSources.Count; i++) {
					this.audioSources[i].priority = value;
				}
			}
		}

		internal void Update() {
			UpdateSounds();
		}

		// Class destructor (using instead of OnDestroy, so this code is not called for every new level load..
		~Layer()
		{
			for( int InstanceIterator = 0; InstanceIterator < audioSources.Count; ++InstanceIterator )
			{
				Helper.Destroy( this.audioSources[ InstanceIterator ] );
				this.audioSources[ InstanceIterator ] = null;
			}
			audioSources = null;
		}



		// Check if at least one overlapping audio file exists
		private bool CheckIfOverlappingSoundsExists() {
			// Check if overlapping audio files exist
			for (int i = 0; i < sortedSounds.Length-1; i++) {
				// For example, start 0.2 and length 0.3 end at 0.5, which overlaps a next sound
				// starting at 0.4.
				float endPosition = sortedSounds[i].startPosition + sortedSounds[i].length;
				float nextStartPosition = sortedSounds[i+1].startPosition;
				if (endPosition > nextStartPosition) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Configures one source for the sound at this sorted index, with volume scaled by the
		/// cross-fade against its neighbours.
		/// </summary>
		private void SetupSource(AudioSource source, int sortedSoundIndex, float parameter) {
			var sound = sortedSounds[sortedSoundIndex];

			// Check if this sound should be looped
			if (sound.loopMode == Sound.LoopMode.LoopAndCutoff || sound.loopMode == Sound.LoopMode.LoopAndPlayToEnd) {
				source.loop = true;
			}
			
			// A zero reference is skipped to avoid dividing by zero in GetPitchForParameter.
			if (sound.autoPitchEnabled && sound.autopitchReference != 0f)
				source.pitch = GetPitchForParameter( sound, parameter );

			// Start calculating volume parameter.
			float volumeFraction = 1;
			
			// Check whether we should blend between sound n-1 and sound n
			// Blend if n-1 is still playing.
			float previousEndPosition = 0;
			if (sortedSoundIndex - 1 >= 0) {
				Sound previousSound = sortedSounds[sortedSoundIndex - 1];
				previousEndPosition = previousSound.startPosition + previousSound.length;
				// Fades in across the region that starts at this sound's start and ends at the
				// previous sound's end, taking the second blend output.
				if (previousEndPosition >= parameter) {
					// Blend the two sounds
					float filler1, filler2;
					// The blend range runs from this sound's start to the previous sound's end.
					linearBlender.Blend(parameter, new Range(sound.startPosition, previousEndPosition), out filler1, out filler2);
					volumeFraction *= filler2;
				}
			}
			
			// Check whether we should blend between sound n and sound n+1
			// Blend if parameter and sound n+1 overlaps.
			float nextStartPosition = 1;
			if (sortedSoundIndex + 1 < sortedSounds.Length) {
				nextStartPosition = sortedSounds[sortedSoundIndex + 1].startPosition;
				if (parameter >= nextStartPosition) {
					// Blend the two sounds
					float filler1, filler2;
					// Fades out across the overlap with the next sound, taking the first blend
					// output. This mirrors the fade-in so the pair cross-fades.
					linearBlender.Blend(parameter, new Range(nextStartPosition, sound.startPosition + sound.length), out filler1, out filler2);
					volumeFraction *= filler1;
				}
			}

			// apply intensity/envelope fading
			float envelopeGain = 1;
			if (envelope != null)
				envelopeGain = envelope.volume;

			// All gains multiply together, so any factor at zero silences the source.
			source.volume = volume * envelopeGain * sound.volume * volumeFraction;
			source.pan = pan;

			// check if source.clip is set correctly, otherwise play 
			if (sound.audioClip != source.clip || source.isPlaying == false) {
				source.clip = sound.audioClip;

				// Set start time of new clip, but only if we didn't choose to start the track at the end
				if (sound.startTimeMode == Sound.StartTimeMode.StartAtRandomTime) {
					source.time = Random.Range( 0f, sound.audioClip.length );
				}
				source.Play();
			}
		}
		
		private float GetPitchForParameter( Sound sound, float parameter ) {
			// Pitch is linear in the parameter. For example, parameter 0.5 with reference 0.25
			// gives pitch 2.
			var pitch = parameter / sound.autopitchReference;
			return pitch;
		}
		
		// Fetch control parameter and see if we need to start any sounds
		private void UpdateSounds() {
			var parameter = controlParameter.value;
			
			// count nof sounds that are supposed to be playing
			int count = 0;
			
			int soundIndex = 0;
			for (int i=0;i<sortedSounds.Length;i++) {
				var sound = sortedSounds[i];
				float soundStart = sound.startPosition;
				float soundEnd = soundStart + sound.length;
				if (soundStart <= parameter && parameter <= soundEnd ) {
					// Alternating by sorted index puts two overlapping neighbours on different
					// sources when two sources exist.
					soundIndex = i % audioSources.Count;
					SetupSource(audioSources[soundIndex], i, parameter);
					count++;
				}
			}
			
			// Stop sources that didn't get to play a sound this update
			if (count == 0) {
				for (int s = 0; s < audioSources.Count; s++) {
					audioSources[s].Stop();
					audioSources[s].clip = null;
				}
			} else if (count < 2 && audioSources.Count > 1) {
				audioSources[(soundIndex + 1) % 2].Stop();
				audioSources[(soundIndex + 1) % 2].clip = null;
			}
		}
		
		internal override Node<Layer>.ReadElementBody xmlElementParser {
			get {
				// Called once per child element of a layer; elements it does not know are skipped
				// whole.
				return delegate(XmlReader reader, EventProject project) {
					switch (reader.Name) {
					case "name":
						this.name = ExtractXMLStringContent(reader);
						this.project = project;
						break;
					case "sound":
						var sound = ReadElement<Sound>(reader, project);
						// Dictionary.Add throws on a duplicate sound name within one layer.
						this.sounds.Add(sound.name, sound);
						break;
					case "controlparameter":
						this.controlParameterName = ExtractXMLStringContent(reader);
						break;
					case "envelope":
						this.envelope = ReadElement<Envelope>(reader, project);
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
