using System;
using UniRx;
using System.Collections.Generic;
using UnityEngine;
using Common.Extensions;
using Container;

namespace Common.GUI
{
    /// <summary>
    /// Maps child viewers by type and routes the shared IDisplayer's events to them.
    /// </summary>
    public sealed class ViewersController : MonoBehaviour
    {
        readonly Dictionary<Type, ITargetViewer> targetViewers = new Dictionary<Type, ITargetViewer>();
        readonly Dictionary<Type, IViewer> simlpeViewers = new Dictionary<Type, IViewer>();

        private void Awake()
        {
            // A displayer that is already registered is disposed, which drops its subscribers, and
            // then replaced. After this, only this controller gets requests.
            if (ContainerManager.Contains<IDisplayer>()) 
			{
				ContainerManager.Get<IDisplayer>().Dispose();
				ContainerManager.Remove<IDisplayer>();
			}

            ContainerManager.Add<IDisplayer>(new Displayer());

            var comps = gameObject.GetGenericComponentsInChildren<ITargetViewer>();
            foreach (var comp in comps) 
			{
				// Target viewers are keyed by TargetType. The first viewer found for a type wins,
				// and later ones are only hidden.
				if (!targetViewers.ContainsKey(comp.TargetType))
					targetViewers.Add(comp.TargetType, comp);

                if (comp.HideOnAwake)
                {
                    comp.Hide();
                }
			}

            var comps2 = gameObject.GetGenericComponentsInChildren<IViewer>();
            foreach (var comp in comps2) 
			{
				// Simple viewers are keyed by their runtime type. A type that already keys a
				// target viewer is skipped.
				if (!simlpeViewers.ContainsKey(comp.GetType()) && !targetViewers.ContainsKey(comp.GetType()))
					simlpeViewers.Add(comp.GetType(), comp);

                if (comp.HideOnAwake)
                {
                    comp.Hide();
                }
			}

            // Subscription comes after both maps are filled.
            ContainerManager.Get<IDisplayer>().DisplayTargetViewer += OnDisplayTargetViewer;
            ContainerManager.Get<IDisplayer>().Hided += OnSomethingNeedToHide;
            ContainerManager.Get<IDisplayer>().DisplayViewer += OnDisplaySimpleViewer;
            ContainerManager.Get<IDisplayer>().TargetHided += OnTargetHided;
        }

        void OnDestroy()
        {
            if (ContainerManager.Contains<IDisplayer>()) 
			{
                ContainerManager.Get<IDisplayer>().DisplayTargetViewer -= OnDisplayTargetViewer;
			    ContainerManager.Get<IDisplayer>().Hided -= OnSomethingNeedToHide;
			    ContainerManager.Get<IDisplayer>().DisplayViewer -= OnDisplaySimpleViewer;
                ContainerManager.Get<IDisplayer>().TargetHided -= OnTargetHided;

            	ContainerManager.Get<IDisplayer>().Dispose();
            	ContainerManager.Remove<IDisplayer>();
            }
		}

        void OnDisplayTargetViewer(object obj, IViewerTarget viewerTarget, Type type)
        {
            // An IViewerTarget overrides both the object and the type that were passed.
            if (viewerTarget != null)
            {
                type = viewerTarget.TargetType;
                obj = viewerTarget.Target;
            }

            if (type == null)
            {
                return;
            }

            ITargetViewer viewer;
            // A type with no registered viewer is ignored.
            if (targetViewers.TryGetValue(type, out viewer))
            {
                viewer.Show(obj);
            }
        }

        void OnDisplaySimpleViewer(Type type)
        {
            IViewer viewer = null;
            if (simlpeViewers.TryGetValue(type, out viewer))
            {
                viewer.Show();
            }
        }

        /// <summary>
        /// A match among target viewers wins. Simple viewers are searched only when there is none.
        /// </summary>
        void OnSomethingNeedToHide(Type t)
		{
            ITargetViewer viewer = null;
            if (targetViewers.TryGetValue(t, out viewer))
            {
                viewer.Hide();
            }
            else
            {
                IViewer viewer1 = null;
                if (simlpeViewers.TryGetValue(t, out viewer1))
                {
                    viewer1.Hide();
                }
            }
		}

        void OnTargetHided(object obj)
        {
            ITargetViewer viewer = null;
            System.Type eType = null;

            if (obj != null)
            { 
                eType = obj.GetType();
            }

            // The lookup uses the exact runtime type, so a subclass of a registered type is not
            // found. A null object is ignored.
            if (eType != null && targetViewers.TryGetValue(eType, out viewer))
			{
				viewer.Hide();
			}
        }
    }
}
