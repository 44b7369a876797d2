/*
 * Loads a recorded ride from a binary stream and plays it back by time. LoadFromStream reads a
 * header, then seeks to the frame, skin and event sections at the offsets it gives. LoadFrame is
 * then called with increasing times: it walks the frame buffer forward, interpolates between the
 * two frames around that time, fills the public position, velocity and wheel fields, and fires
 * every event that is due. RestartFromBeginning rewinds playback, and LoadFrame cannot move
 * backwards without it.
 */
using System.IO;
using UnityEngine;

public class Replay
{	
	public class Wheel
	{
		public Vector2 pos;		// world position
		public Vector2 vel;		// world velocity
		public float angVel;
		public bool inContact;
		public float dustStrength;
	}
	
	public class Header
	{
		public const uint ReplayMagicNumber = 0xC2055;
		public const ushort ReplayVersionNumber = 1;

		public string trackFilename;			// what track to load
		public byte trackVersion;				// from the track data
		public byte bikeClass;

		public long startPositionFrames;		// file Seek value where the binary Frame data starts
		public long startPositionEvents;		// file Seek value where the binary Events data starts
		public long startPositionSkin;			// file Seek value where the binary skin information starts
		public int numberOfFrames;				// detail itself
		public int numberOfEvents;				// detail itself
		public float minRPM;					// for volume scaling
		public float maxRPM;					// for volume scaling
		public float minLoad;					// chain pitch tension in kg.m
		public float maxLoad;					// for chain pitch scaling
		public float finishTime;				// finish time from the opponent
		public byte voice;						// rider voice
	}

	/// <summary>
	/// Headers at version VoiceFirstIntroduced or later carry a trailing voice byte.
	/// </summary>
	public enum Versions
	{
		FirstVersion = 0,
		VoiceFirstIntroduced = 1,
		CurrentVersion = VoiceFirstIntroduced
	};
	
	public Replay()
	{
		this.middleFrame = new BikePhysFrame();
		this.rearWheel = new Wheel();
		this.frontWheel = new Wheel();

		this.fileOpen = false;
		this.loadBuffer = null;

		this.header.finishTime = -1;			// invalid
		this.header.trackVersion = 0;
		this.header.trackFilename = string.Empty;
		
		this.skin = null;

		this.events = null;
		// A None event means nothing is pending, so LoadFrame fetches the next one from the
		// enumerator.
		this.nextEvent = new ReplayEvent(ReplayEventType.None);
		this.eventPlayer = new ReplayEventPlayer();
		
		this.bikePos = new Vector2(0, 0);
		this.riderPos = new Vector2(0, 0);
		this.riderVelocity = new Vector2(0, 0);

		this.offset = new Vector2(0,0);
		
		RestartFromBeginning();
	}
	
	public void RestartFromBeginning()
	{
		// Index 0 makes the next LoadFrame reload the first frame, and a fresh enumerator replays
		// the events from the start.
		this.loadBufferReadIndex = 0;
		this.middleFrame.timeSinceStart = 0.0f;
		this.middleFrame.flags.Clear();
		this.nextEvent = new ReplayEvent(ReplayEventType.None);
		if (this.events != null)
		{
			this.eventsEnum = this.events.GetEnumerator();
		}
	}

	public Header header
	{
		get
		{
			return theHeader;
		}
	}

	public float opponentFinishTime
	{
		get
		{
			return theHeader.finishTime;
		}
	}

	public BikeSound.RiderVoice voice
	{
		get
		{
			try
			{
				// Byte values not defined in the enum fall back to Male.
				if (System.Enum.IsDefined(typeof(BikeSound.RiderVoice), header.voice))
				{
					return (BikeSound.RiderVoice)header.voice;
				}
				else
				{
					return BikeSound.RiderVoice.Male;
				}
			}
			catch
			{
				return BikeSound.RiderVoice.Male;
			}
		}
	}

	public bool IsReadFileOpen()
	{
		return this.fileOpen;
	}
	
	public void CloseAllFiles()
	{
		if (this.fileOpen)
		{
			this.loadBuffer = null;
			this.events = null;
			this.eventsEnum = null;
			this.nextEvent = new ReplayEvent(ReplayEventType.None);
			this.fileOpen = false;
		}
	}
	
