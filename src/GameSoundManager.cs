using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the audio listener and the audio sources for bike, ambient, start gate, menu and
/// end-of-race sounds, and survives scene loads.
/// </summary>
public class GameSoundManager : MonoSingleton<GameSoundManager> {

	public BikeSound bikeSound;
	
	/// <summary>
	/// declare our sound effects
	/// </summary>
	private AudioSource backgroundAmbient;
	private string backgroundAmbientFile;
	private Sound backgroundAmbientId;
	private float backgroundAmbientDefaultGain = 0.7f;

	// used for a fade in at the start, makes the first frames of the race smooth
	// used along with set: master volume = 0.2f
	private float backgroundAmbientStartGain = 0f;
	private bool backgroundAmbientStartFadeDone = false;
	private float backgroundAmbientStartFade = 0f;

	private bool playedEndRace = false;
	
	private AudioSource startGate;
	private Sound startGateId;

	private AudioSource menuWhoosh;
	private Sound menuWhooshId;

	private AudioSource menuClick;
	private Sound menuClickId;

	private Sound menuBuyId;

	private AudioSource endRace;
	public Sound raceWonId;
	public Sound raceLostId;

	public bool muteRaceSounds = false;
	
	/// <summary>
	/// list of asynchronously loaded sound
	/// </summary>
	private List<Sound> asyncLoadedSounds = new List<Sound>();

	public float masterVolume {get; private set;}
	
