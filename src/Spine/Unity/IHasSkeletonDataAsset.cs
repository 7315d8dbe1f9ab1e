/*
 * Exposes a SkeletonDataAsset through one read-only property.
 */
using UnityEngine;

namespace Spine.Unity
{
    public interface IHasSkeletonDataAsset
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
    }
}
