using System;

using Container;
using Zombies.Application;

namespace Common.Tutorial
{
    /// <summary>
    /// Records the tutorial steps the player went through. The steps' overlays are scene objects.
    /// </summary>
    public sealed class TutorialManager : IContainerItem
    {
        /// <summary>
        /// A step completed before answers false; a new one is recorded and saved and answers
        /// true. Either way onComplete is called at once.
        /// </summary>
        public bool CreateTutorialStep(TutorialSteps step, Action onComplete = null)
        {
            var applicationManager = ContainerManager.Get<ApplicationManager>();
            var isNew = !applicationManager.RemotePlayerAccount.IsTutorialStepCompleted(step);

            if (isNew)
            {
                applicationManager.RemotePlayerAccount.IncreaseTutorialStep(step);
                applicationManager.SavePlayerAccount();
            }

            if (onComplete != null)
            {
                onComplete();
            }

            return isNew;
        }

        #region IContainerItem implementation

        Type IContainerItem.ItemType => typeof(TutorialManager);
        void IDisposable.Dispose() { }

        #endregion
    }
}
