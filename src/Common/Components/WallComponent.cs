/*
 * Acts as a trigger wall: anything that enters is turned within about one frame to face along the
 * wall's right axis or its opposite, whichever is nearer its current heading. Obstacle-layer
 * objects that stay inside are pushed along the wall's forward axis.
 */
using UnityEngine;
using DG.Tweening;

namespace Common.Components
{
    public sealed class WallComponent : MonoBehaviour
    {
        private int obstaclesLayer;

        [SerializeField]
        private float width = 7f;

        private void OnEnable() => obstaclesLayer = LayerMask.NameToLayer("Obstacle");

        private void OnTriggerEnter(Collider other)
        {
            var angle = Vector3.Angle(other.transform.forward, transform.right);

            // More than 90 degrees from the wall's right axis picks -right, so 120 turns to -right
            // and 60 or exactly 90 turns to +right.
            if (angle > 90)
            {
                other.transform.DORotate(Quaternion.LookRotation(-transform.right, transform.up).eulerAngles, Time.deltaTime);
            }
            else
            {
                other.transform.DORotate(Quaternion.LookRotation(transform.right, transform.up).eulerAngles, Time.deltaTime);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.gameObject.layer != obstaclesLayer)
            {
                return;
            }
            // The full width is added on every stay callback, not scaled by time.
            other.transform.position += transform.forward * width;
        }
    }
}
