/*
 * Forwards EventSystem pointer clicks on this object to subscribed callbacks, unless a local flag
 * switches forwarding off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
namespace OBTAVEL {
    [AddComponentMenu("")]
    public class PointerClickHandler : MonoBehaviour, IPointerClickHandler {

#region interface

        public event Action<PointerEventData> click;

#endregion

#region station methods

        /// <summary>
        /// Clicks are dropped while isEnabled is false.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
            if(isEnabled) {
                Click(eventData);
            }
        }

#endregion

#region methods
        /// <summary>
        /// Returns this component so registrations can be chained.
        /// </summary>
        public PointerClickHandler OnClick(Action<PointerEventData> click) { this.click += click; return this; }
        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        public virtual void Click(PointerEventData eventData) { if(click != null) { click(eventData); } }
#endregion

#region fields and properties

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        bool isEnabled = true;

#endregion
    }
}
