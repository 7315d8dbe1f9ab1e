/*
 * Timeline clip asset and behaviour that drive AudioHandler playback. Subclasses fill the
 * behaviour's handler with clips and a duration before calling the base CreatePlayable, which
 * returns Playable.Null when no clips are set. The behaviour starts the handler when Timeline
 * playback reaches the clip and stops it on pause, then allows a restart. Each frame it scales the
 * volume by the clip's blend weight.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace OBTAVEL.Playables
{
    [Serializable]
    public abstract class AudioPlayAsset : PlayableAsset, ITimelineClipAsset
    {
        public AudioPlayBehaviour audio = new AudioPlayBehaviour();
        /// <summary>
        /// Set by subclasses in CreatePlayable; duration reports it only while the handler has
        /// clips.
        /// </summary>
        protected double total_duration = 0;

        public ClipCaps clipCaps
        {
            get
            {
                ClipCaps clip_caps = ClipCaps.Blending | ClipCaps.ClipIn | ClipCaps.SpeedMultiplier;

                // Looping is offered only when the handler's loop flag is on.
                if (audio.stream.Loop()) clip_caps |= ClipCaps.Looping;

                return clip_caps;
            }
        }

        public override double duration
        {
            get
            {
                return (audio.stream.audio_clips == null) ? base.duration : total_duration;
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Graphs on unscaled game time mark the sound to ignore pause; this is reapplied each
            // time a playable is created.
            audio.stream.IgnorePause(graph.GetTimeUpdateMode() == DirectorUpdateMode.UnscaledGameTime);

            if (audio.stream.audio_clips == null) return Playable.Null;

            return ScriptPlayable<AudioPlayBehaviour>.Create(graph, audio);
        }

        /// <summary>
        /// Length in seconds from sample count: 88200 samples at 44100 Hz gives 2.0.
        /// </summary>
        public static double CalculateDuration(AudioClip clip)
        {
            return (double)clip.samples / clip.frequency;
        }

        /// <summary>
        /// Pitch that fits the clip into required_duration: a 2 s clip into 2.5 s gives 0.8.
        /// </summary>
        public static double CalculatePitch(AudioClip clip, double required_duration)
        {
            return (double)clip.samples / clip.frequency / required_duration;
        }
    }

    [Serializable]
    public class AudioPlayBehaviour : IPlayableBehaviour, System.ICloneable
    {
        OBTAVEL.Audio.PlayingSound playing;

        public OBTAVEL.Audio.AudioHandler stream = new OBTAVEL.Audio.AudioHandler();

        public void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // Only real playback starts sound; editor evaluation such as scrubbing does not.
            if (info.evaluationType == FrameData.EvaluationType.Playback) 
            {
                OBTAVEL.Audio.AudioControllerBase.LogMessage("Time line OnBehaviourPlay " + stream.audio_clips[0].name);

                stream.managed_call_stop = false;

                playing = stream.Start();
                playing.allowWarnings = false;
            }
        }

        public void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (info.evaluationType == FrameData.EvaluationType.Playback && playing != null)
            {
                OBTAVEL.Audio.AudioControllerBase.LogMessage("Time line OnBehaviourPause " + stream.audio_clips[0].name);

                playing.Stop();
                playing = null;
                // Clears the handler's started state so the next OnBehaviourPlay can start it
                // again.
                stream.AllowRestart();
            }
        }

        public void ProcessFrame(Playable playable, FrameData info, object playerData) { }

        public void PrepareFrame(Playable playable, FrameData info)
        { 
            // Volume follows the blend weight: weight 0.5 with a stored volume of 0.8 gives 0.4; a
            // stored volume of 0 skips this.
            if (info.evaluationType == FrameData.EvaluationType.Playback && stream.volume > 0 && playing != null)
            {
                playing.Volume(info.weight * stream.volume);
            }
        }

        /// <summary>
        /// The shallow copy shares the same AudioHandler instance with the original.
        /// </summary>
        public object Clone()
        {
            return base.MemberwiseClone();
        }


        public void OnGraphStart(Playable playable) { }
        public void OnGraphStop(Playable playable) { }
        public void OnPlayableCreate(Playable playable) { }
        public void OnPlayableDestroy(Playable playable) { }
    }
}
