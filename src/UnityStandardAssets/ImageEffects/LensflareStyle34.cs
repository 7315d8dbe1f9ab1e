/*
 * Three lens flare styles; Ghosting, value zero, is the default.
 */
using UnityEngine;


namespace UnityStandardAssets.ImageEffects
{
    public enum LensflareStyle34
    {
        Ghosting,
        Anamorphic,
        Combined,
    }
}
