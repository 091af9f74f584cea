/*
 * Shows a GasTankComponent's fuel as an image fill and turns on a low-fuel indicator. It
 * subscribes to the tank's capacity-changed and run-out events in Show and releases them in Hide.
 */
namespace Zombies.UI
{   
    using UnityEngine;
    using UnityEngine.UI;

    using Common.Components;
    using Common.GUI;
    
    /// <summary>
    /// Represents gui representation of car's gas tank.
    /// </summary>
    public sealed class GasTankView : BaseTargetViewer<GasTankComponent> 
    {
        [SerializeField]
        private Image fuelLevelImage;

        [SerializeField]
        private Image lowLevelIndicator;

        [SerializeField]
        private float lowLevelAmount = 0.1f;

        public override void Show(GasTankComponent target)
        {
            base.Show(target);
            Target.FuelCapacityChanged += OnFuelLevelChanged;
            Target.FuelRunOut += OnFuelRunOut;
        }
        
        public override void Hide()
        {
            if (Target != null)
            {
                Target.FuelCapacityChanged -= OnFuelLevelChanged;
                Target.FuelRunOut -= OnFuelRunOut;
            }            
            base.Hide();
        }

        private void OnFuelLevelChanged(float fuelLevel)
        {
            if (Target != null)
            {
                // Fill is the reported level as a fraction of full capacity: 5 out of 100 gives
                // 0.05, which is below the default 0.1 threshold and turns the indicator on.
                fuelLevelImage.fillAmount = fuelLevel / Target.FullFuelCapacity;
                // The indicator is only ever switched on here.
                if (fuelLevelImage.fillAmount < lowLevelAmount && !lowLevelIndicator.gameObject.activeSelf)
                {
                    lowLevelIndicator.gameObject.SetActive(true);
                }
            }
        }

        private void OnFuelRunOut()
        {
            // Empties the gauge outright without waiting for a final level update.
            fuelLevelImage.fillAmount = 0;
        }
    }
}
