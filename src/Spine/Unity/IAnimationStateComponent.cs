/*
 * Exposes an AnimationState through a single read-only property.
 */
using UnityEngine;

namespace Spine.Unity
{
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }
}
