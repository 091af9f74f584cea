/*
 * Base for UI viewers: holds the object whose active state is toggled and whether it starts
 * hidden, defaulting that object to the component's own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Common.GUI
{
	public abstract class Viewer : MonoBehaviour 
	{
        [SerializeField]
        protected GameObject objectToHide;

        [SerializeField]
        protected bool hideOnAwake = true;

        protected virtual void Awake()
        {
            CheckObjectToHide();
        }

        protected virtual void OnDestroy()
        {

		}

        /// <summary>
        /// Also called before each Show and Hide, so an unassigned or destroyed reference falls
        /// back to this GameObject.
        /// </summary>
        protected void CheckObjectToHide()
        {
            if (objectToHide == null)
            {
                objectToHide = gameObject;
            }
        }
    }
}
