/*
 * Groups the audio streams of one type under a persistent GameObject that hosts their
 * AudioSources, and keeps a queue of idle streams for reuse. The group volume and mute are stored
 * in PlayerPrefs under keys suffixed with the group name. Streams subscribe to its events while
 * they play. StopSound, IsSoundPlaying, Release, Mute and SetVolume all work by raising an event
 * that each subscribed stream answers, with a counter passed by reference to total the answers.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	public sealed class AudioStreamContainer
	{
		/// <summary>
		/// Each subscriber may add to counter, which lets the caller count how many streams matched
		/// the name.
		/// </summary>
		public delegate void CounterCallback(string snd_name,ref int counter);
		public event CounterCallback OnSoundPlayingRequest;
		public event CounterCallback OnStopSound;
		public event System.Action<float> OnGroupVolumeChanged;
		public event System.Action<bool> OnGroupMuted;

		const string settings_volume_pref	= "volume";
		const string settings_muted_pref	= "muted";
		readonly GameObject src_parent;
		public readonly string stream_type_name;
		public readonly AudioGroupSettings group_settings;
		Queue<AudioStream> container = new Queue<AudioStream>();

		float volume;
		bool mute;
		bool solo_playing;

		public AudioStreamContainer(AudioGroupSettings group_settings, string name)
		{
			this.stream_type_name = name;
			this.group_settings = group_settings;
			this.solo_playing = group_settings.isSoloGroup;

			// Without saved settings the group starts at full volume and unmuted.
			this.volume	= PlayerPrefs.GetFloat	(settings_volume_pref + name, 1f);
			this.mute	= (PlayerPrefs.GetInt	(settings_muted_pref + name, 0) == 1);

			src_parent = new GameObject("[" + name + "] AudioSources");
			GameObject.DontDestroyOnLoad(src_parent);
		}


	//core

		public AudioStream CreateStream()
		{
			AudioControllerBase.LogMessage("Creating new stream on group " + stream_type_name);

			AudioSource new_source = src_parent.AddComponent<AudioSource>();
			AudioStream stream = new AudioStream(new_source);
			return stream;
		}

		internal void EnqueueStream(AudioStream stream)
		{
			container.Enqueue(stream);
		}

		AudioStream DequeueStream()
		{
			AudioStream audio_stream = null;

			if (container.Count > 0)
			{
				audio_stream = container.Dequeue();
			}

			return audio_stream;
		}

		public Dictionary<string, float> GetPlayingNames()
		{
			AudioSource[] sources = src_parent.GetComponents<AudioSource>();
			Dictionary<string, float> result = new Dictionary<string, float>();

			for (int i = 0; i < sources.Length; i++)
			{
				if( sources[i].isPlaying )
				{
					// Dividing by the group multiplier recovers each stream's own volume: with a
					// group volume of 0.5 and a source volume of 0.4, the entry is 0.8. Clips with
					// the same name keep the last value.
					result[sources[i].clip.name] = sources[i].volume / VolumeMultiplierForStreams();
				}
			}
			return result;
		}

		internal AudioStream GetStream()
		{
			AudioStream audio_stream = this.DequeueStream();

			// create AudioStream if needed
			if (!audio_stream)
			{
				// A dequeued stream whose source was destroyed is dropped. The method retries
				// while the queue has entries and creates a new stream once the queue is empty.
				if (container.Count == 0)
				{
					audio_stream = this.CreateStream();
				}
				else
				{
					audio_stream = this.GetStream();
				}
			}

			return audio_stream;
		}

		public int StopSound(string snd_name)
		{
			AudioControllerBase.LogMessage("StopSound " + snd_name);

			int counter = 0;
			// A null or empty name stops nothing and returns 0; Release is what stops every
			// stream.
			if (!string.IsNullOrEmpty(snd_name))
			{
				if (OnStopSound != null)
				{
					OnStopSound(snd_name, ref counter);
				}
			}

			return counter;
		}


	//info
		
		public bool IsSoundPlaying(string snd_name)
		{
			int num_playing = 0;

			if (OnSoundPlayingRequest != null)
			{
				OnSoundPlayingRequest(snd_name, ref num_playing);
			}

			return num_playing > 0;
		}

		public bool IsSoundPlayingAny()
		{
			int num_playing = 0;

			if (OnSoundPlayingRequest != null)
			{
				OnSoundPlayingRequest(null, ref num_playing);
			}

			return num_playing > 0;
		}

		public void Release()
		{
			int counter = 0;
			if (OnStopSound != null)
			{
				OnStopSound.Invoke(null, ref counter);
			}
		}

		public void Mute(bool muted, bool save_settings = false)
		{
			mute = muted;

			if (save_settings)
			{
				PlayerPrefs.SetInt(settings_muted_pref + stream_type_name, muted ? 1 : 0);
				NextFrameCall.SavePrefs();
			}

			if (OnGroupMuted!=null)
			{
				OnGroupMuted(muted);
			}
		}

		public bool IsMusicLike()
		{
			return group_settings.isMusicLike;
		}

		public bool IsMuted()
		{
			return mute;
		}

		public float Volume
		{
			get
			{
				return volume;
			}

			set
			{
				// This setter never saves the value to PlayerPrefs.
				SetVolume(value);
			}
		}

		public void SetVolume(float volume, bool save_settings = false)
		{
			if (save_settings)
			{
				PlayerPrefs.SetFloat(settings_volume_pref + stream_type_name, volume);
				NextFrameCall.SavePrefs();
			}

			if (OnGroupVolumeChanged!=null)
			{
				// Streams receive the volume already multiplied by the group's volume_multiplier.
				OnGroupVolumeChanged(volume * group_settings.volume_multiplier);
			}
			this.volume = volume;
		}


		public float VolumeMultiplierForStreams()
		{
			return volume * group_settings.volume_multiplier;
		}

		public bool Solo
		{
			get { return solo_playing; }
			set { solo_playing = value; }
		}
	}
}
