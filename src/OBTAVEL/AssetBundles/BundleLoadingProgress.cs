using static Languages;
using OBTAVEL.Localization;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// Marks a field as bundle index in storage.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class BundleIndexAttribute : PropertyAttribute
    {
        public BundleIndexAttribute()
        {

        }
    }

    /// <summary>
    /// Bundle loading progress indicator. You can point to UI items in the editor and value will be displayed. Must be attached to any MonoBehaviour.
    /// </summary>
    public abstract class BundleLoadingProgress : BundleBehaviour
    {
        /// <summary>
        /// Bundle index in storage 
        /// </summary>
        [BundleIndex]
        public int bundle;
        /// <summary>
        /// UI progress bar. Fill Amount method will be used. Be careful if object is not Image type Editor select will be wiped.
        /// </summary>
        [Header("Image and Text can be empty.")]
        public Image progress;
        /// <summary>
        /// UI percents text. Value will be displayed in [ 1 - 100% ] format. Be careful if object is not Text type Editor select will be wiped.
        /// </summary>
        public Text percent;

        /// <summary>
        /// Cached from BundlesManager in Awake. Update reads it every frame with no null check, so
        /// Awake must have run and the index must be inside settings.bundles.
        /// </summary>
        private ManagedBundle managedBundle;
        private float lastValue;

        protected void Awake()
        {
            if (EditorOBTAVELSettings.AllowedAssetBundles())
            {
                managedBundle = BundlesManager.GetBundle(bundle);
            }
            else
            {
                // Removes only this component when asset bundles are not allowed. Update never
                // runs against a null managedBundle.
                Destroy(this);
                return;
            }
        }

        protected void Update()
        {
            float value = managedBundle.progress;

            // Exact float compare is enough. The UI is only rewritten when progress changes, which
            // avoids a text allocation every frame.
            if (lastValue == value)
            {
                return;
            }

            if (progress)
            {
                progress.fillAmount = value;
            }
            if (percent)
            {
                // At exactly 1 the text is blanked instead of showing "100%". For example, 0.456
                // shows "45%" because the cast truncates.
                if (value == 1)
                {
                    percent.text = " ";
                }
                else
                {
                    percent.text = ((int)(value * 100)) + "%";
                }
            }
            if (value == 1)
            {
                // Deferred to the next frame. It runs once for each change that reaches 1, so
                // OnDone can fire again after progress drops and returns to 1.
                NextFrameCall.Add(OnDone);
            }
            lastValue = value;
        }

        protected virtual void OnDone()
        {

        }
    }

    /// <summary>
    /// Attach to any object for specific bundle loading progress.
    /// </summary>
    [RequireComponent(typeof(LangButton))]
    public abstract class LanguageBundleProgress : BundleLoadingProgress
    {
        private LangButton langButton;

        /// <summary>
        /// This hides the base Awake. Unity calls this one, so base.Awake must be called
        /// explicitly.
        /// </summary>
        new protected void Awake()
        {
            if (EditorOBTAVELSettings.AllowedAssetBundles())
            {
                base.Awake();
                langButton = GetComponent<LangButton>();
                // progress must be assigned for this subclass, although the base allows it to be
                // empty. The bar stays hidden until a target language is chosen.
                progress.enabled = false;
            }
            else
            {
                // Only disables, while the base destroys. That keeps the OnTargetChanged
                // subscription in Start harmless.
                enabled = false;
            }
        }

        protected void Start()
        {
            // Subscribes only when storage is bundle-based. OnDestroy repeats the same cast so the
            // unsubscribe matches.
            LocalizationBundles local = LocalizationManager.storage as LocalizationBundles;

            if (local != null)
            {
                local.OnTargetChanged += OnTargetChanged;
            }
        }

        protected void OnDestroy()
        {
            LocalizationBundles local = LocalizationManager.storage as LocalizationBundles;

            if (local != null)
            {
                local.OnTargetChanged -= OnTargetChanged;
            }
        }

        private void OnTargetChanged(Language target)
        {
            // Greys the button and shows the target language's sprite as the progress fill while
            // that language downloads.
            langButton.GetButtonImage().color = Color.grey;
            progress.enabled = true;
            progress.sprite = langButton.GetLangSprite(target);
            // Re-enables Update, which may have been disabled in Awake.
            enabled = true;
        }

        protected override void OnDone()
        {
            base.OnDone();
            langButton.GetButtonImage().color = Color.white;
            progress.sprite = null;
            progress.enabled = false;
        }
    }
}
