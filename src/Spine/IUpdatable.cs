/*
 * Contract for anything with a parameterless Update method.
 */
using UnityEngine;

namespace Spine
{
    public interface IUpdatable
    {
        void Update();
    }
}
