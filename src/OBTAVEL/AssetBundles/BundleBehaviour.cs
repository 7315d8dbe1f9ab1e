using UnityEngine;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// Base of the components that show or use a managed bundle.
    /// </summary>
    public abstract class BundleBehaviour : MonoBehaviour
    {
    }
}
