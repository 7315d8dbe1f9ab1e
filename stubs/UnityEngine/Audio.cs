// Stand-in for Unity's audio: AudioClip (silent clips of a length), AudioSource (plays by advancing
// its time each frame), AudioListener and UnityEngine.Audio.AudioMixerGroup. No sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
		public static float volume = 1f;

		static AudioListener()
		{
			Host.OnReset += () => { pause = false; volume = 1f; };
		}
	}

	public class AudioSource : Behaviour
	{
		AudioClip _clip;
		bool playing, paused;

		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public bool ignoreListenerPause;
		public AudioMixerGroup outputAudioMixerGroup;
		public float time;

		// A new clip stops the source and rewinds it.
		public AudioClip clip
		{
			get { return _clip; }
			set { if (value != _clip) Stop(); _clip = value; }
		}

		public bool isPlaying { get { return playing && !paused; } }

		public int timeSamples
		{
			get { return _clip != null ? (int)(time * _clip.frequency) : 0; }
		}

		// Plays from the current time; a source that is already playing starts over.
		public void Play()
		{
			if (_clip == null)
				return;
			if (isPlaying)
				time = 0f;
			playing = true;
			paused = false;
		}

		public void Stop()
		{
			playing = paused = false;
			time = 0f;
		}

		public void Pause()
		{
			if (playing)
				paused = true;
		}

		public void UnPause()
		{
			paused = false;
		}

		void OnEnable()
		{
			if (playOnAwake && !playing)
				Play();
		}

		// Audio runs on real time in Unity, so the unscaled delta is used: sounds that ignore the
		// listener pause still end while the game's time scale is 0.
		void Update()
		{
			if (!isPlaying || _clip == null || (AudioListener.pause && !ignoreListenerPause))
				return;
			time += Time.unscaledDeltaTime * pitch;
			float length = _clip.length;
			if (time < length)
				return;
			if (loop && length > 0f)
				time %= length;
			else
				Stop();
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
	}
}
