/*
 * Sends analytics events through the Spil tracking API. Each LogEvent overload builds a custom
 * event, attaches zero, one or two parameters and tracks it only when Spil reports it is
 * initialised; otherwise the call does nothing. Enum events and parameters are sent under their
 * ToString() names. The two purchase methods call the IAP tracking calls without that
 * initialisation check.
 */
using SpilGames.Unity.Base.Implementations.Tracking;

namespace Analytic
{
    public sealed class AnalyticsSender
    {
        public static void LogEvent(string analyticsEvent, string key, int value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent).AddCustomParameter(key, value).Track();
            }
        }

        public static void LogEvent(AnalyticsEvents analyticsEvent)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent.ToString()).Track();
            }
        }

        public static void LogEvent(AnalyticsEvents analyticsEvent, AnalyticsParameters parameter, string value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent.ToString()).AddCustomParameter(parameter.ToString(), value).Track();
            }
        }

        public static void LogEvent(AnalyticsEvents analyticsEvent, AnalyticsParameters parameter, float value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent.ToString()).AddCustomParameter(parameter.ToString(), value).Track();
            }
        }

        public static void LogEvent(AnalyticsEvents analyticsEvent, AnalyticsParameters parameter, int value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent.ToString()).AddCustomParameter(parameter.ToString(), value).Track();
            }
        }

        public static void LogEvent(AnalyticsEvents analyticsEvent, string key)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                // The key is sent with an empty string value, so only the key's presence carries
                // information.
                SpilTracking.CustomEvent(analyticsEvent.ToString()).AddCustomParameter(key, string.Empty).Track();
            }
        }

        public static void LogEvent(string analyticsEvent, string key, double value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent).AddCustomParameter(key, value).Track();
            }
        }

        public static void LogEvent(string analyticsEvent, string key, float value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent).AddCustomParameter(key, value).Track();
            }
        }

        public static void LogEvent(string analyticsEvent, string key, object value)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent).AddCustomParameter(key, value).Track();
            }
        }

        /// <summary>
        /// Adds two parameters to one event, in the order given.
        /// </summary>
        public static void LogEvent(string analyticsEvent, string key, object value, string additionalKey, object additionalValue)
        {
            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(analyticsEvent)
                            .AddCustomParameter(key, value)
                            .AddCustomParameter(additionalKey, additionalValue)
                            .Track();
            }
        }

        /// <summary>
        /// Unlike the LogEvent overloads, this is not gated on Spil.IsInited.
        /// </summary>
        public static void LogPurchaseRestoreEvent(string skuId, string transactionID, string originalPurchaseDate)
        {
            SpilTracking.IAPRestored(skuId, transactionID, originalPurchaseDate).Track();
        }

        public static void LogPurchaseEvent(string skuId, string transactionID)
        {
            // The IAP purchase is tracked before the initialisation check; only the extra custom
            // event with the SKU as SkinId is gated.
            SpilTracking.IAPPurchased(skuId, transactionID).Track();

            if (SpilGames.Unity.Spil.IsInited)
            {
                SpilTracking.CustomEvent(AnalyticsEvents.IapPurchase.ToString())
                            .AddCustomParameter(AnalyticsParameters.SkinId.ToString(), skuId)
                            .Track();
            }
        }
    }
}
