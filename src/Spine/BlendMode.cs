/*
 * Four blend modes; Normal, value zero, is the default.
 */
using UnityEngine;

namespace Spine {
    public enum BlendMode {
        Normal,
        Additive,
        Multiply,
        Screen
    }
}
