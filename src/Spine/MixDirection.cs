/*
 * Two mix directions, In and Out; In is the default.
 */
using UnityEngine;

namespace Spine
{
    public enum MixDirection
    {
        In, Out
    }
}
