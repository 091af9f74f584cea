/*
 * Leans this object while its target transform turns. Each frame, the change in the target's yaw
 * since the previous frame, times tiltAngle, becomes a rotation about the local y and z axes, and
 * the object eases toward it. Enabling starts this, using the parent as the target when none is
 * assigned. Disabling or destroying stops it.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.Components
{
    public sealed class TiltOnRotationComponent : MonoBehaviour
    {
        [SerializeField]
        private Transform targetTransform;

        [SerializeField]
        private float tiltAngle = 3f;

        [SerializeField]
        private float speed = 2f;

        private IDisposable updater;

        private Vector3 lastAngle = Vector3.zero;

        private void OnEnable()
        {
            if (targetTransform == null)
            {
                targetTransform = transform.parent;
            }

            Init(targetTransform);
        }

        private void OnDisable()
        {
            Deinit();
        }

        private void OnDestroy()
        {
            Deinit();
        }

        public void Init(Transform targetTransform)
        {
            this.targetTransform = targetTransform;

            if (updater != null)
            {
                updater.Dispose();
            }

            // Starts from the current yaw, so the first frame sees no change.
            lastAngle = targetTransform.localEulerAngles;      

            updater = Observable.EveryUpdate().Subscribe((_) =>
            {
                SmoothTilt();
            }); 
        }

        public void Deinit()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
        }

        private void SmoothTilt()
        {
            // A yaw increase of 2 degrees in one frame gives DeltaAngle -2, and with tiltAngle 3 a
            // tilt of +6 degrees. DeltaAngle also keeps a wrap from 359 to 1 counting as 2
            // degrees, not 358.
            float targetTilt = -Mathf.DeltaAngle(targetTransform.localEulerAngles.y, lastAngle.y) * tiltAngle;
            Quaternion targetRotation = Quaternion.Euler(0f, targetTilt, targetTilt);

            // The lerp factor is deltaTime times speed: at 0.02 s and speed 2 it covers 4 percent
            // of the gap per frame. Once turning stops, the target tilt is zero and the object
            // eases back level.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * speed);
            lastAngle = targetTransform.localEulerAngles;
        }
    }
}
