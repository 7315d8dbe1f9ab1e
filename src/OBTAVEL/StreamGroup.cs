/*
 * Five sound stream groups; FX is first and the default value.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL
{
    public enum StreamGroup 
    {
        FX, VOICE, MUSIC, AMBIENT, CUTSCENES
    }
}
