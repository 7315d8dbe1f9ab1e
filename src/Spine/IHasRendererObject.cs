/*
 * Exposes an untyped renderer object through one read-only property.
 */
using UnityEngine;

namespace Spine
{
    public interface IHasRendererObject
    {

        object RendererObject { get; }

    }
}