	public bool LoadFromZipFile(string zip, string replay)
	{
		UnityEngine.Debug.Log ("Opening replay " + replay);
		try
		{
			using (FileStream zipFile = File.OpenRead(zip))
			{
				// Reads the entry size first so the MemoryStream is sized up front, with 4096 as
				// the fallback capacity; the seek rewinds the zip stream for UnpackFile.
				int size = (int)ZipUtil.GetFileSize(replay + ".replay", zipFile, true);
				zipFile.Seek(0, SeekOrigin.Begin);
				Stream result = new MemoryStream(size > 0 ? size : 4096);
				bool fileFoundAndCopied = ZipUtil.UnpackFile(replay + ".replay", zipFile, result);
				if (!fileFoundAndCopied)
				{
					return false;
				}
				// UnpackFile leaves the MemoryStream at its end, and LoadFromStream seeks back to
				// the start itself.
				return LoadFromStream(result);
			}
		}
		catch (System.Exception exc)
		{
			// Any exception while opening, unpacking or parsing is logged and reported as false.
			UnityEngine.Debug.LogWarning("Failed to load replay: " + exc.ToString());
			this.fileOpen = false;
			return false;
		}
	}
	
	public bool LoadFromFile(string path)
	{
		// Unlike LoadFromZipFile, exceptions from opening or parsing reach the caller.
		using (FileStream fileStream = File.Open(path, FileMode.Open))
		{
			if (fileStream == null)
			{
				return false;
			}

			return LoadFromStream(fileStream);
		}
	}
	private bool ReadHeader(BinaryReader reader)
	{
		// Fields come in a fixed order: magic, version, finish time, frame and event counts, then
		// the skin, frame and event offsets, the track name, track version, bike class, RPM and
		// load ranges, and last the voice byte for newer versions.
		uint magicNumber = reader.ReadUInt32();
		if (magicNumber != Header.ReplayMagicNumber)
		{
			UnityEngine.Debug.LogWarning("Replay has wrong magic number: " + magicNumber);
			// Closing the reader also closes the stream it wraps.
			reader.Close();
			this.fileOpen = false;
            return false;
		}
		ushort theVersion = reader.ReadUInt16();
			
		header.finishTime				= reader.ReadSingle();
		header.numberOfFrames 			= reader.ReadInt32();
		header.numberOfEvents 			= reader.ReadInt32();
		header.startPositionSkin		= reader.ReadInt64();
		header.startPositionFrames 		= reader.ReadInt64();
		header.startPositionEvents 		= reader.ReadInt64();
		header.trackFilename			= reader.ReadString();
		header.trackVersion				= reader.ReadByte();
		header.bikeClass				= reader.ReadByte();
		header.minRPM					= reader.ReadSingle();
		header.maxRPM					= reader.ReadSingle();
		header.minLoad					= reader.ReadSingle();
		header.maxLoad					= reader.ReadSingle();
		if (theVersion >= (int)Versions.VoiceFirstIntroduced)
		{
			header.voice				= reader.ReadByte();
		}
		long streamLength = reader.BaseStream.Length;
		// A count larger than the stream's byte length cannot be real, so a damaged header is
		// rejected before ReadFrames allocates that many frames. At least one frame is required,
		// which GetReplayTimeLength and LoadFrame rely on.
		if (header.numberOfFrames < 1 || header.numberOfFrames > streamLength ||
			header.numberOfEvents < 0 || header.numberOfEvents > streamLength)
		{
			UnityEngine.Debug.LogWarning("Replay has invalid frame or event count: " + header.numberOfFrames + ", " + header.numberOfEvents);
			reader.Close();
			this.fileOpen = false;
			return false;
		}
		return true;
	}
	
	void ReadEvents(BinaryReader reader)
	{
		// Each section is read from its absolute offset, so the sections do not depend on where
		// the previous read stopped.
		reader.BaseStream.Seek(header.startPositionEvents, SeekOrigin.Begin);
		this.events = new ReplayEventList(header.numberOfEvents);
		this.events.ReadFromFile(reader);
	}