	protected override void Init()
	{
		// initialize some of our members here
		AudioListener audioListener = gameObject.AddComponent<AudioListener>();
		audioListener.enabled = true;

		bikeSound = new BikeSound(this);

		backgroundAmbient = gameObject.AddComponent<AudioSource>();
		
		startGate = gameObject.AddComponent<AudioSource>();

		endRace = gameObject.AddComponent<AudioSource>();
		
		menuWhoosh = gameObject.AddComponent<AudioSource>();
		this.PreloadEffect("menu_whoosh", ref menuWhooshId);

		menuClick = gameObject.AddComponent<AudioSource>();
		this.PreloadEffect("menu_click", ref menuClickId);

		this.PreloadEffect("menu_buy", ref menuBuyId);

		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Finishes WWW sound loads: stores the clip, runs the callback and removes the entry.
	/// </summary>
	private void UpdateDownloads()
	{
		for (int i = 0; i < asyncLoadedSounds.Count; i++)
		{
			bool done = asyncLoadedSounds[i].downloadWWW.isDone;
			bool error = !string.IsNullOrEmpty(asyncLoadedSounds[i].downloadWWW.error);
			if (done || error)
			{
				if (done)
				{
					asyncLoadedSounds[i].clip = asyncLoadedSounds[i].downloadWWW.GetAudioClip(false);

					if (asyncLoadedSounds[i].downloadComplete != null) 
						asyncLoadedSounds[i].downloadComplete(asyncLoadedSounds[i]);
				}

				if (error)
				{
					Debug.LogError(asyncLoadedSounds[i].downloadWWW.error);
				}
				asyncLoadedSounds[i].downloadWWW = null;

				// remove from list if done or error
				asyncLoadedSounds[i--] = asyncLoadedSounds.Last();
				asyncLoadedSounds.RemoveAt(asyncLoadedSounds.Count - 1);
			}
		}
	}

	public void StartRace()
	{
		playedEndRace = false;

		// fade in an ambient sound at the start of a race
		backgroundAmbientStartGain = 0f;
		backgroundAmbientStartFadeDone = false;
		backgroundAmbientStartFade = 0f;
	}

	public void SetupRaceSounds(MutableDictionary environmentInfo, ReplayRecorder bikeRecorder)
	{
		// disable ambient sound if it's distracting
		bool enableBackgroundAmbient = true;
		
		enableBackgroundAmbient = DebugSettings.instance.ambientBackgroundSound;

		bikeSound.Setup(bikeRecorder);

		// kick off all the sounds we'll use for the track we're at
		// async asset load ambient sound
		string ambientSound = environmentInfo["ambientSound"];
		string file = string.Format("amb_{0}", ambientSound);
		// Reloads only when the environment's ambient name changes; a same-name track keeps the
		// playing clip.
		if (file.CompareTo(backgroundAmbientFile) != 0)
		{
			// hot-swap the background ambient sound
			if (backgroundAmbientFile != null)
			{
				backgroundAmbientFile = null;
			}
			backgroundAmbientFile = file;
			this.PreloadEffect(backgroundAmbientFile, ref backgroundAmbientId, (Sound obj) =>
				{
					backgroundAmbient.clip = obj.clip;
					backgroundAmbient.loop = true;
					backgroundAmbient.volume = 0f;
					masterVolume = 0.2f;
					if(enableBackgroundAmbient) backgroundAmbient.Play();
				});
			
			// Placeholder with no clip, so Update can read backgroundAmbientId.clip without a null
			// check.
			if (backgroundAmbientId == null)
			{
				UnityEngine.Debug.LogError(string.Format("ambient sound ({0}) does not exist", backgroundAmbientFile));
				backgroundAmbientId = new Sound();
			}
		}

		this.PreloadEffect("start_gate", ref startGateId);
		
		this.PreloadEffect("lose", ref raceLostId);
		this.PreloadEffect("win", ref raceWonId);
	}

	public void PlayOpenStartGate()
	{
		this.PlayEffect(startGate, startGateId, 1, 0, 1f);
	}

	public void PlayMenuWoosh()
	{
		this.PlayEffect(menuWhoosh, menuWhooshId, 1f, 0, DebugSettings.instance.menuWhooshVolume);
	}

	public void PlayMenuBuy()
	{
		// Shares menuWhoosh's source, so a buy sound cuts off a whoosh that is still playing.
		this.PlayEffect(menuWhoosh, menuBuyId, 1f, 0, 1f);
	}

	public void PlayMenuClick()
	{
		if (!SystemSound.PlayClick())
		{
			this.PlayEffect(menuClick, menuClickId, 1f, 0, DebugSettings.instance.menuClickVolume);
		}
	}

	public void PlayRaceLost()
	{
		// playedEndRace allows only one win or lose sound per race, until StartRace clears it.
		if (playedEndRace == false)
		{
			playedEndRace = true;

			this.PlayEffect(endRace, raceLostId, 1f, 0, 1);
		}
	}
	
	public void PlayRaceWon()
	{
		if (playedEndRace == false)
		{
			playedEndRace = true;

			this.PlayEffect(endRace, raceWonId, 1f, 0, 1);
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;

		this.UpdateDownloads();

		// if the loading screen is still visible, we don't want to play
		// any sound.  the game doesn't actually play until we hit the start
		// gate, if we hear sound during load, it will be pretty crummy
		if (MonoSingleton<GameSystem>.hasInstance && 
		    MonoSingleton<GameSystem>.instance.isLevelLoaded && 
		    backgroundAmbient.clip == null && 
		    backgroundAmbientId.clip != null)
		{
			backgroundAmbient.clip = backgroundAmbientId.clip;
		}
		if (backgroundAmbient != null)
		{
			backgroundAmbient.mute = !Config.instance.enableSound || muteRaceSounds;
		}

		// force the sounds to update here
		// optimizing all the sounds to update in one place 
		if (bikeSound != null)
		{
			bikeSound.UpdateSounds();
		}

		if (!backgroundAmbientStartFadeDone)
		{
			// fade in the ambient sound over one second
			// masks the numerous sound effects that happen at the
			// beginning of the race
			float defaultGain = backgroundAmbientDefaultGain;
			backgroundAmbientStartFade += dt;
			float gainLevel;
			// Fades gain linearly from 0 to 0.7 over one second; at 0.5 s the gain is 0.35.
			if (backgroundAmbientStartFade < 1f)
			{
				float t = backgroundAmbientStartFade / 1f; // normalized t
				gainLevel = Mathf.Lerp(backgroundAmbientStartGain, defaultGain, t);
			}
			else
			{
				backgroundAmbientStartFadeDone = true;
				gainLevel = defaultGain;
			}
			masterVolume = gainLevel;
			if (backgroundAmbient)
				backgroundAmbient.volume = gainLevel * DebugSettings.instance.ambientBackgroundVolume;
		}
	}
	
	/// <summary>
	/// Plays the loose .wav from app content if it exists, loading it through WWW and finishing in
	/// UpdateDownloads. Otherwise loads from Resources, and the callback runs at once. If both are
	/// missing, sound is left unchanged.
	/// </summary>
	public void PreloadEffect(string name, ref Sound sound, Action<Sound> callbackOnLoad = null)
	{
		// The name check never passes here because sound.name is never set.
		if (sound != null && sound.clip != null && name.Equals(sound.name)) return; // already loaded

		string resourceName = string.Format("Sounds/{0}", name);
		string resourcePath = System.IO.Path.Combine(Paths.AppContentDataUri.ToString(), resourceName + ".wav");
		string localPath = System.IO.Path.Combine(Paths.AppContentDataPath, resourceName + ".wav");
		bool localFileMissing = !System.IO.File.Exists(localPath);
		if (localFileMissing)
		{
			AudioClip clip = Resources.Load(resourceName) as AudioClip;
			if (clip != null)
			{
				sound = new Sound();
				sound.clip = clip;
				sound.downloadComplete = callbackOnLoad;
				if (sound.downloadComplete != null) sound.downloadComplete(sound);
			} 
			else
				return;
		}
		else
		{
			sound = new Sound();
			sound.downloadComplete = callbackOnLoad;
			sound.downloadWWW = new WWW(resourcePath);	
			asyncLoadedSounds.Add(sound);
		}
	}


	public void PlayEffect(AudioSource source, Sound sound, float pitch, float pan, float gain)
	{
		// With sound disabled, nothing is set on the source.
		if (!Config.instance.enableSound) return;
		source.clip = sound.clip;
		source.pitch = pitch;
		source.pan = pan;
		source.volume = gain;
		source.Play();
	}

	[Serializable]
	public class Sound
	{
		public AudioClip clip;
		public string name;
		public WWW downloadWWW;
		public System.Action<Sound> downloadComplete;
	}

}
