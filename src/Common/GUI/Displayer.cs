/*
 * Relays display and hide requests: callers use IDisplayer, and each call raises the matching
 * event with its arguments, adding typeof(T) for the generic forms. ViewersController registers it
 * in the container, subscribes its handlers and disposes it on teardown.
 */
using System;
using Container;

namespace Common.GUI
{
    public sealed class Displayer : IDisplayer, IContainerItem, IDisposable
    {
        /// <summary>
        /// Each field starts as an empty delegate, so raising an event with no subscribers does not
        /// hit null.
        /// </summary>
        private Action<object, IViewerTarget, Type> displayTargetViewer = (a, b, c) => { };
        private Action<Type> displayViewer = a => { };
        private Action<Type> hided = a => { };
        private Action<object> targetHided = a => { };

        public event Action<object, IViewerTarget, Type> DisplayTargetViewer
        {
            add { displayTargetViewer += value; }
            remove { displayTargetViewer -= value; }
        }

        public event Action<Type> DisplayViewer
        {
            add { displayViewer += value; }
            remove {  displayViewer -= value; }
        }

        public event Action<Type> Hided
        {
            add { hided += value; }
            remove { hided -= value; }
        }

        public event Action<object> TargetHided
        {
            add { targetHided += value; }
            remove { targetHided -= value; }
        }

        void IDisplayer.Display<T>(T target)
        {
            displayTargetViewer(target, null, typeof(T));	
        }

        /// <summary>
        /// The wrapper goes in the second slot; the handler in ViewersController then replaces
        /// typeof(T) with the wrapper's TargetType and shows its Target.
        /// </summary>
        void IDisplayer.DisplayViewerWithTarget<T>(IViewerTarget target)
        {
            displayTargetViewer(null, target, typeof(T));	
        }

        void IDisplayer.Display(Type viewerType)
        {
            displayViewer(viewerType);	
        }

        void IDisplayer.Hide(Type viewerType)
        {
            hided(viewerType);
        }

        void IDisplayer.Hide(object target)
        {
            targetHided(target);
        }

        /// <summary>
        /// Container key, so the instance is stored and looked up as IDisplayer.
        /// </summary>
        Type IContainerItem.ItemType { get { return typeof(IDisplayer); } }

        /// <summary>
        /// Resets every event to an empty delegate, dropping all subscribers; later requests do
        /// nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            displayTargetViewer = (a, b, c) => { };
            displayViewer = a => { };
            hided = a => { };
            targetHided = a => { };
        }
    }
}
