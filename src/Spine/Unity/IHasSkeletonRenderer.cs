/*
 * Exposes a SkeletonRenderer through one read-only property.
 */
using UnityEngine;

namespace Spine.Unity
{
    public interface IHasSkeletonRenderer
    {
        SkeletonRenderer SkeletonRenderer { get; }
    }
}
