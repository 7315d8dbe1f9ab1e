/*
 * Static entry point for playing and controlling sounds. The static constructor unpauses the
 * listener and subscribes Pause to PauseManager.OnPause. It then builds one AudioStreamContainer
 * per configured audio group and hooks scene obscuring to release non-music streams. The Play
 * overloads wrap clips, or names resolved through LocalizationManager, into an AudioHandler that
 * the caller configures and then starts. The volume, mute, stop, release and query methods loop
 * over every group, split by IsMusicLike. Any access to a static member first runs that setup, so
 * groups is ready before these methods use it.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace OBTAVEL.Audio
{
    public abstract class AudioControllerBase
    {
        /// <summary>
        /// Position i holds the container for audio group i, in the order the settings list them;
        /// AudioHandler.stream_group_id and GetGroup index into this array.
        /// </summary>
        protected static AudioStreamContainer[] groups;

        /// <summary>
        /// Token prefix for Play(string[]): an entry such as "||0.5" adds a half-second pause
        /// before the next clip instead of naming a sound.
        /// </summary>
        public const string PAUSE = "||";

        /// <summary>
        /// Errors are always logged; other messages appear only while the audio_controller_debug
        /// setting is on.
        /// </summary>
        internal static void LogMessage(string msg, bool error = false)
        {
            msg = "AudioController: " + msg;

            if (error)
            {
                Debug.LogError(msg);
            }
            else if (OBTAVELSettings.settings.audio_controller_debug)
            {
                Debug.Log(msg);
            }
        }

        /// <summary>
        /// Pause(false) clears any listener pause before the groups are built from
        /// OBTAVELSettings.settings.audio_groups.
        /// </summary>
        static AudioControllerBase ()
        {
            PauseManager.OnPause += Pause;
            Pause(false);

            var sett_groups = OBTAVELSettings.settings.audio_groups;
            groups = new AudioStreamContainer[sett_groups.Length];
            for (int i = 0; i < sett_groups.Length;i++)
            {
                groups[i] = new AudioStreamContainer(sett_groups[i], AudioGroupSettings.GetDefaultNameGroup(i));
            }

            // By default, each time the loader obscures the screen, all streams in non-music
            // groups are released; ReleaseOnChangeScene turns this on or off.
            SceneManagement.SceneLoaderBase.OnScreenObscured += ReleaseLeaveMusic;
        }

        /// <summary>
        /// Unsubscribing first means that calling this with true several times leaves one
        /// subscription, not several.
        /// </summary>
        public static void ReleaseOnChangeScene(bool enabled)
        {
        SceneManagement.SceneLoaderBase.OnScreenObscured -= ReleaseLeaveMusic;

        if(enabled)SceneManagement.SceneLoaderBase.OnScreenObscured += ReleaseLeaveMusic;
        }

        /// <summary>
        /// A null or destroyed clip still yields a handler, with null clips, so chained calls work;
        /// its Start just runs the completion callbacks.
        /// </summary>
        public static AudioHandler Play(AudioClip clip)
        {
            if (clip)
            {
                return new AudioHandler (new AudioClip[] { clip });
            }
            else
            {
                LogMessage("ArgumentNull - AudioClip can not be empty!", true);
                return new AudioHandler(null);
            }
        }

        public static AudioHandler Play (AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0)
            {
                LogMessage("ArgumentNull - AudioClips can not be empty!", true);
                return new AudioHandler(null);
            }

            return new AudioHandler (clips);
        }

        /// <summary>
        /// An unknown name returns an empty handler without the error log the other overloads
        /// write.
        /// </summary>
        public static AudioHandler Play(string snd_name)
        {
            AudioClip clip = LocalizationManager.GetSound(snd_name);
            if (clip) return new AudioHandler(new AudioClip[] { clip });

            return new AudioHandler(null);
        }

        /// <summary>
        /// Each found clip gets the pause accumulated since the previous found clip. For example,
        /// {"a", "||0.5", "||0.25", "b"} gives clips [a, b] and intervals [0, 0.75]. Names that
        /// resolve to no clip are skipped and their pending pause carries over, unparsable pause
        /// tokens add nothing, and a pause after the last clip is dropped.
        /// </summary>
        public static AudioHandler Play(string [] snd_names)
        {
            if (snd_names == null || snd_names.Length == 0)
            {
                LogMessage("ArgumentNull - Audio clip names can not be empty!", true);
                return new AudioHandler(null);
            }

            var clips_list = new List<AudioClip>();
            var intervals_list = new List<float>();
            float cur_pause = 0;

            for (int i = 0; i < snd_names.Length; i++)
            {
                if (snd_names[i].StartsWith(PAUSE))
                {
                    float pause_time = 0;
                    // The invariant culture makes "0.5" parse the same on devices whose locale
                    // uses a decimal comma.
                    if (float.TryParse(snd_names[i].Substring(PAUSE.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out pause_time))
                        cur_pause += pause_time;
                }
                else
                {
                    AudioClip clip = LocalizationManager.GetSound(snd_names[i]);

                    if (clip)
                    {
                        intervals_list.Add(cur_pause);
                        cur_pause = 0;

                        clips_list.Add(clip);
                    }
                }
            }

            if (clips_list.Count == 0)
            {
                LogMessage("No sound was found for a queue! Sound Names: " + string.Join(", ", snd_names), true);
                return new AudioHandler(null);
            }

            return new AudioHandler(clips_list.ToArray()).Intervals(intervals_list.ToArray());
        }

        public static float PlayMusic (string name, float volume = 1f, bool loop = true)
        {
            return PlayMusic(LocalizationManager.GetSound(name), volume, loop);
        }

        public static float PlayMusic (AudioClip clip, float volume = 1f, bool loop = true)
        {
            // Music goes to the MUSIC group with duplicates refused, so asking again for a track
            // whose name is already playing there starts nothing new; the result is the Length of
            // the returned PlayingSound.
            return Play(clip).Group(StreamGroup.MUSIC).Volume(volume).AllowDuplicate(false).Loop (loop).Start().Length();
        }

        /// <summary>
        /// This is the master listener volume, applied on top of the per-group volumes set below.
        /// </summary>
        public static void SetVolume (float volume)
        {
            AudioListener.volume = volume;
        }

        /// <summary>
        /// Only groups that are not music-like are changed; save_settings is passed to each group
        /// to persist its volume.
        /// </summary>
        public static void SetSoundsVolume (float volume, bool save_settings = false)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (!groups[i].IsMusicLike()) groups[i].SetVolume(volume, save_settings);
            }
        }

        public static void SetMusicVolume(float volume, bool save_settings = false)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i].IsMusicLike()) groups[i].SetVolume(volume, save_settings);
            }
        }

        public static void MuteAllStreams (bool mute, bool save_settings = false)
        {
            for (int i = 0; i < groups.Length; i++)
                groups[i].Mute(mute, save_settings);
        }

        public static void EnableSounds (bool enabled, bool save_settings = false)
        {
            MuteAllStreams (!enabled, save_settings);
        }

        /// <summary>
        /// Also runs whenever PauseManager raises OnPause.
        /// </summary>
        public static void Pause(bool pause)
        {
            AudioListener.pause = pause;
        }

        /// <summary>
        /// Adds up the counts each group reports, so the result is the total number of streams
        /// stopped across all groups.
        /// </summary>
        public static int StopSound(string snd_name)
        {
            int stopped_audio = 0;

            for (int i = 0; i < groups.Length; i++)
            {
                stopped_audio += groups[i].StopSound(snd_name);
            }

            return stopped_audio;
        }

        public static void Release(bool leave_music = false)
        {
            if (leave_music)
            {
                ReleaseLeaveMusic();
                return;
            }

            for (int i = 0; i < groups.Length; i++)
            {
                groups[i].Release();
            }
        }

        public static void ReleaseLeaveMusic()
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (!groups[i].IsMusicLike()) groups[i].Release();
            }
        }

        /// <summary>
        /// An out-of-range index is caught, logged and answered with null; AudioHandler.Start
        /// treats null as "nothing to play".
        /// </summary>
        public static AudioStreamContainer GetGroup(int index)
        {
            try
            {
                return groups[index];
            }
            catch
            {
                LogMessage("Audio Groups are not initialized!", true);
                return null;
            }
        }

        public static AudioClip GetSound(string snd_name)
        {
            return LocalizationManager.GetSound(snd_name);
        }

        /// <summary>
        /// Stops at the first group that reports the name as playing.
        /// </summary>
        public static bool IsSoundPlaying(string snd_name)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i].IsSoundPlaying(snd_name)) return true;
            }

            return false;
        }

        public static bool IsPaused()
        {
            return AudioListener.pause;
        }
    }
}
