/*
 * Three mix poses; Setup, value zero, is the default.
 */
using UnityEngine;

namespace Spine
{
    public enum MixPose
    {
        Setup, Current, CurrentLayered
    }
}
