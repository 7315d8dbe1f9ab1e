/*
 * Timeline clip for a directly referenced AudioClip: each CreatePlayable sets the duration from
 * the clip's samples and gives it to the handler, or clears the clips so the base returns
 * Playable.Null.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System;
using System.ComponentModel;

namespace OBTAVEL.Playables
{
    [Serializable, DisplayName (displayName)]
    public class AudioPlayClip : AudioPlayAsset
    {
        const string displayName = "Audio Clip";
        public AudioClip clip;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            if (clip)
            {
                total_duration = CalculateDuration(clip);

                audio.stream.audio_clips = new AudioClip[] { clip };
            }
            else audio.stream.audio_clips = null;

            return base.CreatePlayable(graph, owner);
        }

        public override string ToString()
        {
            return clip ? "Clip: " + clip.name : displayName;
        }
    }
}
