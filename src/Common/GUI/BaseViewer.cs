/*
 * Gives a viewer plain Show and Hide that switch objectToHide on or off, first falling back to the
 * viewer's own GameObject when none is assigned.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Common.GUI
{
	public abstract class BaseViewer : Viewer, IViewer
	{	
        /// <summary>
        /// Explicit implementation, readable only through an IViewer reference, as
        /// ViewersController uses at startup.
        /// </summary>
        bool IViewer.HideOnAwake { get { return this.hideOnAwake; } }

        public virtual void Show()
        {
            CheckObjectToHide();

            if (this.objectToHide != null)
            {
                this.objectToHide.SetActive(true);
            }
        }
        public virtual void Hide()
        {
            CheckObjectToHide();

            if (this.objectToHide != null)
            {
                this.objectToHide.SetActive(false);
            }
        }
    }
}
