/*
 * Caches the main AssetBundleManifest for the whole process and hands it to callbacks, with at
 * most one load running at a time. The state moves from Empty or Unloaded to Loaded or NotFound
 * when the single LoadManifestBundle finishes; callers arriving while it runs are queued on that
 * loader, and later callers get the stored result at once. The requested version is the global
 * assets version times a PlayerPrefs counter that advances when the update delay has passed, so a
 * new manifest version is fetched from time to time.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace OBTAVEL.AssetBundles
{
    public static class MainManifest
    {
        public enum State : byte
        {
            Empty,
            Unloaded,
            Loaded,
            NotFound
        }

        private const string timeCheckManifestPref = "MainManifestLastTime";
        private const string lastManifestCachePref = "MainManifestCacheVersion";

        private static AssetBundleManifest instance;
        private static State manifest_state;
        private static LoadManifestBundle loader;

        public static State GetState()
        {
            return manifest_state;
        }

        public static void GetManifest(Action<AssetBundleManifest> result_call)
        {
            if (result_call == null)
            {
                throw new ArgumentNullException("resul_call");
            }
            switch (manifest_state)
            {
                case State.Empty:
                    // A load is already running, so the callback joins it instead of starting a
                    // second loader.
                    if (loader != null)
                    {
                        loader.OnComplete(result_call);
                        return;
                    }
                    if (!OBTAVELSettings.settings.asset_bundle_storage_enabled || BundlesManager.settings.manifest_state.HasState(ManifestLogic.Disabled))
                    {
                        manifest_state = State.NotFound;
                        result_call(null);
                        return;
                    }
                    int update_delay = BundlesManager.settings.update_manifest_delay;
                    // The counter runs from 0 to 14 and advances only when online and either the
                    // delay is 0 or less or the stored time is older than the delay. Example:
                    // global version 3 and counter 4 advanced to 5 request version 3 × 6 = 18.
                    int cache_version = PlayerPrefs.GetInt(lastManifestCachePref, 0) % 15;

                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        if (update_delay <= 0 || Utils.HasTimePassed(timeCheckManifestPref, update_delay))
                        {
                            // The counter wraps to 0 after 14, so the value stored is the one the
                            // next read gives.
                            cache_version = (cache_version + 1) % 15;
                            PlayerPrefs.SetInt(lastManifestCachePref, cache_version);
                            if (update_delay > 0)
                            {
                                Utils.SetCurrentTimeToPref(timeCheckManifestPref);
                            }
                        }
                    }

                    StartLoadManiferst(result_call, (uint)cache_version);
                    break;
                // NotFound hands out null, since instance is null in that state.
                case State.Loaded:
                case State.NotFound:
                    result_call(instance);
                    break;
                case State.Unloaded:
                    if (loader != null)
                    {
                        loader.OnComplete(result_call);
                        return;
                    }
                   // A reload after Unload reuses the stored counter without advancing it.
                   StartLoadManiferst(result_call, (uint)PlayerPrefs.GetInt(lastManifestCachePref, 0) % 15);
                    break;
            }
        }

        /// <summary>
        /// Drops the cached manifest; the next GetManifest loads it again.
        /// </summary>
        public static void Unload()
        {
            instance = null;
            manifest_state = State.Unloaded;
        }

        private static void BufferManifest(AssetBundleManifest manifest)
        {
            if (manifest == null)
            {
                manifest_state = State.NotFound;
                instance = null;
            }
            else
            {
                instance = manifest;
                manifest_state = State.Loaded;
            }
            // Clearing the loader lets later calls read the stored state instead of joining a
            // finished load.
            loader = null;
        }

        private static void StartLoadManiferst(Action<AssetBundleManifest> result_call, uint versionOffset)
        {
            loader = new LoadManifestBundle();
            // BufferManifest is subscribed before the caller's callback, so the state is already
            // Loaded or NotFound when the caller runs, which InitLanguage checks through GetState.
            loader.OnComplete(BufferManifest).OnComplete(result_call).SetVersion(OBTAVELSettings.settings.global_assets_version * (versionOffset + 1)).LoadOnZeroScene();
        }

        internal class CallResult
        {
            public Action<AssetBundleManifest> result_call;

            public CallResult(Action<AssetBundleManifest> result_call)
            {
                this.result_call = result_call;
            }

            public void Call()
            {
                result_call(instance);
            }
        }
    }
}
