/*
 * Plays the configured click sound and a vibration on each pointer click over this element while
 * the flag is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using OBTAVEL.Audio;

namespace OBTAVEL
{
    [AddComponentMenu("Audio/Click Sound", 100)]
    public class ButtonClickSound : MonoBehaviour, IPointerClickHandler
    {

        private bool isEnabled = true;

        /// <summary>
        /// Backed by its own field, so clearing it mutes clicks without stopping the component.
        /// </summary>
        public bool enabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        /// <summary>
        /// Static, so callable without a click.
        /// </summary>
        public static void Play()
        {
            AudioControllerBase.Play(OBTAVELSettings.settings.click_btn_sound).IgnorePause(true).Start();
            Vibration.Vibrate(20);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isEnabled)
                Play();
        }
    }
}
