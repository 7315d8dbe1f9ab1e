#pragma warning disable 0219
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using static Languages;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.AssetBundles
{
    [Flags, Serializable]
    public enum ManifestLogic
    {
        Disabled = 1 << 0,
        CheckLanguages = 1 << 1,
        CheckHashVersion = 1 << 2,
        CheckAll = CheckLanguages | CheckHashVersion
    }

    [Serializable]
    public class ManagedBundle : IDisposable, ISceneOffer
    {
        private const string debug_prefix = "ManagedBundle: ";

        [NonSerialized]
        private AssetBundle bundle;
        private LoadAssetBundle loader;

        public PathInfo path;
        public string[] dependentScenesArray;
        public bool dependentAllScenes;
        public bool localized;
        public bool awakePrepare;
        public bool unloadOnOtherScenes;

        #region Init and properties
        #region Init
        public ManagedBundle(PathInfo path)
        {
            dependentScenesArray = new string[0];
            this.path = path;
        }
        #endregion

        #region Properties
        public bool isLoaded
        {
            // The cast to object skips Unity's overloaded null check, so a bundle destroyed on the
            // native side still counts as loaded until Unload clears the field.
            get { return (object)bundle != null; }
        }

        public float progress
        {
            // A live loader reports its own progress. With no loader, a loaded bundle reports 1
            // and anything else reports 0.
            get
            {
                if (loader != null)
                    return loader.progress;
                else if (isLoaded)
                    return 1;
                else
                    return 0;
            }
        }

        public string name
        {
            get
            {
                // With no loader the name comes from path.postfix: localized bundles get the
                // language prefixed, e.g. language "English" and postfix "/ui" give "English/ui".
                // Otherwise everything before the last '/' is cut, keeping the slash, so "a/b/ui"
                // gives "/ui".
                if (loader == null)
                {
                    string name = path.postfix;
                    if (localized)
                        name = LocalizationManager.GetLanguage().ToString() + name;
                    else
                    {
                        int i = name.LastIndexOf('/');
                        if (i >= 0)
                            return name.Remove(0, i); 
                    }
                    return name; 
                }
                else
                    return Path.GetFileName(loader.identifier);
            }
        }
        #endregion
        #endregion

        public ILoadable GetLoader()
        {
            return PrepareLoader();
        }

        /// <summary>
        /// After bundle load this callback will be used with result bundle
        /// </summary>
        /// <param name="callback">Action whit result of loaded this bundle</param>
        public ManagedBundle OnComplete(Action<AssetBundle> callback)
        {
            PrepareLoader().OnLoadDone += callback;
            return this;
        }
        public ManagedBundle Unsubscripted(Action<AssetBundle> callback)
        {
            if (loader != null)
                loader.OnLoadDone -= callback;
            return this;
        }
        /// <summary>
        /// If started downolading of bundle and it will Lost connection to network, you can pause downloading until rigth network connection appears
        /// and continuing download when network available
        /// </summary>
        /// <param name="wait_connection">Is wish pause downloading</param>
        public ManagedBundle WaitNetworkReachable(bool wait_connection)
        {
            PrepareLoader().allow_wait_connection = wait_connection;
            return this;
        }
        /// <summary>
        /// If downloading is error and this ongoing because macros in web url are not user's platform, then we can show update application dialog window
        /// </summary>
        /// <param name="allow">Is allow show dialog</param>
        public ManagedBundle AllowUpdateApp(bool allow)
        {
            PrepareLoader().allow_update_app_dialogue = allow;
            return this;
        }
        /// <summary>
        /// If downloading is error, we can try repeat only after restart application 
        /// </summary>
        /// <param name="allow">Is allow show dialog</param>
        public ManagedBundle AllowRestartAfterError(bool allow)
        {
            PrepareLoader().allow_restart_after_error = allow;
            return this;
        }
        /// <summary>
        /// For reloading and resaving bundles and version you can increase staring version 
        /// number to check actual hash by this staring version and server web-url macros
        /// </summary>
        public ManagedBundle SetHash(Hash128 hash)
        {
            PrepareLoader().SetHash(hash);
            return this;
        }
        public void SetHash(AssetBundleManifest manifest)
        {
            // A null manifest leaves the hash unchanged.
            if ((object)manifest != null)
                PrepareLoader().SetHash(manifest.GetAssetBundleHash(name));
        }
        /// <summary>
        /// Use this data for result of Clone Bundle or replacing URL web-address  
        /// in case of existing difference URL data in configurations file
        /// </summary>
        /// <param name="target">Langs data</param>
        public ManagedBundle SetTargetLang(Language target)
        {
            // Points the loader at this language's path, or creates the loader with that path, and
            // triggers the manifest hash check again when enabled.
            PrepareLoader(path.Path(target));
            return this;
        }
        /// <summary>
        /// Use for check - is current bundle cached in this session 
        /// </summary>
        public bool IsCached()
        {
            bool cached = PrepareLoader().IsCached();
            if (BundlesManager.settings.debug_mode)
                Debug.Log("ManagedBundle: Cached " + cached);
            return cached;
        }
        public bool IsCached(Language target, Hash128 hash)
        {
            // Checks the cache directly by path and hash without creating a loader.
            bool cached = Caching.IsVersionCached(path.Path(target), hash);
            if (BundlesManager.settings.debug_mode)
                Debug.Log("ManagedBundle: Cached " + cached);
            return cached;
        }
        /// <summary>
        /// After loading done, bundle will be Cached and when level will be destroyed
        /// in case of existing callback -->  loaderd event this bundle memory will be unload too not
        /// and will be unloaded only if not scenes exists to unload this bundle in it 
        /// configuration file declared
        /// </summary>
        public ManagedBundle LoadForNextScene()
        {
            if (IsNeedLoadBundleAgain())
                PrepareLoader().Preload();
            return this;
        }
        /// <summary>
        /// Construction for upload only in memory first and download from server 
        /// after timer logic check service wil call OnLoadDone event 
        /// </summary>
        public AssetBundle Load()
        {
            if (IsNeedLoadBundleAgain())
                return PrepareLoader().Load();
            return bundle;
        }
        public ManagedBundle LoadAsync()
        {
            if (IsNeedLoadBundleAgain())
                PrepareLoader().LoadAsync();
            return this;
        }
        /// <summary>
        /// After loading done, bundle will be Cached and when any level were loaded
        /// bundle service will be call OnLoadDone event and bundle from memory will be automouosly unload
        ///      Resources.UnloadUnusedAssets();
        /// </summary>
        public ManagedBundle LoadOnZeroScene()
        {
            if (IsNeedLoadBundleAgain())
                PrepareLoader().LoadOnZeroScene();
            return this;
        }
        bool IsNeedLoadBundleAgain()
        {
            // Without a loader a loaded bundle is reused as it is, and anything else starts a load
            // through a new loader.
            if (loader == null)
                return !isLoaded;
            
            // If the loaded bundle already has the current name, it is reused: subscribers still
            // receive OnLoadDone with it, and no second load starts.
            if (isLoaded && bundle.name == name)
            {
                loader.CallLoadDoneEvent(bundle); // Maybe will be use same bundle with more one directives to load.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Manually unload bundle (downloaded fron server or in memory) and abort it loading process
        /// </summary>
        /// <param name="unloadAllLoadedObjects">No needs a refresh from server.
        /// AssetBundle.Unload(true) allows you to free the memory from compressed asset bundle data 
        /// and all loaded Objects aswell At the cost that if you need those objects again, 
        /// Unity will have to read them from disk again.
        /// </param>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (BundlesManager.settings.debug_mode)
                Debug.Log("ManagedBundle: Unload from memory " + bundle);

            // The Unity bool check skips both missing and destroyed bundles, so calling this twice
            // is harmless.
            if (bundle)
            {
                bundle.Unload(unloadAllLoadedObjects);
                bundle = null;
            }
        }
        /// <summary>
        /// Aboerting loading from source server
        /// </summary>
        public void AbortLoad()
        {
            if (loader != null)
            {
                loader.Dispose();
                loader = null;
            }
        }

        /// <summary>
        /// Aboerting loading and ereasing memory for current bundle 
        /// </summary>
        public void Dispose()
        {
            // Aborting first keeps a running load from delivering a bundle after the unload.
            // Objects already loaded from the bundle are kept, because false is passed.
            AbortLoad();
            Unload(false);
        }

        #region LoadAssetBundle
        #region PrepareLoader
        internal LoadAssetBundle PrepareLoader(string url = "")
        {
            // множество бандлов могут указывать на один url
            // нам нужен как можно меньше копий лоадера. Лоадер будет сообщать о своих дополнительных зависимостях.
            if (loader == null)
            {
                // An empty url means the path for the current language (or English when not
                // localized), which ToString gives.
                loader = new LoadAssetBundle(url.Length == 0 ? ToString() : url);
                loader.OnComplete(OnBundleLoaded);
                // dependentAllScenes still passes the array, which may be empty, so
                // SetNecessaryFor is reached whenever the flag is set.
                if (dependentAllScenes || (dependentScenesArray != null) && (dependentScenesArray.Length > 0))
                    loader.SetNecessaryFor(dependentScenesArray);
                
                // we need data of finish handling processed dependences manifest files
                if (BundlesManager.settings.manifest_state.HasState(ManifestLogic.CheckHashVersion))
                    MainManifest.GetManifest(SetHash);
            }
            else if (url.Length > 0)
            {
                // Changing the url on an existing loader needs the hash fetched again, because the
                // manifest hash is looked up by name.
                loader.SetURL(url);
                if (BundlesManager.settings.manifest_state.HasState(ManifestLogic.CheckHashVersion))
                    MainManifest.GetManifest(SetHash);
            }
            return loader;
        }
        #endregion

        #region States
        private void OnBundleLoaded(AssetBundle bundle)
        {
            if ((object)bundle == null)
            {
                if (BundlesManager.settings.debug_mode)
                    Debug.Log("ManagedBundle: OnBundleLoaded is Null");
                return;
            }
            // это тот же бандл из памяти, загруженный из FileSystem, что мы уже грузили. - в том случае, когда оджидание загрузки разное.
            Unload(true);
            this.bundle = bundle;

            // A bundle that unloads on other scenes keeps its loader and registers as a scene
            // offer, so TryShow can preload it again later. Otherwise the loader is dropped, and
            // the next PrepareLoader call builds a new one.
            if (unloadOnOtherScenes && !dependentAllScenes)
                SceneLoaderBase.AddOffer(this);
            else
                loader = null;

            if (BundlesManager.settings.debug_mode)
                Debug.Log("ManagedBundle: Loaded in memory " + bundle);
        }
        #endregion

        #endregion
        #region Advanced
        /// <summary>
        /// Main method - you whant load some Asset from bundle (like Prefab or Sriped Text) - use this method
        /// and no need bundle instances for this thing, becouse many notifications will be loging in console
        /// about property was reimportant external bundle and depends on internal bundle, and etc..
        /// </summary>
        /// <typeparam name="T"> Object type for load from name only </typeparam>
        /// <param name="name">path to object for load or name only</param>
        /// <param name="result">loaded object</param>
        /// <returns>Description was object right loaded or not</returns>
        public bool TryLoadAsset<T>(string name, out T result) where T : UnityEngine.Object
        {
            if (isLoaded)
            {
                // LoadAsset returns null when the asset is missing, and the implicit Unity bool
                // conversion turns that into false.
                result = bundle.LoadAsset<T>(name);
                return result;
            }
            Debug.LogWarning("ManagedBundle: TryLoadAsset can't find asset because Language bundle are not loaded.");
            result = null;
            return false;
        }
        /// <summary>
        /// With next change scenes we need check all bundle for not necessarry condition like 
        /// "Is Scene List doesn't contane current scene" and unload to free some resources
        /// </summary>
        int ISceneOffer.priority { get { return 500; } }
        /// <summary>
        /// With no scene list, or with dependentAllScenes set, the bundle has nothing to decide per
        /// scene.
        /// </summary>
        bool ISceneOffer.IsEmpty()
        {
            return dependentAllScenes || dependentScenesArray == null || dependentScenesArray.Length == 0;
        }
        bool ISceneOffer.IsValid()
        {
            // Invalid only while a loader is kept for a bundle that does not unload on other
            // scenes.
            return unloadOnOtherScenes || loader == null;
        }
        OfferReply ISceneOffer.TryShow(string current_scene, string target_scene)
        {
            // Reloading the same scene changes nothing. On a real change, the bundle unloads if
            // the target is not in its scene list, or preloads through a cleared loader if it is.
            if (current_scene != target_scene)
            {
                // ScenesList returns the raw array, so a null array would throw here. IsEmpty
                // reports such a bundle as empty.
                bool target_is_dependence = ScenesList().Contains(target_scene);
                if (isLoaded)
                {
                    if (!target_is_dependence)
                        Unload(false);
                }
                else
                {
                    if (target_is_dependence)
                        PrepareLoader().Clear().Preload();
                }
            }
            // Never requests a scene of its own; OfferScene also returns null.
            return OfferReply.UnSpecified;
        }
        public ICollection<string> ScenesList()
        {
            return dependentScenesArray;
        }
        string ISceneOffer.OfferScene()
        {
            return null;
        }
        #endregion

        #region Override
        public override string ToString()
        {
            // Non-localized bundles always resolve to the English path.
            if (localized)
                return path.Path(LocalizationManager.GetLanguage());
            return path.Path(Language.English);
        }
        public override bool Equals(object obj)
        {
            ManagedBundle bundle = obj as ManagedBundle;
            if (bundle == null)
                return false;
            // Equality and the hash code use path only, so two instances with different flags or
            // load state are equal when their paths match.
            return this.path == bundle.path;
        }
        public override int GetHashCode()
        {
            return this.path.GetHashCode();
        }

        public static bool operator ==(ManagedBundle bundle1, ManagedBundle bundle2)
        {
            // Casts to object keep the null checks from calling this operator again.
            bool bundle1IsNull = (object)bundle1 == null;
            bool bundle2IsNull = (object)bundle2 == null;

            if (bundle1IsNull != bundle2IsNull)
                return false;
            if (bundle1IsNull)
                return true;

            return bundle1.path == bundle2.path;
        }
        public static bool operator !=(ManagedBundle bundle1, ManagedBundle bundle2)
        {
            return !(bundle1 == bundle2);
        }
        #endregion
    }
}
#pragma warning restore 0219
