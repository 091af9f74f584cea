/*
 * Logs the GDPR acceptance analytics event when its accept button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Analytic;

namespace Zombies.UI
{
    public sealed class PrivacyPolicyView : MonoBehaviour
    {
        public void OnAcceptButonClicked()
        {
            AnalyticsSender.LogEvent(AnalyticsEvents.GDPRAccept);
        }
    }
}
