/*
 * Downloads or reads one AssetBundle as a coroutine and hands the result to OnComplete
 * subscribers, with a manifest subclass that turns the bundle into its AssetBundleManifest.
 * Callers set up a loader through the chained setters (version or hash, dialog and retry switches,
 * callback) and then start it. GetInstruction reads a local file when IsValidURL fails and
 * otherwise runs a UnityWebRequest loop that retries every 3 seconds on mobile players, exposes
 * progress from the live operation, and drives the WarningPanel and analytics events. Failures
 * report null, except that an outside abort ends silently and a missing version with the update
 * dialog allowed parks the coroutine forever.
 */
using static Languages;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// Base bundle loader. Utility class for bundle loading and keep result.
    /// </summary>
    public class LoadAssetBundle : LoadableObject
    {
        /// <summary>
        /// Subscribers receive the bundle or null. Dispose sets this event to null, so after the
        /// synchronous Load every subscriber is dropped and must be added again for a later load.
        /// </summary>
        public event Action<AssetBundle> OnLoadDone;

        /// <summary>
        /// Specific version. [For Current Version Use IsCached() method]
        /// </summary>
        public Hash128 bundle_hash;
        /// <summary>
        /// Get load bundle url.
        /// </summary>
        public string bundle_url { get { return identifier; } }
        /// <summary>
        /// Disable or enable wait for connection states when it is lost.
        /// </summary>
        public bool allow_wait_connection = true;
        /// <summary>
        /// Disable or enable opening Update App Dialogue in WarningWindow.
        /// </summary>
        public bool allow_update_app_dialogue = true;
        /// <summary>
        /// Disable or enable opening Try Later Dialogue in WarningWindow after second or higher error.
        /// </summary>
        public bool allow_restart_after_error = true;

        /// <summary>
        /// Holds the running web request or file-load operation so progress can read it;
        /// GetInstruction sets it back to null when it finishes.
        /// </summary>
        protected AsyncOperation load_operation;
        /// <summary>
        /// Last error text from HandleErrorMessage. A non-empty value stops the no-connection panel
        /// from being managed, makes the next error open the try-later dialog, and is reported in
        /// the pause analytics.
        /// </summary>
        private string last_error = string.Empty;

        public LoadAssetBundle(string bundle_url)
            : base(bundle_url)
        {

        }

        /// <summary>
        /// Loading AssetBundle from ifentifier by LoadFromFile mechanim.
        /// </summary>
        public virtual AssetBundle Load()
        {
            // Synchronous path: marks the loader prepared, reads the identifier as a local file,
            // notifies subscribers without the no-receiver error that OnLoadDoneReturn gives, then
            // disposes, which also clears OnLoadDone.
            loadPrepared = true;
            AssetBundle bundle = AssetBundle.LoadFromFile(identifier);
            CallLoadDoneEvent(bundle);
            Dispose();
            return bundle;
        }

        /// <summary>
        /// Callback for load done. Void (AssetBundle loaded_bundle) format required (functiona refference only)
        /// </summary>
        public LoadAssetBundle OnComplete(Action<AssetBundle> callback)
        {
                // Adds rather than replaces, so registering the same method twice makes it run
                // twice.
                OnLoadDone += callback;
            return this;
        }

        /// <summary>
        /// Apply global static version
        /// </summary>
        public LoadAssetBundle SetGlobalVersion()
        {
            // Only the last of the four Hash128 parts carries the version, so version 5 becomes
            // the hash (0,0,0,5); SetVersion builds the same shape from its argument.
            bundle_hash = new Hash128(0, 0, 0, OBTAVELSettings.settings.global_assets_version);
            return this;
        }

        /// <summary>
        /// Load Specific version
        /// </summary>
        public LoadAssetBundle SetVersion(uint version)
        {
            bundle_hash = new Hash128(0, 0, 0, version);
            return this;
        }

        /// <summary>
        /// Load Specific version
        /// </summary>
        public LoadAssetBundle SetHash(Hash128 hash)
        {
            bundle_hash = hash;
            return this;
        }

        /// <summary>
        /// Disable or enable wait for connection states when it is lost.
        /// </summary>
        public LoadAssetBundle SetWaitNetworkReachable(bool is_wait_connection)
        {
            allow_wait_connection = is_wait_connection;
            return this;
        }

        /// <summary>
        /// Disable or enable opening Update App Dialogue in WarningWindow.
        /// </summary>
        public LoadAssetBundle AllowUpdateApp(bool allow)
        {
            allow_update_app_dialogue = allow;
            return this;
        }

        /// <summary>
        /// Disable or enable opening Try Later Dialogue in WarningWindow after second or higher error.
        /// </summary>
        public LoadAssetBundle AllowRestartAfterError(bool allow)
        {
            allow_restart_after_error = allow;
            return this;
        }

        /// <summary>
        /// Removes every cached version stored under the file-name part of the URL, the same name
        /// ClearOtherCachedVersions uses after a download.
        /// </summary>
        public LoadAssetBundle ClearAllCachedVersions()
        {
            Caching.ClearAllCachedVersions(Path.GetFileName(bundle_url));
            return this;
        }

        /// <summary>
        /// Resets isDone and loadPrepared through Clear before switching the identifier, so the
        /// finished state of the old URL does not carry over to the new one.
        /// </summary>
        internal LoadAssetBundle SetURL(string url)
        {
            Clear();
            identifier = url;
            return this;
        }

        /// <summary>
        /// 1 once isDone is set, the live operation's progress while one is held, and 0 when no
        /// operation is held and isDone is not set.
        /// </summary>
        public override float progress
        {
            get
            {
                if (isDone)
                {
                    return 1;
                }
                if (load_operation != null)
                {
                    return load_operation.progress;
                }
                return 0;
            }
        }

        /// <summary>
        /// Clears subscribers after the base cleanup, so callbacks registered before Dispose are
        /// not called by a later completion.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            OnLoadDone = null;
        }

        public bool IsCached()
        {
            return Caching.IsVersionCached(bundle_url, bundle_hash);
        }

        protected override IEnumerator GetInstruction()
        {
            // An unset hash (the default Hash128) falls back to the global assets version from
            // settings, so a loader started without SetVersion or SetHash still asks for a
            // definite version.
            if (bundle_hash.Equals(new Hash128()))
            {
                SetGlobalVersion();
            }
            // When IsValidURL passes, the bundle is fetched through UnityWebRequest with the hash
            // for caching; otherwise the identifier is read as a local file in the else branch.
            if (IsValidURL())
            {
                bool is_cached_version = IsCached();

                if (BundlesManager.settings.debug_mode)
                {
                    Debug.Log("LoadAssetBundle Start URL: " + bundle_url + " Cached: " + is_cached_version);
                }

                // A cached version skips the reachability wait, the pause listener and the
                // download analytics, since no transfer is expected.
                if (!is_cached_version)
                {
                    // WaitAllowLoading gets StillWaitReachable, which turns false once
                    // allow_wait_connection is off or the load is done.
                    yield return NetworkReachabilityHandler.WaitAllowLoading(StillWaitReachable);
                    // Subscribed only for real downloads and removed when the download ends.
                    ApplicationEventAgent.OnPause += ApplicationPauseAgent_Event;

                    AnalyticsManager.LogEvent(AnalyticsEvents.ErrorLog, "Download Started: AssetBundle");
                }

                // Retry loop: each pass creates a fresh request, and a pass that neither breaks
                // nor parks falls through to the retry check at its end.
                while (!isDone)
                {
                    using (UnityWebRequest webRequest = UnityWebRequestAssetBundle.GetAssetBundle(bundle_url, bundle_hash))
                    {
                        load_operation = webRequest.SendWebRequest();

                        // Polls once per frame. For real downloads, Content-Length is read once
                        // the header arrives while content_length is still 0, and the
                        // no-connection panel is updated each frame.
                        while (!load_operation.isDone && !isDone)
                        {
                            yield return null;

                            if (!is_cached_version)
                            {
                                if (content_length == 0)
                                {
                                    Int64.TryParse(webRequest.GetResponseHeader("Content-Length"), out content_length);
                                }
                                HandleNotReachableMessage();
                            }
                        }

                        // isDone becoming true while the request runs means the load was ended
                        // from outside; the request is aborted and no callback is made.
                        if (isDone)
                        {
                            webRequest.Abort();
                            break;
                        }

                        // 404 is left out here because it is handled below as a missing version
                        // rather than as a passing error.
                        if ((webRequest.isNetworkError || webRequest.isHttpError) && webRequest.responseCode != 404)
                        {
                            // Editor, desktop players and loaders with restart disabled fail at
                            // once with null; mobile players record the error and go on to the
                            // retry check.
                            if (!allow_restart_after_error || IsEditorOrStandalone())
                            {
                                if (Debug.isDebugBuild)
                                {
                                    Debug.LogWarning("LoadAssetBundle: " + webRequest.error + "|Code:" + webRequest.responseCode);
                                }
                                OnLoadDoneReturn(null);
                                break;
                            }
                            else
                            {
                                HandleErrorMessage(webRequest.error + "|Code:" + webRequest.responseCode);
                            }
                        }
                        else
                        {
                            // A request without a network or HTTP error can still yield no bundle,
                            // and the else branch splits that into a missing version (404) and an
                            // unreadable bundle.
                            AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(webRequest);
                            if (bundle)
                            {
                                WarningPanel.Hide();
                                ApplicationEventAgent.OnPause -= ApplicationPauseAgent_Event;
                                OnLoadDoneReturn(bundle);

                                // A cache hit ends here; after a real download the other cached
                                // versions under the same file name are removed so only the new
                                // hash stays in the cache.
                                if (is_cached_version)
                                {
                                    break;
                                }
                                AnalyticsManager.LogEvent(AnalyticsEvents.ErrorLog, "Download Done: AssetBundle");
                                Caching.ClearOtherCachedVersions(Path.GetFileName(bundle_url), bundle_hash);
                                break;
                            }
                            else
                            {
                                // The request produced no bundle. A 404 means this version is not
                                // on the server.
                                if (webRequest.responseCode == 404)
                                {
                                    ApplicationEventAgent.OnPause -= ApplicationPauseAgent_Event;
                                    ServiceMessage.Hide();
                                    // Editor, desktop players and loaders with the update dialog
                                    // disabled just report null. Otherwise the update-application
                                    // panel is shown and the coroutine spins forever, so
                                    // OnComplete is never called and the load never finishes.
                                    if (!allow_update_app_dialogue || IsEditorOrStandalone())
                                    {
                                        OnLoadDoneReturn(null);
                                        break;
                                    }
                                    WarningPanel.ShowUpdateApplication();
                                    AnalyticsManager.LogEvent(AnalyticsEvents.ErrorLog, "Download Canceled: AssetBundle not found version " + OBTAVELSettings.settings.global_assets_version);
                                    while (true)
                                    {
                                        yield return null;
                                    }
                                }
                                // Any other empty result counts as an error and then reaches the
                                // retry check.
                                HandleErrorMessage("Impossible unzip bundle |Code:" + webRequest.responseCode);
                            }
                        }
                    }
                    // Reached after an error that did not break out. Without waiting for
                    // connection, or on editor and desktop, the loader gives up with null;
                    // otherwise it pauses 3 seconds and sends a new request. Example: on a phone
                    // with the server returning 500 twice, the first pass logs analytics, the
                    // second opens the try-later dialog, and requests keep repeating every 3
                    // seconds.
                    if (!allow_wait_connection || IsEditorOrStandalone())
                    {
                        OnLoadDoneReturn(null);
                        break;
                    }
                    yield return new WaitForSeconds(3);
                }
                // Removes the pause listener on leaving the loop; removing a handler that was
                // never added has no effect.
                ApplicationEventAgent.OnPause -= ApplicationPauseAgent_Event;
            }
            else
            {
                if (BundlesManager.settings.debug_mode)
                {
                    Debug.Log("LoadAssetBundle Start local: " + bundle_url);
                }
                // Local path: an asynchronous file load whose result, possibly null, goes straight
                // to subscribers with no retry or dialog.
                load_operation = AssetBundle.LoadFromFileAsync(bundle_url);
                while (!load_operation.isDone)
                {
                    yield return null;
                }
                OnLoadDoneReturn(((AssetBundleCreateRequest)load_operation).assetBundle);
            }
            load_operation = null;
        }

        /// <summary>
        /// With no subscriber the loaded bundle would stay in memory with nobody to unload it, so
        /// an error is logged instead of a call.
        /// </summary>
        protected void OnLoadDoneReturn(AssetBundle assetBundle)
        {
            if (OnLoadDone == null)
            {
                Debug.LogError("LoadAssetBundle: Download '" + (assetBundle ? assetBundle.name : string.Empty) + "' has no receiver for OnComplete callback. Is left in memory permanently. It is strongly recommended to manage the downloaded AssetBundles for free resources.");
            }
            else
            {
                OnLoadDone(assetBundle);
            }
        }

        /// <summary>
        /// Used by the synchronous Load; unlike OnLoadDoneReturn it stays silent when nobody is
        /// subscribed.
        /// </summary>
        internal void CallLoadDoneEvent(AssetBundle bundle)
        {
            if (OnLoadDone != null)
            {
                OnLoadDone(bundle);
            }
        }

        /// <summary>
        /// Returns the loader to its not-started state; hash, URL and subscribers are kept.
        /// </summary>
        internal LoadAssetBundle Clear()
        {
            isDone = false;
            loadPrepared = false;
            return this;
        }

        /// <summary>
        /// Reports pause and resume during a real download to analytics, with the last error if
        /// there is one.
        /// </summary>
        private void ApplicationPauseAgent_Event(bool is_pause)
        {
            string msg = "Download " + (is_pause ? "paused: " : "unpaused: ");
            if (string.IsNullOrEmpty(last_error))
            {
                msg += "no errors.";
            }
            else
            {
                msg += last_error;
            }
            AnalyticsManager.LogEvent(AnalyticsEvents.ErrorLog, msg);
        }

        private bool StillWaitReachable()
        {
            return allow_wait_connection && !isDone;
        }

        /// <summary>
        /// Only while no error is recorded: hides the warning panel when the network comes back,
        /// and shows the wait-for-connection text when it is lost and the panel is not already up.
        /// </summary>
        private void HandleNotReachableMessage()
        {
            if (string.IsNullOrEmpty(last_error))
            {
                if (WarningPanel.IsShown)
                {
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        WarningPanel.Hide();
                    }
                }
                else if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    WarningPanel.Show(NetworkReachabilityHandler.LangTextWaitNetworcConnection());
                }
            }
        }

        /// <summary>
        /// The first error of this loader goes to analytics; any later one opens the try-later
        /// dialog, whose accept button quits the application. The text is then kept as last_error.
        /// </summary>
        private void HandleErrorMessage(string new_error)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("LoadAssetBundle: " + new_error + ". URL: " + bundle_url);
            }
            if (string.IsNullOrEmpty(last_error))
            {
                AnalyticsManager.LogEvent(AnalyticsEvents.ErrorLog, "Download EROR: AssetBundle " + new_error);
            }
            else
            {
                WarningPanel.ShowWarningTryLater().OnAccept(Application.Quit);
            }
            last_error = new_error;
        }

        /// <summary>
        /// Only the editor and the macOS and Windows players count; on these GetInstruction stops
        /// at the first failure with null instead of retrying or showing the update dialog.
        /// </summary>
        private bool IsEditorOrStandalone()
        {
            if (Application.isEditor)
            {
                return true;
            }
            switch (Application.platform)
            {
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Loads the manifest bundle and converts the result into its AssetBundleManifest before
    /// passing it on.
    /// </summary>
    public class LoadManifestBundle : LoadAssetBundle
    {
        /// <summary>
        /// Hides the base event: callers subscribe here for the manifest, while the base event
        /// carries the raw bundle to OnBundleLoadDone.
        /// </summary>
        public new event Action<AssetBundleManifest> OnLoadDone;

        public LoadManifestBundle() : this(GetMainManifestURL())
        {

        }

        /// <summary>
        /// Update and try-later dialogs are turned off, so a missing or failing manifest reports
        /// null instead of blocking; waiting for connection stays on.
        /// </summary>
        public LoadManifestBundle(string manifest_url) : base(manifest_url)
        {
            allow_update_app_dialogue = false;
            allow_restart_after_error = false;

            base.OnLoadDone += OnBundleLoadDone;
        }

        public new LoadManifestBundle OnComplete(Action<AssetBundleManifest> callback)
        {
            OnLoadDone += callback;
            return this;
        }

        /// <summary>
        /// Passes the manifest asset, or null when the bundle failed, to subscribers, then clears
        /// them so each is called once per load.
        /// </summary>
        private void OnBundleLoadDone(AssetBundle bundle)
        {
            if (bundle)
            {
                AssetBundleManifest manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");

                if (OnLoadDone != null)
                {
                    OnLoadDone(manifest);
                }

                // The bundle is unloaded a frame later with false, so the manifest object just
                // handed out stays usable.
                NextFrameCall.Add(() => { bundle.Unload(false); });
            }
            else if (OnLoadDone != null)
            {
                OnLoadDone(null);
            }
            OnLoadDone = null;
        }

        /// <summary>
        /// Builds the URL from the localized bundle's path prefix and the platform folder name,
        /// with no language applied.
        /// </summary>
        public static string GetMainManifestURL()
        {
            ManagedBundle bundle = BundlesManager.GetBundle(BundlesManager.localizedBundle);
            string path = bundle.path.prefix;
            string platform = PathInfo.GetPlatformFolderName();
            PathInfo info = new PathInfo(path, platform);
            return info.Path(Language.None);
        }
    }
}
