/*
 * Builds one panel on first use and keeps it across scene loads. Every Show call reuses that
 * panel: it replaces the text, shows or hides the accept button, and clears any earlier accept
 * action. OnAccept must therefore be called after the Show it belongs to. The bilingual texts pick
 * Russian only when the language is Russian.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
    /// <summary>
    /// Kept dialogue with a message and, for the questions, an accept button; created on first use.
    /// </summary>
    public class WarningPanel : MonoBehaviour
    {
        static WarningPanel instance;

        Text message;
        GameObject accept_button;
        Action on_accept;

        public static bool IsShown
        {
            // False when no panel was ever built, so asking does not create one.
            get { return instance && instance.gameObject.activeSelf; }
        }

        /// <summary>
        /// A notice without a button, e.g. while the network is lost.
        /// </summary>
        public static WarningPanel Show(string text)
        {
            return Get().Open(text, false);
        }

        public static void Hide()
        {
            // With no panel built there is nothing to hide, and Get is not called, so no panel is
            // created just to close it.
            if (instance)
                instance.gameObject.SetActive(false);
        }

        public static WarningPanel ShowUpdateApplication()
        {
            return Get().Open(Lang("A new version is required. Please update the application.",
                                   "Требуется новая версия. Пожалуйста, обновите приложение."), true);
        }

        public static WarningPanel ShowWarningTryLater()
        {
            return Get().Open(Lang("The download failed. Please try again later.",
                                   "Не удалось скачать данные. Пожалуйста, попробуйте позже."), true);
        }

        /// <summary>
        /// The action the accept button runs after closing the panel.
        /// </summary>
        public WarningPanel OnAccept(Action action)
        {
            on_accept = action;
            return this;
        }

        static WarningPanel Get()
        {
            if (!instance)
            {
                var panelObject = new GameObject("WarningPanel", typeof(RectTransform));
                DontDestroyOnLoad(panelObject);
                instance = panelObject.AddComponent<WarningPanel>();
                panelObject.AddComponent<Image>();

                var messageObject = new GameObject("Message", typeof(RectTransform));
                messageObject.transform.SetParent(panelObject.transform, false);
                instance.message = messageObject.AddComponent<Text>();

                instance.accept_button = new GameObject("AcceptButton", typeof(RectTransform));
                instance.accept_button.transform.SetParent(panelObject.transform, false);
                instance.accept_button.AddComponent<Image>();
                // The listener is attached only here, when the panel is built, so every click goes
                // through Accept on this one instance.
                instance.accept_button.AddComponent<Button>().onClick.AddListener(instance.Accept);
            }
            return instance;
        }

        WarningPanel Open(string text, bool with_button)
        {
            message.text = text;
            accept_button.SetActive(with_button);
            // Cleared so that an action set for an earlier question never runs for this one.
            on_accept = null;
            gameObject.SetActive(true);
            return this;
        }

        void Accept()
        {
            var action = on_accept;
            // Hiding before the action runs lets the action show the panel again without it being
            // closed straight after.
            Hide();
            if (action != null)
                action();
        }

        internal static string Lang(string english, string russian)
        {
            // Any language but Russian, English included, gets the English text.
            return Languages.GetLanguage() == Languages.Language.Russian ? russian : english;
        }
    }
}
