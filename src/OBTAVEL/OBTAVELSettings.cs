/*
 * Keeps the framework's project-wide values in one lazily found object. The first read of settings
 * looks for the asset in Resources, and later reads return that same object, so
 * EditorOBTAVELSettings and any other reader see one shared set of values.
 */
using UnityEngine;
using OBTAVEL.Audio;
using OBTAVEL.SceneManagement;
using static Languages;

namespace OBTAVEL
{
    /// <summary>
    /// The framework's project settings: the "OBTAVELSettings" asset in Resources, or these
    /// defaults when the project has none.
    /// </summary>
    public class OBTAVELSettings : ScriptableObject
    {
        private static OBTAVELSettings instance;

        public static OBTAVELSettings settings
        {
            get
            {
                // Uses Unity's object test, so an instance that was destroyed also counts as
                // missing and is looked up again.
                if (!instance)
                {
                    instance = Resources.Load<OBTAVELSettings>("OBTAVELSettings");
                    // Without the asset, a fresh in-memory object is made from the field
                    // initialisers below; it is not saved as an asset.
                    if (!instance) instance = CreateInstance<OBTAVELSettings>();
                }
                return instance;
            }
        }

        [Header("Audio")]
        public string click_btn_sound = "click";
        public bool audio_controller_debug = false;
        /// <summary>
        /// One entry per StreamGroup, in its order: FX, VOICE, MUSIC, AMBIENT, CUTSCENES.
        /// </summary>
        public AudioGroupSettings[] audio_groups =
        {
            new AudioGroupSettings(),
            new AudioGroupSettings(),
            new AudioGroupSettings { isMusicLike = true },
            new AudioGroupSettings { isMusicLike = true },
            new AudioGroupSettings()
        };

        [Header("Asset bundles and languages")]
        public bool asset_bundle_storage_enabled = true;
        public uint global_assets_version = 1;
        public Language[] available_languages = { Language.English, Language.Russian };
        public Language[] localized_local_storage = { Language.English };
        public Language audio_standard_lang = Language.English;

        [Header("Scenes")]
        public bool async_load = true;
        /// <summary>
        /// An empty array rather than null, so code can loop over the splash scenes even when there
        /// are none.
        /// </summary>
        public string[] splash_scenes = new string[0];
        public string first_scene_name = "MainMenu";
        public float splash_duration = 2f;
        public float transition_duration = 0.5f;
        public TransitionMethod transition_method = TransitionMethod.Fade;
    }
}
