/*
 * Timeline clip that finds its sound by name through LocalizationManager. It can stretch other
 * languages toward a stored standard duration. On the standard language, or before a standard is
 * recorded, the clip's own length at the current pitch becomes the standard. Otherwise pitch is
 * changed to fit that length, within 0.85–1.15.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System;
using System.ComponentModel;

namespace OBTAVEL.Playables
{
    [Serializable, DisplayName (displayName)]
    public class AudioPlayName : AudioPlayAsset
    {
        const string displayName = "Audio In Resources";
        public string clipName;
        public double standard_duration;
        public bool allow_stretching;

        public static AudioClip GetClip(string clipName)
        {
            return LocalizationManager.GetSound(clipName);
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            if (!string.IsNullOrEmpty(clipName))
            {
                AudioClip clip = GetClip(clipName);

                if (clip)
                {
                    SetStretching(clip);

                    audio.stream.audio_clips = new AudioClip[] { clip };

                    return base.CreatePlayable(graph, owner);
                }
            }

            // A missing name or clip clears the clips, so the base returns Playable.Null.
            audio.stream.audio_clips = null;

            return base.CreatePlayable(graph, owner);
        }

        void SetStretching(AudioClip clip)
        {
            if (allow_stretching)
            {
                // A standard_duration under 0.1 counts as not yet recorded.
                if (LocalizationManager.GetLanguage() == OBTAVELSettings.settings.audio_standard_lang || standard_duration < 0.1f)
                {
                    total_duration = CalculateDuration(clip) / Mathf.Abs(audio.stream.pitch);

                    standard_duration = total_duration;
                }
                else
                {
                    // For a 2.4 s clip with a 2.0 s standard, the pitch is 1.2, clamped to 1.15,
                    // so the duration becomes about 2.087 s.
                    float pitch = (float)CalculatePitch(clip, standard_duration);

                    audio.stream.Pitch(Mathf.Clamp(pitch, 0.85f, 1.15f));

                    total_duration = CalculateDuration(clip) / audio.stream.pitch;
                }
            }
            else
            {
                total_duration = CalculateDuration(clip);
            }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(clipName) ? displayName : "Res: " + clipName;
        }
    }
}
