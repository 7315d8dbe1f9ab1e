/*
 * Pairs a SkeletonDataAsset with a Skeleton, both read-only properties.
 */
using UnityEngine;

namespace Spine.Unity
{
    public interface ISkeletonComponent
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
        Skeleton Skeleton { get; }
    }
}
