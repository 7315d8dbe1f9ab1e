/*
 * Timeline track that accepts only AudioPlayClip and AudioPlayName clips and pushes its settings
 * into each clip's handler. On enable it copies the track's group, duplicate rule and mixer group
 * into every clip's handler, along with that clip's clip-in and time scale, and names the track
 * after the group.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Audio;
using System;
using OBTAVEL.Audio;

namespace OBTAVEL.Playables
{
    [Serializable, TrackClipType(typeof(AudioPlayClip)), TrackClipType(typeof(AudioPlayName))]
    [TrackColor(0.66f, 0.12f, 0.77f)]
    public class AudioPlayTrack : PlayableTrack
    {

        [AudioGroupIndex]
        public int group = 0;
        public AudioMixerGroup mixerGroup;

        public bool allowDuplicate = true;

        public void OnEnable()
        {
            RefreshTrack();
            RefreshName();
        }

        public void RefreshName()
        {
            ResetName();
        }

        public void ResetName()
        {
            base.name = "Play " + AudioGroupSettings.GetDefaultNameGroup(group);
        }

        public void RefreshTrack()
        {
            try
            {
                // One exception is logged and ends the loop, so clips after a failing one are not
                // refreshed.
                if (m_Clips != null)
                {
                    for (int i = 0; i < m_Clips.Count; i++)
                    {
                        RefreshClip(m_Clips[i]);
                    }
                }
            }
            catch (Exception ex) { Debug.LogError(ex); }
        }

        public void RefreshClip(TimelineClip timelineClip)
        {
            var asset = timelineClip.asset;
            if (asset == null) return;

            if (asset is AudioPlayAsset)
            {
                AudioPlayAsset playAsset = (AudioPlayAsset)asset;

                AudioHandler stream = playAsset.audio.stream;
                stream.stream_group_id = group;
                stream.duplicates_allowed = allowDuplicate;
                stream.mixer_group = mixerGroup;
                // Clip-in becomes the start offset, and the Timeline speed multiplier becomes the
                // pitch.
                stream.start_time = (float)timelineClip.clipIn;
                stream.pitch = (float)timelineClip.timeScale;

                timelineClip.displayName = playAsset.ToString();
            }
            else
            {
                // Other asset types are logged and left unchanged.
                Debug.LogError("OBTAVEL Audio Track are not supported Unity Audio Source.");
            }

        }
    }
}
