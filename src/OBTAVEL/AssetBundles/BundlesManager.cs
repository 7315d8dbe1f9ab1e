using OBTAVEL.Localization;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// Main class for managing access to bundles.
    /// </summary>
    public static class BundlesManager
    {
        /// <summary>
        /// Index of the localized bundle
        /// </summary>
        public const int localizedBundle = 0;
        /// <summary>
        /// Index of the non-localized bundle
        /// </summary>
        public const int nonLocalizedBundle = 1;

        /// <summary>
        /// Main data with stored settings and bundles list.
        /// </summary>
        public static BundlesSettingsData settings { get; private set; }

        /// <summary>
        /// Index of the bundle currently being prepared. It only grows, and the chain in
        /// PrepareNext ends once it reaches bundles.Length.
        /// </summary>
        public static int prepareNowIndex { get; private set; }

        [AwakeStatic(false)]
        public static void StaticAwake()
        {
            // Marked done before the manifest request. Loading continues asynchronously from the
            // manifest callback.
            AwakeStatic.Done(typeof(BundlesManager));
            if (EditorOBTAVELSettings.AllowedAssetBundles())
            {
                MainManifest.GetManifest(PrepareLoaders);
            }
        }

        static BundlesManager()
        {
            Init();
        }

        public static BundlesSettingsData Init()
        {
            if (!OBTAVELSettings.settings.asset_bundle_storage_enabled)
            {
                return null;
            }
            // Returns null when storage is disabled, and settings stays null. GetBundle and
            // PrepareLoaders then throw.
            settings = Resources.Load<BundlesSettingsData>("AssetBundlesSettings");
            if (!settings)
            {
                settings = EditorOBTAVELSettings.CreateAsset<BundlesSettingsData>("Assets/Resources/AssetBundlesSettings.asset", "OBTAVEL.Linker.AssetBundlesSettingsData");
            }
            return settings;
        }

        public static ManagedBundle GetBundle(int index)
        {
            return settings.bundles[index];
        }

        public static ManagedBundle GetBundle(string postfix)
        {
            // Linear search. The first bundle with a matching postfix wins, and null is returned
            // when none matches.
            for (int i = 0; i < settings.bundles.Length; i++)
            {
                if (settings.bundles[i].path.postfix == postfix)
                {
                    return settings.bundles[i];
                }
            }
            return null;
        }

        private static void PrepareLoaders(AssetBundleManifest manifest)
        {
            for (int i = 0; i < settings.bundles.Length; i++)
            {
                // Every loader is prepared before any loading starts, so PrepareNext can check
                // IsCached on a prepared path.
                settings.bundles[i].PrepareLoader("");

                if (settings.debug_mode)
                {
                    Debug.Log("BundlesManager: Prepare loader " + settings.bundles[i].ToString());
                }
            }
            PrepareNext();
        }

        private static void PrepareNext()
        {
            if (prepareNowIndex < settings.bundles.Length)
            {
                ManagedBundle bundle = settings.bundles[prepareNowIndex];
                // Loads one bundle at a time. OnBundleLoaded advances the index and calls this
                // method again.
                if (bundle.awakePrepare && !bundle.isLoaded)
                {
                    // A bundle marked for unloading on other scenes is skipped when already
                    // cached, because it can be loaded from cache later.
                    if (!bundle.unloadOnOtherScenes || !bundle.IsCached())
                    {
                        bundle.OnComplete(OnBundleLoaded).LoadAsync();
                        return;
                    }
                }
                prepareNowIndex++;
                // Recursion depth is at most the number of bundles skipped in a row.
                PrepareNext();
            }
        }

        private static void OnBundleLoaded(AssetBundle bundle)
        {
            // Removes this callback before moving on, so a later load of the same bundle does not
            // advance the chain again.
            settings.bundles[prepareNowIndex].Unsubscripted(OnBundleLoaded);
            prepareNowIndex++;
            PrepareNext();
        }
    }

    /// <summary>
    /// Main class for keep bundle settings and info
    /// </summary>
    [Serializable]
    public abstract class BundlesSettingsData : ScriptableObject
    {
        /// <summary>
        /// Debug mode is enabled or disabled.
        /// </summary>
        public bool debug_mode = false;
        /// <summary>
        /// Manifest is disabled for this project or behaviour type
        /// </summary>
        public ManifestLogic manifest_state = ManifestLogic.Disabled;
        /// <summary>
        /// Timeout next check for update of main Asset Bundle Manifest. If it is CheckVersions flag. Set 0 or lower for always load last one.
        /// </summary>
        public int update_manifest_delay = 7;
        /// <summary>
        /// All bundles's list. If you are deleted assets from a project, the managed bundle must be deleted.
        /// </summary>
        public ManagedBundle[] bundles = 
        {
            new ManagedBundle(new PathInfo(".locale", false)) { localized = true },
            new ManagedBundle(new PathInfo("nonlanguage.locale", false))
        };
    }

    /// <summary>
    /// Flag test on ManifestLogic. True only when every bit of valid is set in current.
    /// </summary>
    public static class BundleManifestStateExtension
    {
        public static bool HasState(this ManifestLogic current, ManifestLogic valid)
        {
            int validBits = (int)valid;
            // For example, current=0b110 with valid=0b010 gives true, and valid=0b001 gives false.
            // A valid of 0 is always true.
            return ((int)current & validBits) == validBits;
        }
    }
}
