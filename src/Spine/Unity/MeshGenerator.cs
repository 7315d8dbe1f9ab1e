/*
 * Struct of vertex count, position, UV and color arrays and generator, passed by value to
 * MeshGeneratorDelegate.
 */
using UnityEngine;

namespace Spine.Unity
{
    public struct MeshGeneratorBuffers
    {
        public int vertexCount;
        public Vector3[] vertexBuffer;
        public Vector2[] uvBuffer;
        public Color32[] colorBuffer;
        public MeshGenerator meshGenerator;
    }

    public delegate void MeshGeneratorDelegate(MeshGeneratorBuffers buffers);
}
