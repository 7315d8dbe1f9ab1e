/*
 * Sound storage for localization that loads one language bundle and one shared non-language bundle
 * and fills the inherited sound dictionaries from their AudioClips. Construction asks MainManifest
 * for the manifest; the answer starts the non-language load, may replace the available language
 * list from the manifest's bundle names, and then picks the detected or overridden language.
 * Switches go through InitLanguage(Language), which tracks target_lang apart from the inherited
 * loaded_lang, raises OnTargetChanged for progress widgets and loads the localized bundle. Its
 * result returns through InitLanguage(AssetBundle), which can fall back to English, and
 * LoadAudioAsync finally marks the language ready.
 */
using static Languages;
using OBTAVEL.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace OBTAVEL.AssetBundles
{
    public class LocalizationBundles : LocalizationStorage
    {
        /// <summary>
        /// Raised with the new target whenever a switch starts or is reverted;
        /// LanguageBundleProgress listens to show its loading state.
        /// </summary>
        public event Action<Language> OnTargetChanged;

        /// <summary>
        /// Language being loaded or last requested; it differs from loaded_lang while a switch is
        /// running, which IsLanguageReady relies on.
        /// </summary>
        private Language target_lang;

        public LocalizationBundles()
        {
            MainManifest.GetManifest(InitMainManifest);
        }
        
        /// <summary>
        /// Before any target is chosen, falls back to language detection instead of returning None.
        /// </summary>
        public override Language GetLoadedLang()
        {
            if (target_lang == Language.None)
            {
                return Languages.DetectLanguage(true);
            }
            return target_lang;
        }

        public override bool IsLanguageReady()
        {
            return target_lang == loaded_lang && base.IsLanguageReady();
        }

        /// <summary>
        /// Left empty: initialization starts from the manifest callback set up in the constructor.
        /// </summary>
        public override void InitLanguage()
        {
        }

        private void InitMainManifest(AssetBundleManifest manifest)
        {
            ManagedBundle nonlang = BundlesManager.GetBundle(BundlesManager.nonLocalizedBundle);
            nonlang.OnComplete(InitNonLanguage);

            // Available languages are replaced only when a manifest arrived and the settings ask
            // for language checks; a null list from GetAvailableInManifes leaves them as they
            // were.
            if (manifest && BundlesManager.settings.manifest_state.HasState(ManifestLogic.CheckLanguages))
            {
                Language[] ini_langs = GetAvailableInManifes(manifest);
                if (ini_langs != null)
                {
                    OBTAVELSettings.settings.available_languages = ini_langs;
                }
            }
            nonlang.LoadOnZeroScene();
            // Detection runs without the flag GetLoadedLang passes, and an override may replace
            // its result before loading.
            Language detected_lang = Languages.DetectLanguage(false);
            detected_lang = Languages.GetOverrideLanguage(detected_lang);
            InitLanguage(detected_lang);
        }

        public override void InitLanguage(Language required_lang)
        {
            // A request for the language that is already the target is ignored, so it does not
            // restart the load.
            if (target_lang == required_lang)
            {
                return;
            }

            // A previous target means a localized load may be running, and it is aborted before
            // the new one is set up.
            if (target_lang != Language.None)
            {
                BundlesManager.GetBundle(BundlesManager.localizedBundle).AbortLoad();
            }

            // Availability is checked only once the manifest is loaded; before that any language
            // is attempted. Example: with nothing loaded and an unavailable language requested,
            // the request becomes English; with a language already loaded, that language stays and
            // listeners are told the target went back to it.
            if (MainManifest.GetState() == MainManifest.State.Loaded)
            {
                if (!Languages.IsAvailable(required_lang))
                {
                    if (loaded_lang == Language.None)
                    {
                        if (required_lang == Language.English)
                        {
                            Debug.LogError("LocalizationManager: Initialization language are skipped because " + Language.English.ToString() + " and " + required_lang.ToString() + " bundles not found.");
                            return;
                        }
                        required_lang = Language.English;
                    }
                    else
                    {
                        target_lang = loaded_lang;
                        if (OnTargetChanged != null)
                        {
                            OnTargetChanged(target_lang);
                        }
                        return;
                    }
                }
            }

            target_lang = required_lang;
            if (OnTargetChanged != null)
            {
                OnTargetChanged(target_lang);
            }

            if (loaded_lang != required_lang)
            {
                // Failure dialogs are allowed only when the manifest confirmed availability or the
                // target is English, the last fallback; otherwise an HTTP error or missing version
                // reports null without a dialog, which lets InitLanguage(AssetBundle) fall back.
                bool show_dialogue_content = MainManifest.GetState() == MainManifest.State.Loaded || target_lang == Language.English;
                ManagedBundle loc_bundle = BundlesManager.GetBundle(BundlesManager.localizedBundle);
                loc_bundle.SetTargetLang(target_lang).OnComplete(InitLanguage).AllowRestartAfterError(show_dialogue_content).AllowUpdateApp(show_dialogue_content).LoadOnZeroScene();
            }
        }

        public void InitLanguage(AssetBundle loaded_bundle)
        {
            if (!loaded_bundle)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("LocalizationManager: InitLanguage failure - AssetBundle is null!");
                }
                // The first load failed for a language other than English: outside the editor the
                // target is cleared, so the equality check and the abort in InitLanguage(Language)
                // are skipped, and English is requested.
                if (loaded_lang == Language.None && target_lang != Language.English)
                {
                    if (!Application.isEditor)
                    {
                        target_lang = Language.None;
                        InitLanguage(Language.English);
                    }
                }
                else if (loaded_lang != Language.None)
                {
                    // A failed switch keeps the loaded language as the target.
                    target_lang = loaded_lang;
                }
            }
            else
            {
                // Constructing the helper starts the clip loading; no reference to it is kept
                // here.
                new LoadAudioAsync(true, this, loaded_bundle);
            }
        }

        /// <summary>
        /// Clears localized sounds, unloads the localized bundle together with its loaded objects,
        /// and resets both languages so the next InitLanguage call loads again.
        /// </summary>
        public void LanguageBundleFreeMemory()
        {
            language_sounds.Clear();
            BundlesManager.GetBundle(BundlesManager.localizedBundle).Unload(true);
            loaded_lang = Language.None;
            target_lang = Language.None;
        }

        public void InitNonLanguage(AssetBundle loaded_bundle)
        {
            if (!loaded_bundle)
            {
                Debug.LogError("LocalizationManager: InitNonLanguage failure - AssetBundle is null!");
            }
            else
            {
                new LoadAudioAsync(false, this, loaded_bundle);
            }
        }

        [Obsolete("Deprecated! Use BundlesManager.GetBundle().LoadAsset() instead", true)]
        public bool TryLoadAssetLang<T>(string name, out T result) where T : UnityEngine.Object
        {
            result = default(T);
            return false;
        }

        [Obsolete("Deprecated! Use BundlesManager.GetBundle().LoadAsset() instead", true)]
        public bool TryLoadAssetNonLang<T>(string name, out T result) where T : UnityEngine.Object
        {
            result = default(T);
            return false;
        }

        [Obsolete("Deprecated! Use BundlesManager.GetBundle(0).path.Path(language) instead")]
        public static string GetLangBundlePath(Language language)
        {
            if (Language.None == language)
            {
                return string.Empty;
            }
            return BundlesManager.GetBundle(BundlesManager.localizedBundle).path.Path(language);
        }

        public static Language[] GetAvailableInManifes(AssetBundleManifest manifest)
        {
            if (manifest)
            {
                string[] manifes_all = manifest.GetAllAssetBundles();
                // Each bundle name has the localized postfix cut off and the rest parsed as a
                // Language ignoring case. Example: with postfix ".locale" (7 characters),
                // "english.locale" becomes "english". Names shorter than the postfix or not naming
                // a language throw and are skipped by the empty catch. The list starts from the
                // locally stored languages and duplicates are not added.
                int postfix_len = BundlesManager.GetBundle(BundlesManager.localizedBundle).path.postfix.Length;
                List<Language> ini_langs = new List<Language>(OBTAVELSettings.settings.localized_local_storage);

                for (int i = 0; i < manifes_all.Length; i++)
                {
                    try
                    {
                        string lang_name = manifes_all[i].Remove(manifes_all[i].Length - postfix_len);
                        Language lang = (Language)Enum.Parse(typeof(Language), lang_name, true);
                        if (!ini_langs.Contains(lang))
                        {
                            ini_langs.Add(lang);
                        }
                    }
                    catch
                    {

                    }
                }
                return ini_langs.ToArray();
            }

            if (Debug.isDebugBuild && Application.isPlaying)
            {
                Debug.LogWarning("LocalizationManager: Main Asset Bundle Manifest are not found and added available languages skipped.\nAsset Bundle with main Manifest must be placed: " + LoadManifestBundle.GetMainManifestURL());
            }
            // Null tells the caller to keep its current language list.
            return null;
        }

        /// <summary>
        /// Loads all AudioClips of one bundle into the handler's localized or shared sound
        /// dictionary.
        /// </summary>
        private class LoadAudioAsync
        {
            public bool localized;
            public LocalizationBundles handler;

            public LoadAudioAsync(bool localized, LocalizationBundles handler, AssetBundle bundle)
            {
                this.localized = localized;
                this.handler = handler;

                // In the editor outside scene 0 the clips load synchronously; elsewhere
                // LoadAllAssetsAsync is used and BufferClips runs from the completion callback.
                if (Application.isEditor)
                {
                    if (SceneManager.GetActiveScene().buildIndex != 0)
                    {
                        UnityEngine.Object[] res = bundle.LoadAllAssets<AudioClip>();
                        BufferClips(res);
                        return;
                    }
                }
                Utils.OnComplete(bundle.LoadAllAssetsAsync<AudioClip>(), OnComplite);
            }

            private void OnComplite(AsyncOperation operation)
            {
                UnityEngine.Object[] res = ((AssetBundleRequest)operation).allAssets;
                BufferClips(res);
            }

            private void BufferClips(UnityEngine.Object[] res)
            {
                if (res == null || res.Length == 0)
                {
                    Debug.LogError("LocalizationManager: " + (localized ? "Localized" : "Non-Localized") + " AssetBundle have no AudioClips");
                }
                else
                {
                    // The chosen dictionary is emptied first, so clips from a previously loaded
                    // language do not remain.
                    Dictionary<string, AudioClip> store = localized ? handler.language_sounds : handler.nonlanguage_sounds;
                    store.Clear();
                    for (int i = 0; i < res.Length; i++)
                    {
                        handler.AddSound((AudioClip)res[i], store);
                    }
                }
                // The localized bundle marks ready even when no clips were found, so a broken bundle
                // does not hang the loading state.
                if (localized)
                    handler.SetReadyLanguage(handler.target_lang);
            }
        }
    }
}
