/*
 * Boots the application. Awake keeps the loading view alive across scene loads, registers it in
 * the container, subscribes to Spil's privacy-policy status and enables push notifications. The
 * first status callback, whatever its value, unsubscribes and starts an ApplicationInstaller; when
 * it reports completion the launcher unsubscribes, disposes it, logs PreloaderComplete and loads
 * the main menu scene.
 */
using Analytic;
using Common.Extensions;
using Common.KeyValueOnlineStorage;
using Common.Serialization;
using Common.Tutorial;
using Container;
using Data.Records;
using ValviLix.UnityDatabase;
using SpilGames.Unity;
using SpilGames.Unity.Base.Implementations.Tracking;
using UnityEngine;
using Zombies.Application.Services;
using Zombies.Social;
using Zombies.UI;
using Units.Cars;

namespace Zombies.Application
{
    /// <summary>
    /// Настройка и запуск приложения. Координация основных процессов
    /// </summary>
    public sealed class ApplicationLauncher : MonoBehaviour
    {
        [SerializeField] private SceneLoadingView sceneLoadingView = default;

        private ApplicationInstaller applicationInstaller = null;

        private void Awake()
        {
            UnityEngine.Application.runInBackground = true;
            
            DontDestroyOnLoad(sceneLoadingView.gameObject);
            ContainerManager.Add(sceneLoadingView);

            Spil.Instance.OnPrivacyPolicyStatus += OnPrivacyPolicyStatusGot;
            Spil.Instance.EnablePushNotifications();
        }

        private void OnPrivacyPolicyStatusGot(bool status)
        {
            // Unsubscribing first means a repeated status callback cannot start a second
            // installation.
            Spil.Instance.OnPrivacyPolicyStatus -= OnPrivacyPolicyStatusGot;
            LaunchApplication();
        }

        public void LaunchApplication()
        {
            applicationInstaller = new ApplicationInstaller();
            applicationInstaller.InstallComplete += OnInstallComplete;
            applicationInstaller.Install();
        }

        private void OnInstallComplete()
        {
            // The handler is removed before Dispose, so the installer holds no reference back to
            // this launcher.
            applicationInstaller.InstallComplete -= OnInstallComplete;
            applicationInstaller.Dispose();
            AnalyticsSender.LogEvent(AnalyticsEvents.PreloaderComplete);
            ScenesLoader.LoadScene(ApplicationScenes.MainMenu, true);
        }
    }
}