	void ReadSkin(BinaryReader reader)
	{
		reader.BaseStream.Seek(header.startPositionSkin, SeekOrigin.Begin);
		try
		{
			string jsonString = reader.ReadString();
			skin = new BikeSkin(new MutableDictionary(JSON.DeserializeString(jsonString)));
		}
		catch (System.Exception ex)
		{
            Debug.LogException(ex);
            Debug.LogWarning("using default skin instead...");
			// A skin that fails to parse falls back to a default skin instead of failing the whole
			// load.
			skin = new BikeSkin(0, 0);
		}
	}

	void ReadFrames(BinaryReader reader)
	{
		reader.BaseStream.Seek(header.startPositionFrames, SeekOrigin.Begin);
		
		// One BikePhysFrame per header count, decoded in file order.
		this.loadBuffer = new BikePhysFrame[header.numberOfFrames];
		
		for (int i = 0; i < this.loadBuffer.Length; i++)
		{
			BikePhysFrame frame = new BikePhysFrame();
			frame.ReadFromFile(reader, header);
			this.loadBuffer[i] = frame;
		}
	}
	
	public bool LoadFromStream(Stream stream)
	{
		if (stream == null)
		{
			Debug.LogError("null Stream");
			this.fileOpen = false;
			return false;
		}

		stream.Seek(0, SeekOrigin.Begin);
		BinaryReader reader = new BinaryReader(stream);
		bool headerIsValid = ReadHeader(reader);
		if (!headerIsValid)
		{
			return false;
		}
		ReadFrames(reader);
		ReadSkin(reader);
		ReadEvents(reader);
		
		// Must follow ReadEvents, so the event enumerator comes from the newly loaded list.
		// LoadFrame at negative infinity then primes lastFrame, nextFrame and middleFrame with the
		// first frame, with zero velocities because both are the same frame.
		this.RestartFromBeginning();
		this.LoadFrame(float.NegativeInfinity);
		
		this.fileOpen = true;
		return true;
	}
	
	public float GetReplayTimeLength()
	{
		// The replay's length is the time stamp of its last frame.
		return this.loadBuffer[this.loadBuffer.Length-1].timeSinceStart;
	}
	
