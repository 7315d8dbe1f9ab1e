/*
 * Field marker for int audio group indexes, used on AudioHandler.stream_group_id and
 * AudioPlayTrack.group.
 */
using System;
using UnityEngine;

namespace OBTAVEL.Audio
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class AudioGroupIndexAttribute : PropertyAttribute
    {
        public AudioGroupIndexAttribute()
        {
        }
    }

}
