/*
 * Holds the player's account state: id, name, currency, level, failed-level count, car data and
 * completed tutorial steps. Currency changes go through IncreaseCurrency and DecreaseCurrency, and
 * each one broadcasts BalanceChanged. Within this class, the failed count only rises by one at a
 * time, while the level rises by one or is set directly with SetCurrentLevel. Tutorial steps are
 * stored by enum name without duplicates.
 */
using Common.EventsSystem;
using System;
using System.Diagnostics;
using System.Linq;
using Common.Tutorial;
using UnityEngine;
using Zombies.Application;
namespace Zombies.Social
{
    [Serializable]
    public class RemotePlayerAccount
    {
        protected uint failedLevelsCount;
        [SerializeField]
        protected string[] completedTutorialSteps;
        [SerializeField]
        protected uint currentLevel = 1;
        public RemotePlayerAccount()
        {
        }
        /// <summary>
        /// Sets everything except the failed count, Day and tutorial steps, which keep their
        /// defaults.
        /// </summary>
        public RemotePlayerAccount(string playerId, string playerName, string carsData, int currency, uint currentLevel)
        {
            this.PlayerId = playerId;
            this.PlayerName = playerName;
            this.Currency = currency;
            this.CarsData = carsData;
            this.currentLevel = currentLevel;
        }
        public string PlayerId { get; protected set; }
        public string PlayerName { get; protected set; }
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private float currency;
        public float Currency
        {
            get
            {
                return this.currency;
            }
            protected set
            {
                this.currency = value;
            }
        }
        public int Day { get; set; }
        public string CarsData { get; protected set; }
        public uint FailedLevelsCount
        {
            get { return this.failedLevelsCount; }
        }
        public uint CurrentLevel
        {
            get { return this.currentLevel; }
        }
        public void IncreaseCurrency(float toIncrease)
        {
            this.Currency += toIncrease;
            EventHolder<GlobalEvents>.Dispatcher.Broadcast(GlobalEvents.BalanceChanged);
        }
        public void DecreaseCurrency(float toDecrease)
        {
            this.Currency -= toDecrease;
            EventHolder<GlobalEvents>.Dispatcher.Broadcast(GlobalEvents.BalanceChanged);
        }
        public void IncreaseLevel()
        {
            this.currentLevel++;
        }
        public void IncreaseFailedLevels()
        {
            this.failedLevelsCount++;
        }
        public void SetPlayerId(string playerId)
        {
            this.PlayerId = playerId;
        }
        /// <summary>
        /// Overwrites the level directly, whereas IncreaseLevel adds one.
        /// </summary>
        public void SetCurrentLevel(uint level)
        {
            this.currentLevel = level;
        }
        public void SetCarsData(string data)
        {
            this.CarsData = data;
        }
        /// <summary>
        /// Stores the step's name once, and a repeat call returns early. Each new step rebuilds the
        /// array with one more entry.
        /// </summary>
        public void IncreaseTutorialStep(TutorialSteps tutorialStep)
        {
            if (this.completedTutorialSteps == null)
            {
                this.completedTutorialSteps = new string[] { tutorialStep.ToString() };
            }
            else
            {
                if (this.completedTutorialSteps.Any(s => s == tutorialStep.ToString()))
                {
                    return;
                }

                var steps = this.completedTutorialSteps.ToList();
                steps.Add(tutorialStep.ToString());
                this.completedTutorialSteps = steps.ToArray();
            }
        }
        public bool IsTutorialStepCompleted(TutorialSteps tutorialStep)
        {
            // Returns false when no step has ever been recorded.
            return this.completedTutorialSteps != null && this.completedTutorialSteps.Contains(tutorialStep.ToString());
        }
    }
}
