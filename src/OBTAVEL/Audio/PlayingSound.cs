using UnityEngine;
using System;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	/// <summary>
	/// Handle returned to callers. It becomes inert when its stream completes, so a reused pooled
	/// stream is never touched through a stale handle.
	/// </summary>
	public sealed class PlayingSound : IDisposable
	{
		#pragma warning disable 414
		const string log_prefix = "AudioController: ";
		#pragma warning restore 414
		AudioStream stream;
		float audio_length;
		bool isPlaying;
		public bool allowWarnings = true;

		internal PlayingSound()
		{
			isPlaying = false;
			allowWarnings = false;
		}

		internal PlayingSound(AudioStream stream, float audio_length)
		{
			// If the stream is not playing, the handle stays inactive and reads as finished.
			if (stream.IsPlaying())
			{
				this.stream = stream;
				this.audio_length = audio_length;
				isPlaying = true;
				this.stream.OnComplete += Dispose;
			}
		}

	//info

		public bool IsPlaying()
		{
			return isPlaying;
		}

		public bool IsSequence()
		{
			return isPlaying && stream.IsSequence();
		}

		public bool IsPaused()
		{
			return CheckAllow() && stream.IsPaused();
		}

		public float Volume()
		{
			if (!CheckAllow())
			{
				return 1f;
			}

			return stream.volume;
		}

		public bool Mute()
		{
			return CheckAllow() && stream.mute;
		}

		public bool Loop()
		{
			return CheckAllow() && stream.loop;
		}

		public bool IgnoreListenerPause()
		{
			return CheckAllow() && stream.ignoreListenerPause;
		}

		public AudioClip Clip()
		{
			if (isPlaying)
			{
				return stream.GetClip();
			}

			return null;
		}

		public float Length()
		{
			return audio_length;
		}

		public float TimeLeft()
		{
			if (CheckAllow())
			{
				if (IsSequence())
				{
					// A sequence reports the length given at creation rather than the time
					// remaining.
					return audio_length;
				}

				return stream.timeLeft;
			}

			return 0f;
		}

		public float Time()
		{
			if (CheckAllow())
			{
				return stream.time;
			}

			return 0f;
		}


	//data access

		/// <summary>
		/// Gets the stream.
		/// Warning: it is a very bad idea to store link to AudioStream, it can be taken from container object pool and thats a big mess.
		/// </summary>
		/// <returns><c>null</c>, if stream is not playing.</returns>
		[Obsolete("It is not safe to store a link to AudioStream. Better buffer PlayingSound container.")]
		public AudioStream GetStream()
		{
			if (!isPlaying)
			{
				return null;
			}

			return stream;
		}

		/// <summary>
		/// Gets the stream.
		/// Warning: it is a very bad idea to store link to AudioStream, it can be taken from container object pool and thats a big mess.
		/// </summary>
		/// <returns><c>null</c>, if stream is not playing.</returns>
		[Obsolete("It is not safe to store a link to AudioStream. Better buffer PlayingSound container.")]
		public PlayingSound GetStream(out AudioStream result)
		{
			result = GetStream();
			return this;
		}


	//settings

		public PlayingSound Volume(float volume)
		{
			// Negative values reset to full volume instead of being clamped to zero.
			if (volume < 0f)
			{
				volume = 1f;
			}

			if (CheckAllow())
			{
				stream.volume = volume;
			}

			return this;
		}

		public PlayingSound Loop(bool loop)
		{
			if (CheckAllow())
			{
				stream.loop = loop;
			}

			return this;
		}

		public PlayingSound Mute(bool mute)
		{
			if (CheckAllow())
			{
				stream.mute = mute;
			}

			return this;
		}

		public PlayingSound Pitch(float pitch)
		{
			if (CheckAllow())
			{
				stream.pitch = pitch;
			}

			return this;
		}
	
		public PlayingSound OnComplete(Action complete_action)
		{
			if (CheckAllow())
			{
				stream.OnComplete += complete_action;
			}
			else
			if (complete_action != null)
			{
				// The sound is already over, so the action runs immediately rather than being
				// lost.
				complete_action();
			}

			return this;
		}

		public PlayingSound MixerGroup(AudioMixerGroup mixer_group)
		{
			if (CheckAllow())
			{
				stream.outputMixerGroup = mixer_group;
			}

			return this;
		}

		public PlayingSound Time(float time)
		{
			if (CheckAllow())
			{
				stream.time = time;
			}

			return this;
		}

		public WaitForEndAudio Wait()
		{
			if (isPlaying)
			{
				return new WaitForEndAudio(stream);
			}

			// A null result makes a coroutine yield continue on the next frame.
			return null;
		}


	//control

		public PlayingSound Stop()
		{
			if (isPlaying)
			{
				stream.Stop();
			}
			return this;
		}

		public PlayingSound Stop(float fade_duration)
		{
			if (isPlaying)
			{
				stream.Stop(fade_duration);
			}
			return this;
		}

		public PlayingSound Pause(bool paused)
		{
			if (CheckAllow())
			{
				stream.Pause(paused);
			}
			return this;
		}
	

	//misc

		/// <summary>
		/// This operator is backwards compatible with original AudioController
		/// </summary>
		/// <returns>The seconds left.</returns>
		/// <param name="handler">Handler.</param>
		public static implicit operator float(PlayingSound handler)
		{
			// This throws when the handle is null.
			return handler.TimeLeft();
		}

		public void Dispose()
		{
			if (stream!=null)
			{
				stream.OnComplete -= Dispose;
			}

			isPlaying = false;
			stream = null;
		}

		bool CheckAllow()
		{
			if (isPlaying)
			{
				return true;
			}

			if (Debug.isDebugBuild && allowWarnings)
			{
				Debug.LogWarning("AudioController: Can not access the stream because it is already completed!");
			}

			return false;
		}
	}
}
