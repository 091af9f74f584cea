/*
 * Turns drag gestures on a UI element into swipe events. Each drag frame's delta is classified by
 * its larger axis and then by sign. After the first classified frame, further frames are ignored
 * until the drag ends unless one axis moves at least FORCE_SWIPE_DELTA, so a drag normally raises
 * one swipe.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Common.GUI
{
    public sealed class SwipeArea : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum SwipeDirection
        {
            Left,
            Right,
            Up,
            Down
        }

        private Action<SwipeDirection> swipeDetected = a => { };

        private bool isBusy;

        private const float FORCE_SWIPE_DELTA = 90f;

        public event Action<SwipeDirection> SwipeDetected
        {
            add { swipeDetected += value; }
            remove { swipeDetected -= value; }
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {	
            // While busy, a delta of (40, -20) is dropped, but (120, 10) passes and raises Right
            // again; exactly 90 also passes.
            if (isBusy && Mathf.Abs(eventData.delta.x) < FORCE_SWIPE_DELTA && Mathf.Abs(eventData.delta.y) < FORCE_SWIPE_DELTA) 
			{
				return;
			}

            isBusy = true;

			// Ties fall to the vertical branch, so a zero delta (0, 0) reports Down.
			if (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
			{
				if (eventData.delta.x > 0)
				{
					swipeDetected(SwipeDirection.Right);
				} else 
				{
					swipeDetected(SwipeDirection.Left);
				}
			} else 
			{
				if (eventData.delta.y > 0)
				{
					swipeDetected(SwipeDirection.Up);
				} else 
				{
					swipeDetected(SwipeDirection.Down);
				}
			}
		}

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            isBusy = false;
        }
    }
}
