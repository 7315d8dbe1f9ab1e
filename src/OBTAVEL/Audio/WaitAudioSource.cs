/*
 * Coroutine yield instructions: one waits for an AudioStream's OnComplete, the other for an
 * AudioSource to stop with its position back at zero.
 */
using UnityEngine;
using System.Collections;


namespace OBTAVEL.Audio
{
	public class WaitForEndAudio : IEnumerator
	{
		protected bool isPlaying;

		public object Current { get { return null; } }

		public WaitForEndAudio(AudioStream stream)
		{
			if (stream!=null)
			{
				// A stream that is not playing leaves isPlaying false, so the wait ends at once.
				if (stream.IsPlaying())
				{
					isPlaying = true;
					stream.OnComplete += OnStopStream;
				}
			}
		}

		protected void OnStopStream()
		{
			isPlaying = false;
		}

		public bool MoveNext()
		{
			return isPlaying;
		}

		public void Reset()
		{
		}
	}

	public class WaitForEndAudioSource : IEnumerator
	{
		readonly AudioSource source;

		public object Current { get { return null; } }

		public WaitForEndAudioSource(AudioSource source)
		{
			this.source = source;
		}

		public bool MoveNext()
		{
			return (source.isPlaying || source.timeSamples != 0);
		}

		public void Reset()
		{
		}
	}
}
