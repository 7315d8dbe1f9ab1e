/*
 * Two tweak modes, Basic and Complex; Basic is the default.
 */
using UnityEngine;


namespace UnityStandardAssets.ImageEffects
{
    public enum TweakMode34
    {
        Basic,
        Complex,

    }
}
