/*
 * Builds one playback request. Settings are held on the handler until Start, which picks the group
 * container, applies the duplicate and solo rules, takes a stream and plays one clip or a queue,
 * then returns a PlayingSound. Once playingSound is set, the volume, loop, pitch, completion and
 * mixer setters forward to the live sound. Setters guarded by CheckAllowSetBefore (group, stream,
 * intervals, duplicates, start time, ignore pause) are refused with a warning. AllowRestart is
 * added to the completion callbacks, so after playback completes the handler counts as not started
 * and can be started again.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
    [Serializable]
    public sealed class AudioHandler
    {
        const string log_prefix = "AudioController: ";

        /// <summary>
        /// Before start, Volume() turns a negative value into 1, so values stored through it are
        /// never negative.
        /// </summary>
        [SerializeField][Range (0, 1)]
        internal float volume = 1;
        [SerializeField]
        internal bool loop = false;
        [SerializeField]
        internal bool duplicates_allowed = true;

        /// <summary>
        /// Index into AudioControllerBase's groups; an out-of-range value makes Start return an
        /// empty PlayingSound.
        /// </summary>
        [SerializeField, AudioGroupIndex]
        internal int stream_group_id = 0;

        internal float start_time = 0.0f;
        internal float pitch = 1f;
        internal bool ignore_pause = false;
        internal bool managed_call_stop = true;
        internal AudioMixerGroup mixer_group = null;

        /// <summary>
        /// intervals[i] is the pause before clip i; only queues of more than one clip use it.
        /// </summary>
        internal float[] intervals;

        /// <summary>
        /// Callbacks added through OnComplete before start pile up here and are handed to the
        /// stream by Start.
        /// </summary>
        Action complete_action;
        internal AudioClip[] audio_clips;
        /// <summary>
        /// Set by Stream or Source, otherwise taken from the container in Start; cleared after each
        /// start so the next start takes a fresh stream.
        /// </summary>
        AudioStream result_stream = null;
        /// <summary>
        /// Non-null means started; isSoundStarted and every forwarding setter depend on it.
        /// </summary>
        PlayingSound playingSound = null;

        internal AudioHandler ()
        {
        }

        internal AudioHandler (AudioClip [] clips)
        {
            this.audio_clips = clips;
        }

        public PlayingSound Start ()
        {
            float sound_lenth = 0;
            complete_action += AllowRestart;

            if (audio_clips == null || audio_clips.Length == 0 || (audio_clips.Length == 1 && !audio_clips[0]))
            {
                // With no clips, or only a null one, the completion callbacks still run at once, so
                // code waiting on them is not left hanging.
                if (complete_action != null) complete_action();
                return playingSound = new PlayingSound();
            }

            float interrupt_time;

            // A missing container returns an empty PlayingSound without running the completion
            // callbacks, unlike the other early exits.
            AudioStreamContainer container = AudioControllerBase.GetGroup(stream_group_id);

            if (container == null)
            {
                return playingSound = new PlayingSound();
            }

            // Only the first clip's name is checked, and only within this handler's group.
            if (!duplicates_allowed && container.IsSoundPlaying(audio_clips[0].name))
            {
                if (complete_action != null) complete_action();
                return playingSound = new PlayingSound();
            }

            // A Solo container is released before a stream is taken from it.
            if (container.Solo) container.Release();

            if (result_stream == null) result_stream = container.GetStream();

            // Queue length adds, for each clip, its length divided by the absolute pitch, its
            // interval and one frame. For example, clips of 2 s and 3 s at pitch 2 with intervals
            // [0, 0.5] give 1 + dt + 1.5 + 0.5 + dt = 3 + 2dt; null clips are logged and add
            // nothing.
            if (audio_clips.Length > 1)
            {
                for (int i = 0; i < audio_clips.Length; i++)
                {
                    float interval_lenth = 0;
                    if(intervals != null && intervals.Length > i)interval_lenth = intervals[i];

                    if (audio_clips[i])
                    {
                        sound_lenth += audio_clips[i].length / Mathf.Abs(pitch) + interval_lenth + Time.deltaTime;
                    }
                    else
                    {
                        Debug.LogError(log_prefix + "Sound " + i + " is null");
                    }
                }

                result_stream.Play(audio_clips, complete_action, container, this);
            }
            else
            {
                result_stream.Play(audio_clips[0], complete_action, container, this);
                // A single clip ignores intervals: a 4 s clip at pitch 0.5 lasts 8 s.
                sound_lenth = audio_clips[0].length / Mathf.Abs(pitch);
            }

            // One more frame is added so the PlayingSound's interrupt time falls just after the
            // computed end.
            interrupt_time = sound_lenth + Time.deltaTime;
            playingSound = new PlayingSound(result_stream, interrupt_time);

            // playingSound stays set, so the handler counts as started until AllowRestart runs on
            // completion.
            result_stream = null;
            complete_action = null;

            return playingSound;
        }

        /// <summary>
        /// Called on completion and by AudioPlayBehaviour after a stop; it makes the handler
        /// startable again.
        /// </summary>
        internal void AllowRestart()
        {
            playingSound = null;
        }

        /// <summary>
        /// Start audio playback with lip sync
        /// </summary>
        /// <param name="animation_action">Change animation_action.(is_start) in order to match the audio</param>
        public WaitForEndAudio StartPhrase (Action<bool> animation_action)
        {
            if (isSoundStarted)
            {
                Debug.LogError(log_prefix + "Sound [" + GetFirstClipName() + "] playback has been already started. Replace Start() method or use Wait().");
                return playingSound.Wait();
            }

            // A muted VOICE group returns null without starting or calling animation_action, so
            // callers must handle a null wait.
            if(AudioControllerBase.GetGroup((int)StreamGroup.VOICE).IsMuted())return null;

            // The VOICE group replaces any group set earlier on this handler.
            Group(StreamGroup.VOICE);

            if (animation_action != null)
            {
                // The "true" call happens at once and "false" is registered as a completion
                // callback, so an empty handler calls both immediately in Start.
                animation_action(true);
                OnComplete(()=> { animation_action(false); });
            }

            return Wait();
        }

        /// <summary>
        /// If sound was NOT started, use this method instead of Start().
        /// </summary>
        public WaitForEndAudio Wait()
        {
            // Unlike StartPhrase, an already started handler is not an error here; it just waits
            // on the existing sound.
            if (!isSoundStarted) Start();

            return playingSound.Wait();
        }

        /// <summary>
        /// Returns true if the sound is started
        /// </summary>
        public bool isSoundStarted
        {
            get { return playingSound != null; }
        }

        /// <summary>
        /// Set audio group for player.
        /// </summary>
        /// <param name="index">group index</param>
        public AudioHandler Group (int index)
        {
            if (CheckAllowSetBefore("Group")) stream_group_id = index;

            return this;
        }
        public AudioHandler Group (StreamGroup group) { return Group((int)group); }

        /// <summary>
        /// Set voice volume in play sound time
        /// </summary>
        public AudioHandler Volume(float volume)
        {
            // A negative volume means full volume: -0.2 becomes 1.
            if (volume < 0) volume = 1;

            if (isSoundStarted)
            {
                playingSound.Volume(volume);
            }else this.volume = volume;

            return this;
        }

        /// <summary>
        /// Enables or disables sound loop
        /// </summary>
        public AudioHandler Loop(bool loop)
        {
            if (isSoundStarted)
            {
                playingSound.Loop(loop);
            }
            else this.loop = loop;

            return this;
        }

        public AudioHandler Pitch (float pitch)
        {
            if (isSoundStarted)
            {
                playingSound.Pitch(pitch);
            }
            else this.pitch = pitch;

            return this;
        }

        /// <summary>
        /// Before start, callbacks are combined with +=, so several OnComplete calls all run.
        /// </summary>
        public AudioHandler OnComplete (Action complete_action)
        {
            if (isSoundStarted)
            {
                playingSound.OnComplete(complete_action);
            }
            else this.complete_action += complete_action;

            return this;
        }

        public AudioHandler IgnorePause(bool ignore_pause)
        {
            if (CheckAllowSetBefore("Ignore Pause"))this.ignore_pause = ignore_pause;

            return this;
        }

        public AudioHandler Stream(AudioStream custom_stream)
        {
            if (CheckAllowSetBefore("Stream"))result_stream = custom_stream;

            return this;
        }

        /// <summary>
        /// The first call stores the given array itself, not a copy; later calls add element by
        /// element over the shorter length. For example, [0, 0.5] plus [0.2, 0.2, 1] becomes [0.2,
        /// 0.7], and the extra value is dropped.
        /// </summary>
        public AudioHandler AddIntervals (float [] intervals)
        {
            if (intervals == null || intervals.Length == 0) return this;

            if (CheckAllowSetBefore("Intervals"))
            {
                if (this.intervals == null || this.intervals.Length == 0)
                {
                    this.intervals = intervals;
                }
                else for (int i = 0; i < this.intervals.Length; i++)
                {
                        if (intervals.Length <= i) break;

                        this.intervals[i] += intervals[i];
                }
            }

            return this;
        }

        /// <summary>
        /// Replaces any intervals set before, unlike AddIntervals.
        /// </summary>
        public AudioHandler Intervals(float[] intervals)
        {
            if (CheckAllowSetBefore("Intervals")) this.intervals = intervals;

            return this;
        }

        /// <summary>
        /// If false, prevents simultaneous voice acting of one sound for your stream
        /// </summary>
        public AudioHandler AllowDuplicate (bool duplicates_allowed)
        {
            if (CheckAllowSetBefore("AllowDuplicate")) this.duplicates_allowed = duplicates_allowed;

            return this;
        }

        /// <summary>
        /// Assigns the group of mixer our stream
        /// </summary>
        public AudioHandler MixerGroup(AudioMixerGroup mixer_group)
        {
            if (isSoundStarted)
            {
                playingSound.MixerGroup(mixer_group);
            }
            else this.mixer_group = mixer_group;
            
            return this;
        }

        /// <summary>
        /// If you need to play sound through a individual Audio Source
        /// </summary>
        [Obsolete("It is not safe to set AudioSource that can be destroyed on switch between scenes. Better buffer PlayingSound.")]
        public AudioHandler Source(AudioSource custom_source)
        {
            // The stream built on the given source is used instead of one from the group
            // container.
            if (CheckAllowSetBefore("Source")) result_stream = new AudioStream(custom_source);

            return this;
        }

        public AudioHandler StartTime (float start_time)
        {
            if (CheckAllowSetBefore("StartTime")) this.start_time = start_time;

            return this;
        }



        public bool Loop()
        {
            return loop;
        }

        public float Pitch ()
        {
            return pitch;
        }

        /// <summary>
        /// UNSTABLE! Use callback on end sound!
        /// </summary>
        public PlayingSound Playing ()
        {
            return playingSound;
        }

        /// <summary>
        /// Converting an unstarted handler to float starts playback and returns its Length; a
        /// started one returns the time left.
        /// </summary>
        public static implicit operator float (AudioHandler handler)
        {
            if (handler.isSoundStarted) return handler.playingSound.TimeLeft();
            else return handler.Start().Length();
        }

        /// <summary>
        /// Returns false and warns once the sound has started, so the calling setter leaves its
        /// field unchanged.
        /// </summary>
        public bool CheckAllowSetBefore (string variable_name)
        {
            if (isSoundStarted)
            {
                Debug.LogWarning(log_prefix + "Can't be changed " + variable_name + " after start");
                return false;
            }

            return true;
        }

        private string GetFirstClipName ()
        {
            return audio_clips != null && audio_clips.Length > 0 && audio_clips[0] != null ? audio_clips[0].name : "NULL";
        }
    }
}
