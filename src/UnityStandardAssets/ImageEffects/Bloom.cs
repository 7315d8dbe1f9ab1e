/*
 * HDR and screen-blend choices for bloom; each defaults to its first member.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public enum HDRBloomMode
    {
        Auto,
        On,
        Off,
    }

    public enum BloomScreenBlendMode
    {
        Screen,
        Add,
    }
}
