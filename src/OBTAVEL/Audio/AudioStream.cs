/*
 * Wraps one pooled AudioSource so it can play a single clip or a timed sequence of clips, and
 * makes it follow the volume, mute and stop requests of the group container it is subscribed to.
 * Play subscribes the stream to a container's events, applies the handler's settings and starts
 * playback. When the audio ends, either the sound stop monitor or the sequence coroutine calls
 * Stop. Stop cancels the coroutines and unsubscribes, which puts the stream back into the
 * container's queue, then clears the clip and fires OnComplete. The effective volume and mute
 * combine the stream's own values with those of its container.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	public sealed class AudioStream
	{
		AudioSource src;
		AudioStreamContainer container;
		bool paused;
		/// <summary>
		/// busy is true from Play until Stop, and IsPlaying reports it, so a paused stream still
		/// counts as playing.
		/// </summary>
		bool busy;
		/// <summary>
		/// The stream's own volume before the container multiplier is applied; it is kept so that
		/// group volume changes can recompute src.volume.
		/// </summary>
		float volume_self = 1f;
		#pragma warning disable 414
		bool mute_self;
		#pragma warning restore 414
		/// <summary>
		/// Coroutine that calls Stop once a non-looping single clip ends; it is null when not
		/// running.
		/// </summary>
		Coroutine sound_stop_monitor;
		Coroutine sequence_playing;
		Coroutine smooth_voume_change_action;

		public event Action OnComplete;

		//constructor
		public AudioStream(AudioSource src)
		{
			if (src)
			{
				this.src = src;
				this.src.playOnAwake = false;
				return;
			}

			throw new ArgumentNullException("AudioStream is created with null AudioSource");
		}


	//core

		internal void Play(AudioClip clip, Action on_stop_callback, AudioStreamContainer container, AudioHandler handler)
		{
			if (!clip)
			{
				LogMessage("Play is called null AudioClip", true);
				return;
			}

			if (!src)
			{
				LogMessage("Play is called on null AudioSource", true);
				return;
			}

			LogMessage("Playing " + clip.name);

			// Assignment replaces any callbacks attached earlier instead of adding to them.
			OnComplete = on_stop_callback;

			src.pitch = handler.pitch;
			src.outputAudioMixerGroup = handler.mixer_group;
			src.ignoreListenerPause = handler.ignore_pause;
			src.mute = container.IsMuted();

			src.loop = handler.Loop();
			mute_self = false;

			busy = true;
			src.clip = clip;
			if (handler.start_time > 0f)
			{
				// The start time wraps around the clip length, so a start of 5 s on a 3 s clip
				// begins at 2 s.
				src.time = handler.start_time % clip.length;
			}
			else
			{
				src.time = 0f;
			}

			// Subscribing before the volume is set lets the setter see the new container and apply
			// its multiplier.
			Subscribe(container);

			volume = handler.volume;
			src.Play();
			// Looping clips never end on their own, and without managed_call_stop the stream stays
			// busy after the clip finishes until Stop is called.
			if (!handler.Loop() && handler.managed_call_stop)
			{
				StartSoundStopMonitor();
			}
		}

		internal void Play(AudioClip[] clips, Action on_stop_callback, AudioStreamContainer container, AudioHandler handler)
		{
			if (clips == null || clips.Length == 0)
			{
				LogMessage("Play is called null AudioClip", true);
				return;
			}

			if (!src)
			{
				LogMessage("Play is called on null AudioSource", true);
				return;
			}

			if (OBTAVELSettings.settings.audio_controller_debug)
			{
				LogMessage("Playing sequence " + Utils.ConvertToString(clips));
			}

			OnComplete = on_stop_callback;

			src.ignoreListenerPause = handler.ignore_pause;
			src.outputAudioMixerGroup = handler.mixer_group;
			src.pitch = handler.pitch;
			src.mute = container.IsMuted();
			src.loop = false;
			src.time = 0f;

			busy = true;
			mute_self = false;

			Subscribe(container);

			volume = handler.volume;
			// Playback starts inside the coroutine, and its handle marks the stream as a sequence
			// until Stop clears it.
			sequence_playing = CoroutineHandler.Start(PlaySequence(clips, handler.intervals));
		}

		IEnumerator PlaySequence(AudioClip[] clips, float[] intervals)
		{
			int clipsCount = clips.Length;
	
			for (int i = 0; i < clipsCount; i++)
			{
				if (clips[i])
				{
					// A positive interval i is waited before clip i, and a missing interval means
					// no pause. Null clips are skipped together with their interval.
					if (intervals != null && intervals.Length > i && intervals[i] > 0) yield return new WaitForSeconds(intervals[i]);
					src.clip = clips[i];
					src.Play();

					yield return new WaitForEndAudioSource(src);
				}
			}

			// Stop after the last clip fires OnComplete and returns the stream to its container.
			Stop();
		}


	//settings

		public bool ignoreListenerPause { get { return src.ignoreListenerPause; } }

		public float timeLeft
		{
			get
			{
				if (!busy)
				{
					return 0f;
				}

				// The part of the clip after src.time, divided by pitch. For example, a 4 s clip at
				// pitch 2 with time 1 gives 1.5 s.
				return (src.clip.length - src.time) / src.pitch;	//timeleft in sec
			}
		}

		/// <summary>
		/// Is affected by AudioStreamContainer
		/// </summary>
		/// <value>The volume.</value>
		public float volume
		{
			get
			{
				return volume_self;
			}

			set
			{
				volume_self = value;

				if(container==null)
				{
					src.volume = volume_self;
				}
				else
				{
					src.volume = container.VolumeMultiplierForStreams() * volume_self;
				}
			}
		}

		public float pitch
		{
			get
			{
				return src.pitch;
			}

			set
			{
				src.pitch = value;
			}
		}

		public bool loop
		{
			get
			{
				return src.loop;
			}

			set
			{
				// While a sequence plays, the loop setting is ignored because the coroutine
				// switches clips itself. For a single clip, turning loop on removes the stop
				// monitor and turning it off restarts it.
				if (IsPlaying())
				{
					if (!IsSequence())
					{
						src.loop = value;

						if (src.loop)
						{
							KillSoundStopMonitor();	//dont want it making things
						}
						else
						{
							ResumeSoundStopMonitor();
						}
					}
				}
				else
				{
					src.loop = value;
				}
			}
		}

		public bool mute
		{
			get
			{
				return src.mute;
			}

			set
			{
				mute_self = value;

				if (container!=null)
				{
					// The source is muted if either the stream itself or its group is muted.
					src.mute = (mute_self || container.IsMuted());
				}
				else
				{
					src.mute = mute_self;
				}
			}
		}

		public AudioMixerGroup outputMixerGroup
		{
			get
			{
				return src.outputAudioMixerGroup;
			}

			set
			{
				src.outputAudioMixerGroup = value;
			}
		}

		public float time
		{
			get
			{
				return src.time;
			}

			set
			{
				src.time = value;
			}
		}


	//info

		public bool IsSequence()
		{
			return sequence_playing != null;
		}

		public bool IsPlaying()
		{
			return busy;
		}

		public bool IsPlaying(string snd_name)
		{
			return GetClipName().Equals(snd_name);
		}

		void IsPlaying(string snd_name, ref int counter)
		{
			if (IsPlaying())
			{
				//if specified name, check it
				if (string.IsNullOrEmpty(snd_name) || IsPlaying(snd_name))
				{
					counter++;
				}
			}
		}

		public bool IsPaused()
		{
			return paused;
		}


	//management

		void Subscribe(AudioStreamContainer container)
		{
			// Unsubscribe first detaches the stream from any previous container and queues it
			// there, so one stream never listens to two containers.
			Unsubscribe();
			if (OBTAVELSettings.settings.audio_controller_debug)
			{
				LogMessage("Subscribe stream " + GetName() + " [" + GetClipName() + "]");
			}

			this.container = container;
			container.OnStopSound			+= this.StopByName;
			container.OnGroupVolumeChanged	+= this.OnGroupVolumeChanged;
			container.OnGroupMuted			+= this.OnGroupMuted;
			container.OnSoundPlayingRequest	+= this.IsPlaying;
		}

		void Unsubscribe()
		{
			if (container!=null)
			{
				if (OBTAVELSettings.settings.audio_controller_debug)
				{
					LogMessage("Unsubscripted stream " + GetName() + " [" + GetClipName() + "]");
				}

				container.OnStopSound			-= this.StopByName;
				container.OnGroupVolumeChanged	-= this.OnGroupVolumeChanged;
				container.OnGroupMuted			-= this.OnGroupMuted;
				container.OnSoundPlayingRequest	-= this.IsPlaying;
				// Detaching puts the stream back into the pool, so after a Stop the next GetStream
				// call can hand it out.
				container.EnqueueStream(this);
				container = null;
			}
		}

		void KillSoundStopMonitor()
		{
			CoroutineHandler.Stop(sound_stop_monitor);
			sound_stop_monitor = null;
		}

		void ResumeSoundStopMonitor()
		{
			if (!IsSequence())
			{
				if (IsPlaying())
				{
					if (!src.loop && src.clip != null)
					{
						StartSoundStopMonitor();
					}
				}
			}
		}

		void StartSoundStopMonitor()
		{
			if (sound_stop_monitor == null)
			{
				// WaitForEndAudioSource finishes when the source has stopped with its position
				// back at zero, and Stop then runs.
				sound_stop_monitor = CoroutineHandler.Start(new WaitForEndAudioSource(src), Stop, false, false);
			}
		}


	//callbacks

		void OnGroupVolumeChanged(float newGroupVolume)
		{
			// newGroupVolume already includes the group's volume_multiplier, matching
			// VolumeMultiplierForStreams.
			src.volume = volume_self * newGroupVolume;
		}

		void OnGroupMuted(bool mute)
		{
			// A stream muted on its own stays muted when its group is unmuted.
			if (!mute_self)
			{
				src.mute = mute;
			}
		}


	//soung stop

		public void Stop(float fade_duration)
		{
			if (fade_duration <= 0f)
			{
				this.Stop();
				return;
			}

			// A fade starts only for looping sounds or when it would end before the clip does;
			// otherwise this call leaves the stream as it is.
			if (loop || fade_duration < timeLeft)
			{
				smooth_voume_change_action = CoroutineHandler.Start(SmoothVolumeAction(fade_duration, 0f, Stop));
			}
		}

		public void Stop()
		{
			if (src)
			{
				if (busy)
				{
					// The coroutines are stopped first, so neither the fade nor the sequence calls
					// Stop again on a stream already handed back to the pool.
					CoroutineHandler.Stop(smooth_voume_change_action);
					CoroutineHandler.Stop(sequence_playing);
					smooth_voume_change_action = null;
					sequence_playing = null;

					Unsubscribe();
					KillSoundStopMonitor();

					LogMessage("Stop for sound " + "'" + GetClipName() + "' is called");
					busy = false;
					paused = false;

					src.Stop();
					src.clip = null;

					// OnComplete is cleared before it is invoked, so a sound that a handler
					// starts on this pooled stream keeps its own callback.
					Action on_complete = OnComplete;
					OnComplete = null;
					if (on_complete != null)
					{
						on_complete();
					}
				}
			}
			else
			{
				LogMessage("Stop is called on null AudioSource");
			}
		}

		void StopByName(string snd_name, ref int counter)
		{
			// A null or empty name stops every stream of the container; otherwise the clip name is
			// matched ignoring case. counter counts the streams stopped.
			if (string.IsNullOrEmpty(snd_name) || string.Equals(GetClipName(), snd_name, StringComparison.OrdinalIgnoreCase))
			{
				Stop();
				counter++;
			}
		}


	//pause

		public void Pause(bool pause)
		{
			if (!src)
			{
				LogMessage("Pause is called on null AudioSource",true);
				return;
			}

			if (!busy)
			{
				LogMessage("Pause is called on non-playing AudioStream",true);
				return;
			}

			// A repeated call with the same value does nothing, so UnPause is only sent to a
			// source that was paused here.
			if (paused != pause)
			{
				paused = pause;

				if (pause)
				{
					src.Pause();
				}
				else
				{
					src.UnPause();
				}
			}
		}


	//misc

		public AudioClip GetClip()
		{
			AudioClip clip = null;

			if (src)
			{
				clip = src.clip;
			}

			return clip;
		}

		public string GetClipName()
		{
			string name = "";
			AudioClip clip = GetClip();
			if (clip)
			{
				name = clip.name;
			}

			return name;
		}

		public string GetName()
		{
			if (src)
			{
				return src.gameObject.name;
			}

			return "AudioStream is broken: source is missing";
		}


	//helpers

		IEnumerator SmoothVolumeAction(float duration, float target, Action callback)
		{
			if (duration > 0f)
			{
				target = Mathf.Clamp01(target);
				// The rate is the distance to the target divided by duration, which gives a linear
				// fade: from volume 0.8 over 2 s it drops 0.4 per second. Unscaled time is used
				// when the source ignores listener pause.
				float multiplier = 1f / duration * Mathf.Abs(src.volume - target);
				
				while (src.volume != target)
				{
					src.volume = Mathf.MoveTowards(src.volume, target, (ignoreListenerPause ? Time.unscaledDeltaTime : Time.deltaTime) * multiplier);
					yield return null;
				}
			}
			else
			{
				src.volume = target;
			}

			if (callback != null)
			{
				callback();
			}

			smooth_voume_change_action = null;
		}

		static void LogMessage(string msg, bool error = false)
		{
			msg = ("AudioStream: " + msg);

			if (error)
			{
				Debug.LogError(msg);
				return;
			}

			if (OBTAVELSettings.settings.audio_controller_debug)
			{
				Debug.Log(msg);
			}
		}

		public static implicit operator bool(AudioStream stream)
		{
			// True only when the stream exists and its AudioSource has not been destroyed;
			// GetStream uses this to skip broken pooled streams.
			return (stream != null && stream.src);
		}
	}
}
