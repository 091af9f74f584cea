/*
 * Shows three popup windows assigned in the Inspector and wires their buttons once in Awake.
 * OnRatePopUp, OnDialogPopUp and OnMessagePopUp only set texts and activate their window, and each
 * window's own buttons close it again. Rating or choosing never stores -1 under the rate key,
 * while later only hides the window. Yes in the dialog calls Application.Quit whatever question
 * was shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Zombies.Application;

namespace Zombies.UI
{
    /// <summary>
    /// Popup windows: the rate prompt, a yes/no question whose yes quits the game, and a message
    /// with OK.
    /// </summary>
    public sealed class PopupView : MonoBehaviour
    {
        [SerializeField]
        private GameObject rateWindow = null;
        [SerializeField]
        private Button rateButton = null;
        [SerializeField]
        private Button rateLaterButton = null;
        [SerializeField]
        private Button rateNeverButton = null;
        [SerializeField]
        private string storeUrl = "https://play.google.com/store/apps/details?id=";

        [SerializeField]
        private GameObject dialogWindow = null;
        [SerializeField]
        private Text dialogTitle = null;
        [SerializeField]
        private Text dialogMessage = null;
        [SerializeField]
        private Button yesButton = null;
        [SerializeField]
        private Button noButton = null;

        [SerializeField]
        private GameObject messageWindow = null;
        [SerializeField]
        private Text messageTitle = null;
        [SerializeField]
        private Text messageText = null;
        [SerializeField]
        private Button okButton = null;

        private void Awake()
        {
            rateButton.onClick.AddListener(OnRateButtonClicked);
            rateLaterButton.onClick.AddListener(() => rateWindow.SetActive(false));
            rateNeverButton.onClick.AddListener(CloseRatePopUp);
            // Unity ignores Quit in the Editor, so there yes leaves the dialog open.
            yesButton.onClick.AddListener(UnityEngine.Application.Quit);
            noButton.onClick.AddListener(() => dialogWindow.SetActive(false));
            okButton.onClick.AddListener(() => messageWindow.SetActive(false));
        }

        public void OnRatePopUp()
        {
            rateWindow.SetActive(true);
        }

        public void OnDialogPopUp(string title, string message)
        {
            dialogTitle.text = title;
            dialogMessage.text = message;
            dialogWindow.SetActive(true);
        }

        public void OnMessagePopUp(string title, string message)
        {
            messageTitle.text = title;
            messageText.text = message;
            messageWindow.SetActive(true);
        }

        private void OnRateButtonClicked()
        {
            // The store page opens before the preference is written, so the prompt is retired
            // after a rating as well.
            UnityEngine.Application.OpenURL(storeUrl + UnityEngine.Application.identifier);
            CloseRatePopUp();
        }

        private void CloseRatePopUp()
        {
            // MainMenuView reads -1 as never ask again.
            PlayerPrefs.SetInt(ApplicationConstants.RATE_US_KEY, -1);
            // Save writes to disk at once, so the choice survives a crash or a killed app.
            PlayerPrefs.Save();
            rateWindow.SetActive(false);
        }
    }
}
