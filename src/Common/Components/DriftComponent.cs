/*
 * Extends TrailComponent so that sharp yaw changes of the followed transform turn on two wheel
 * particle effects, whose particle speed grows with the acceleration model's current speed. This
 * OnEnable replaces the base version and only prepares the effects, so Init must supply a
 * transform and a model before any SmoothTilt runs. The base class's late-update subscription
 * calls this override each frame.
 */
using Common.AccelerationSystem;
using UnityEngine;

namespace Common.Components
{
    public sealed class DriftComponent : TrailComponent
    {
        [SerializeField]
        private ParticleSystem leftWheelEffect;

        [SerializeField]
        private ParticleSystem rightWheelEffect;

        /// <summary>
        /// Lower bound of the particle speed, as a share of the speed multiplier authored on the
        /// left effect.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float minSpeedVelocityPercent = 0.33f;

        private IAccelerationModel accelerationModel;

        private float minVelocity;
        private float maxVelocity;

        /// <summary>
        /// Particle module structs are handles onto their systems, so setting fields on these
        /// copies changes the live effects.
        /// </summary>
        private ParticleSystem.EmissionModule emissionLeft;
        private ParticleSystem.EmissionModule emissionRight;

        private ParticleSystem.VelocityOverLifetimeModule velocityLeft;
        private ParticleSystem.VelocityOverLifetimeModule velocityRight;

        protected override void OnEnable()
        {
            emissionLeft = leftWheelEffect.emission;
            emissionRight = rightWheelEffect.emission;

            velocityLeft = leftWheelEffect.velocityOverLifetime;
            velocityRight = rightWheelEffect.velocityOverLifetime;

            // The left effect's authored multiplier becomes the maximum: 3 with a share of 0.33
            // gives a minimum of 0.99.
            maxVelocity = velocityLeft.speedModifierMultiplier;
            minVelocity = maxVelocity * minSpeedVelocityPercent;

            emissionLeft.enabled = false;
            emissionRight.enabled = false;
        }

        private void OnDestroy()
        {
            Deinit();
        }

        public void Init(Transform targetTransform, IAccelerationModel accelerationModel)
        {
            this.accelerationModel = accelerationModel;

            Init(targetTransform);
        }

        protected override void SmoothTilt()
        {
            // Normalized speed: with min 10, max 30 and current 20, the factor is 0.5, so the
            // multiplier is 0.99 + (3 - 0.99) * 0.5, about 2.0.
            float factor = (accelerationModel.CurrentSpeed - accelerationModel.MinSpeed) / (accelerationModel.MaxSpeed - accelerationModel.MinSpeed);
            float modifierMultiplier = minVelocity + (maxVelocity - minVelocity) * factor;
            float yawDelta = Mathf.DeltaAngle(targetTransform.localEulerAngles.y, lastAngle.y);

            // Unlike the base class, this test is strictly greater-than, so a change exactly equal
            // to angle leaves the effects off. This override also does not move the transform.
            if (Mathf.Abs(yawDelta) > angle)
            {
                emissionLeft.enabled = true;
                velocityLeft.speedModifierMultiplier = modifierMultiplier;

                emissionRight.enabled = true;
                velocityRight.speedModifierMultiplier = modifierMultiplier;
            }
            else
            {
                emissionLeft.enabled = false;
                emissionRight.enabled = false;
            }

            lastAngle = targetTransform.localEulerAngles;
        }
    }
}
