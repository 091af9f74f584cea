/*
 * Chooses the level record for the player's current level and installs it through a
 * LevelInstaller. It then starts the LevelManager either directly or after the input tutorial
 * step. It also drives a bottom ad banner and Time.timeScale from pause changes, and disposes the
 * LevelManager when disabled.
 */
using System.Linq;
using Common.Advertisement;
using Common.Serialization;
using Common.Tutorial;
using Container;
using Data.Records;
using ValviLix.UnityDatabase;
using Level.Install;
using UnityEngine;
using Zombies.Application;
using Zombies.UI;

namespace Level
{
    public sealed class LevelLauncher : MonoBehaviour
    {
        /// <summary>
        /// CSV table read by LaunchLevel to map a level index to the index of the record to load.
        /// </summary>
        [SerializeField]
        protected TextAsset reusableLevelsRules;
        
        [SerializeField]
        private LevelSettings levelSettings;
        
        [SerializeField]
        private PauseView pauseView;

        private LevelInstaller levelInstaller;
        
        private AdvertisementBase bottomBanner;
        
        private void Awake()
        {
            LaunchLevel();
        }

        private void OnEnable()
        {
            // Resets the time scale, which OnPauseStateChanged may have left at 0.
            Time.timeScale = 1;
            pauseView.PauseStateChanged += OnPauseStateChanged;
        }

        private void OnDisable()
        {
            HideLevelAds();
            pauseView.PauseStateChanged -= OnPauseStateChanged;
            // Runs only when a LevelManager is registered; ControlsUI is cleared before that
            // manager is disposed.
            if (ContainerManager.Contains<LevelManager>())
            {
                levelSettings.ControlsUI = null;
                ContainerManager.Get<LevelManager>().Dispose();
            }
        }

        /// <summary>
        /// The banner is requested only when ads are available and global settings enable it, and
        /// it shows itself once loaded. Each call fetches the banner again and replaces the stored
        /// one.
        /// </summary>
        public void ShowLevelAds()
        {
            if (ContainerManager.Contains<AdvertisementManager>() &&
                ContainerManager.Get<AdvertisementManager>().IsAvailable)
            {
                if (ContainerManager.Contains<ApplicationManager>() && ContainerManager.Get<ApplicationManager>()
                        .GlobalSettings.ShowLevelBanner)
                {
                    bottomBanner = ContainerManager.Get<AdvertisementManager>()
                        .GetAdvertisement(AdvertisementPlaces.DefaultBanner);
                    if (bottomBanner != null)
                    {
                        bottomBanner.OnAdLoaded = bottomBanner.Show;
                        bottomBanner.RequestAd();
                    }
                }
            }
        }

        public void HideLevelAds()
        {
            if (bottomBanner != null)
            {
                bottomBanner.Hide();
            }
        }
        
        public void LaunchLevel()
        {
            var levelRecords = Database.RuntimeInstance.GetTable<LevelRecord>().Records;
            // Looked up with the serialized index, before that index is overwritten below. This
            // record is kept only when the reusable branch computes a negative index.
            var levelRecord = levelRecords.FirstOrDefault(l => l.LevelIndex == levelSettings.LevelIndex);

            if (ContainerManager.Contains<ApplicationManager>())
            {
                levelSettings.LevelIndex = ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.CurrentLevel;
            }

            var levelRulesGrid = CsvReader.SplitCsvGrid(reusableLevelsRules.text);
            // If the level index is not above the number in that cell, the mapped index is read at
            // LevelIndex-1; for level 12 the cell at [1, 11] is parsed. int.Parse throws on a
            // non-numeric cell.
            if (int.Parse(levelRulesGrid[0, levelRulesGrid.GetUpperBound(1) - 1]) >= levelSettings.LevelIndex)
            {
                var targetLevelIndex = int.Parse(levelRulesGrid[1, levelSettings.LevelIndex - 1]);
                levelRecord = levelRecords.FirstOrDefault(l => l.LevelIndex == targetLevelIndex);
            }
            else
            {
                // Beyond the table, levels cycle through reusable records. With 40 records and 5
                // reusable, level 50 gives 50-40-1=9, which wraps to 4, the fifth reusable record.
                // Level 41 gives 0, and level 40 gives -1, which changes nothing. With no reusable
                // records, the last record is used.
                var reusableRecords = levelRecords.Where(r => r.LevelParameters.Reusable);
                if (reusableRecords.Any())
                {
                    var recordCount = levelRecords.Count();
                    var targetId = (int) levelSettings.LevelIndex - recordCount - 1;
                    if (targetId >= reusableRecords.Count())
                    {
                        targetId %= reusableRecords.Count();
                    }

                    if (targetId >= 0)
                    {
                        levelRecord = reusableRecords.ElementAtOrDefault(targetId);
                    }
                }
                else
                {
                    levelRecord = levelRecords.LastOrDefault();
                }
            }
            
            // If no record was found, LevelParameters keeps its serialized value.
            if (levelRecord != null)
            {
                levelSettings.LevelParameters = levelRecord.LevelParameters;
            }

            levelInstaller = new LevelInstaller();
            levelInstaller.InstallComplete += OnInstallComplete;
            levelInstaller.Install(levelSettings);
        }

        private void OnInstallComplete()
        {
            System.GC.Collect();
            levelInstaller.InstallComplete -= OnInstallComplete;
            levelInstaller.Dispose();
            
            // With a tutorial manager, the loading view is hidden first and StartLevel runs as the
            // tutorial step's callback. Otherwise the level starts before the view is hidden.
            if (ContainerManager.Contains<TutorialManager>())
            {
                if (ContainerManager.Contains<SceneLoadingView>())
                {
                    ContainerManager.Get<SceneLoadingView>().Hide();
                }
                ContainerManager.Get<TutorialManager>().CreateTutorialStep(TutorialSteps.Input, StartLevel);
            }
            else
            {
                StartLevel();
                if (ContainerManager.Contains<SceneLoadingView>())
                {
                    ContainerManager.Get<SceneLoadingView>().Hide();
                }
            }
        }

        /// <summary>
        /// Requires a registered LevelManager, since Get is called without a Contains check.
        /// </summary>
        private void StartLevel()
        {
            ShowLevelAds();
            ContainerManager.Get<LevelManager>().StartLevel();
        }

        public void OnPauseStateChanged(bool isPaused)
        {
            if (isPaused)
            {
                HideLevelAds();
            }
            else
            {
                ShowLevelAds();
            }
            
            // Pausing sets the time scale to 0 and hides the banner; resuming restores 1 and
            // requests the banner again.
            Time.timeScale = !isPaused ? 1 : 0;
        }
    }
}
