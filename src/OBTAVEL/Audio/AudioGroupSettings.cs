using System;
using UnityEngine;

namespace OBTAVEL.Audio
{
    /// <summary>
    /// Settings of one sound group; the index in OBTAVELSettings.audio_groups is the group id.
    /// </summary>
    [Serializable]
    public class AudioGroupSettings
    {
        /// <summary>
        /// A new sound in a solo group stops the group's other sounds.
        /// </summary>
        public bool isSoloGroup = false;
        /// <summary>
        /// Music-like groups keep their volume apart from effects and stay on scene changes.
        /// </summary>
        public bool isMusicLike = false;
        [Range(0, 1)]
        public float volume_multiplier = 1f;

        /// <summary>
        /// The group's name, e.g. 2 gives "MUSIC"; ids past StreamGroup give their number.
        /// </summary>
        public static string GetDefaultNameGroup(int index)
        {
            return ((StreamGroup)index).ToString();
        }
    }
}
