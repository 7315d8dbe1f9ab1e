using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Holds loads back while the device has no network.
    /// </summary>
    public static class NetworkReachabilityHandler
    {
        /// <summary>
        /// Waits, with the waiting text on the warning panel, while the network is unreachable and
        /// still_wait holds.
        /// </summary>
        public static IEnumerator WaitAllowLoading(Func<bool> still_wait)
        {
            bool shown = false;
            while (Application.internetReachability == NetworkReachability.NotReachable && still_wait())
            {
                if (!shown)
                {
                    WarningPanel.Show(LangTextWaitNetworcConnection());
                    shown = true;
                }
                yield return null;
            }
            if (shown)
                WarningPanel.Hide();
        }

        public static string LangTextWaitNetworcConnection()
        {
            return WarningPanel.Lang("No network connection. Waiting for connection...",
                                     "Нет соединения с сетью. Ожидание подключения...");
        }
    }
}
