/*
 * Extends IUpdatable with a read-only integer Order property.
 */
using UnityEngine;

namespace Spine
{
    public interface IConstraint : IUpdatable
    {
        int Order { get; }
    }
}
