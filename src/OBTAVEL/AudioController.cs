using OBTAVEL.Audio;

namespace OBTAVEL
{
    /// <summary>
    /// The project's audio entry: AudioControllerBase with calls by StreamGroup.
    /// </summary>
    public sealed class AudioController : AudioControllerBase
    {
        /// <summary>
        /// Plays the named sound and returns its length in seconds (0 when it wasn't played).
        /// </summary>
        public static float PlaySound(string snd_name, StreamGroup group, float volume, bool loop)
        {
            return Play(snd_name).Group(group).Volume(volume).Loop(loop).Start().Length();
        }

        /// <summary>
        /// Same as PlaySound, also giving the stream it plays on (null when it wasn't played).
        /// </summary>
        public static float PlaySound(string snd_name, out AudioStream stream, StreamGroup group, float volume, bool loop)
        {
            return Play(snd_name).Group(group).Volume(volume).Loop(loop).Start().GetStream(out stream).Length();
        }

        public static void SetStreamsVolume(StreamGroup group, float volume)
        {
            GetGroup(group).SetVolume(volume);
        }

        public static void Release(StreamGroup group)
        {
            GetGroup(group).Release();
        }

        public static AudioStreamContainer GetGroup(StreamGroup group)
        {
            return GetGroup((int)group);
        }
    }
}
