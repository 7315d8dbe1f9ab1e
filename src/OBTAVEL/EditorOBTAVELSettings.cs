using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Settings questions asked both by the editor tools and at run time.
    /// </summary>
    public static class EditorOBTAVELSettings
    {
        public static bool AllowedAssetBundles()
        {
            return OBTAVELSettings.settings.asset_bundle_storage_enabled;
        }

        /// <summary>
        /// Creates the settings object of the concrete type named (the abstract T can't be
        /// created); the editor would also save it at asset_path.
        /// </summary>
        public static T CreateAsset<T>(string asset_path, string type_name) where T : ScriptableObject
        {
            Type type = typeof(T).Assembly.GetType(type_name, true);
            T asset = (T)ScriptableObject.CreateInstance(type);
            asset.name = System.IO.Path.GetFileNameWithoutExtension(asset_path);
            return asset;
        }
    }
}
