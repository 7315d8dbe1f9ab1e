/*
 * Exposes a Skeleton and three events, local, world and complete, whose handlers receive an
 * ISkeletonAnimation.
 */
using UnityEngine;

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonAnimation
    {
        event UpdateBonesDelegate UpdateLocal;
        event UpdateBonesDelegate UpdateWorld;
        event UpdateBonesDelegate UpdateComplete;

        Skeleton Skeleton { get; }
    }
}