	public BikePhysFrame LoadFrame(float replayTime)
	{
		if (this.loadBufferReadIndex == 0)
		{
			// first call of this function, read initial frame
			this.lastFrame = this.nextFrame = this.loadBuffer[this.loadBufferReadIndex++];
			this.middleFrame.flags = this.lastFrame.flags;
		}
		if (this.nextFrame.timeSinceStart < replayTime)
		{
			// need to read next frame
			this.middleFrame.flags.Clear();
			// Flags from frames skipped in one call are ORed into middleFrame, so a contact or
			// crash bit seen only in a skipped frame is not lost.
			while (this.nextFrame.timeSinceStart < replayTime)
			{
				this.lastFrame = this.nextFrame;
				this.middleFrame.flags.Merge(this.lastFrame.flags);
				if (this.loadBufferReadIndex < this.loadBuffer.Length)
				{
					this.nextFrame = this.loadBuffer[this.loadBufferReadIndex++];
				}
				else
				{
					// That's all. Stop. (Last frame stays in memory)
					break;
				}
			}
		}
		
		float iPolState; // state to be used for interpolation from lastFrame to nextFrame
		
		// Since nextFrame.flags.crashing indicates whether the frame ends in crash, 
		// we need to set velocity to zero even when timeSinceStart stops increasing.
		bool endsInCrash = this.lastFrame.flags.crashing && !this.nextFrame.flags.crashing;
		// Past the last frame both references hold that frame, so this branch freezes the pose and
		// zeroes the velocities.
		bool stopped = this.nextFrame.timeSinceStart == this.lastFrame.timeSinceStart;
		if (endsInCrash || stopped)
		{
			iPolState = 0.0f;
			this.riderVelocity.Set(0,0);
			this.rearWheel.vel.Set(0,0);
			this.frontWheel.vel.Set(0,0);
			this.nextFrame.rearDust.strength = 0.0f;
			this.nextFrame.frontDust.strength = 0.0f;
			this.nextFrame.rearWheel.angVel = 0.0f;
			this.nextFrame.frontWheel.angVel = 0.0f;
		}
		else
		{
			float dt = this.nextFrame.timeSinceStart - this.lastFrame.timeSinceStart;
			// With lastFrame at 1.0 s, nextFrame at 1.1 s and replayTime at 1.04, iPolState is 0.4
			// and each velocity is the position change divided by 0.1.
			iPolState = (replayTime - this.lastFrame.timeSinceStart) / dt;
			riderVelocity.x = (this.nextFrame.torso.x - this.lastFrame.torso.x) / dt; 
			riderVelocity.y = (this.nextFrame.torso.y - this.lastFrame.torso.y) / dt;
			this.rearWheel.vel.x = (this.nextFrame.rearWheel.x - this.lastFrame.rearWheel.x) / dt;
			this.rearWheel.vel.y = (this.nextFrame.rearWheel.y - this.lastFrame.rearWheel.y) / dt;
			this.frontWheel.vel.x = (this.nextFrame.frontWheel.x - this.lastFrame.frontWheel.x) / dt;
			this.frontWheel.vel.y = (this.nextFrame.frontWheel.y - this.lastFrame.frontWheel.y) / dt;
		}
		this.middleFrame.Interpolate(this.lastFrame, this.nextFrame, iPolState);
		
		// Only the frame and torso are shifted by offset; the wheel positions are copied
		// unshifted.
		this.middleFrame.frame.x += offset.x;
		this.middleFrame.frame.y += offset.y;
		this.middleFrame.torso.x += offset.x;
		this.middleFrame.torso.y += offset.y;
		
		this.bikePos.x = this.middleFrame.frame.x;
		this.bikePos.y = this.middleFrame.frame.y;
		this.riderPos.x = this.middleFrame.torso.x;
		this.riderPos.y = this.middleFrame.torso.y;
		this.rearWheel.pos.x = this.middleFrame.rearWheel.x;
		this.rearWheel.pos.y = this.middleFrame.rearWheel.y;
		this.frontWheel.pos.x = this.middleFrame.frontWheel.x;
		this.frontWheel.pos.y = this.middleFrame.frontWheel.y;
		this.rearWheel.angVel = this.middleFrame.rearWheel.angVel;
		this.frontWheel.angVel = this.middleFrame.frontWheel.angVel;
		this.rearWheel.inContact = this.middleFrame.flags.rearWheelContact;
		this.frontWheel.inContact = this.middleFrame.flags.frontWheelContact;
		this.rearWheel.dustStrength = this.middleFrame.rearDust.strength;
		this.frontWheel.dustStrength = this.middleFrame.frontDust.strength;
		
		while (true)
		{
			// When nextEvent is None nothing is held; otherwise it is the earliest event not yet
			// played.
			if (this.nextEvent.type == ReplayEventType.None)
			{
				if (this.eventsEnum.MoveNext())
				{
					this.nextEvent = this.eventsEnum.Current;
				}
				else
				{
					break;
				}
			}
	
			// Plays every event due by replayTime, in list order, and keeps the first future event
			// for a later call.
			if (this.nextEvent.time <= replayTime)
			{
				if (this.eventPlayer != null)
				{
					this.eventPlayer.PlayEvent(this.nextEvent);
				}
				this.nextEvent = new ReplayEvent(ReplayEventType.None);
			}
			else
			{
				break; // break out of loop
			}
		}
		
		return this.middleFrame;
	}
	
	/// <summary>
	/// lastFrame and nextFrame bracket the current playback time, and middleFrame holds the
	/// interpolated result that LoadFrame returns.
	/// </summary>
	BikePhysFrame lastFrame;
	public BikePhysFrame middleFrame;
	BikePhysFrame nextFrame;

	Vector2 offset;

	/// <summary>
	/// Position in loadBuffer of the next frame to read.
	/// </summary>
	uint loadBufferReadIndex;
    BikePhysFrame[] loadBuffer;

	bool fileOpen;

	Header theHeader = new Header();
	
	public Vector2 bikePos;
	public Vector2 riderPos;
	public Vector2 riderVelocity;
	public Wheel rearWheel;
	public Wheel frontWheel;
	
	ReplayEventList events;
	ReplayEvent nextEvent;
	ReplayEventListEnum eventsEnum;
	public ReplayEventPlayer eventPlayer;

	public BikeSkin skin;
}
