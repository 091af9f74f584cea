/*
 * Connects a Displayer to the viewers under this GameObject. Awake replaces any registered
 * IDisplayer with a new one, indexes target viewers by TargetType and plain viewers by runtime
 * type, hides those flagged to start hidden, then subscribes handlers that find viewers by type
 * and show or hide them. OnDestroy unsubscribes, disposes and unregisters the displayer.
 */
using System;
using UniRx;
using System.Collections.Generic;
using UnityEngine;
using Common.Extensions;
using Container;

namespace Common.GUI
{
    public sealed class ViewersController : MonoBehaviour
    {
        readonly Dictionary<Type, ITargetViewer> targetViewers = new Dictionary<Type, ITargetViewer>();
        readonly Dictionary<Type, IViewer> simpleViewers = new Dictionary<Type, IViewer>();

        private void Awake()
        {
            // The previous displayer is disposed first, dropping its subscribers, so its events no
            // longer reach handlers subscribed to it.
            if (ContainerManager.Contains<IDisplayer>()) 
			{
				ContainerManager.Get<IDisplayer>().Dispose();
				ContainerManager.Remove<IDisplayer>();
			}

            ContainerManager.Add<IDisplayer>(new Displayer());

            var foundTargetViewers = gameObject.GetGenericComponentsInChildren<ITargetViewer>();
            foreach (var comp in foundTargetViewers) 
			{
				// The first viewer found for a target type is indexed; later ones with the same
				// TargetType are not, but are still hidden if flagged.
				if (!targetViewers.ContainsKey(comp.TargetType))
					targetViewers.Add(comp.TargetType, comp);

                if (comp.HideOnAwake)
                {
                    comp.Hide();
                }
			}

            var foundViewers = gameObject.GetGenericComponentsInChildren<IViewer>();
            foreach (var comp in foundViewers) 
			{
				// Skipped when its runtime type is already a key in either dictionary; target
				// viewers are keyed by target type, so only a clash with a target type blocks
				// here.
				if (!simpleViewers.ContainsKey(comp.GetType()) && !targetViewers.ContainsKey(comp.GetType()))
					simpleViewers.Add(comp.GetType(), comp);

                if (comp.HideOnAwake)
                {
                    comp.Hide();
                }
			}

            // Subscribed last, after both dictionaries are filled.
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

        /// <summary>
        /// A wrapper, when given, overrides both arguments: Display&lt;T&gt;(x) looks up typeof(T)
        /// and shows x, while DisplayViewerWithTarget&lt;T&gt;(w) looks up w.TargetType and shows
        /// w.Target. Unknown types are ignored.
        /// </summary>
        void OnDisplayTargetViewer(object obj, IViewerTarget viewerTarget, Type type)
        {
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
            if (targetViewers.TryGetValue(type, out viewer))
            {
                viewer.Show(obj);
            }
        }

        void OnDisplaySimpleViewer(Type type)
        {
            IViewer viewer = null;
            if (simpleViewers.TryGetValue(type, out viewer))
            {
                viewer.Show();
            }
        }

        /// <summary>
        /// Target viewers are checked first; a type found there never reaches the simple viewer
        /// lookup.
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
                IViewer simpleViewer = null;
                if (simpleViewers.TryGetValue(t, out simpleViewer))
                {
                    simpleViewer.Hide();
                }
            }
		}

        /// <summary>
        /// Looks up by the object's exact runtime type, so a target whose viewer is keyed by a base
        /// type is not matched; null does nothing.
        /// </summary>
        void OnTargetHided(object obj)
        {
            ITargetViewer viewer = null;
            System.Type targetType = null;

            if (obj != null)
            { 
                targetType = obj.GetType();
            }

            if (targetType != null && targetViewers.TryGetValue(targetType, out viewer))
			{
				viewer.Hide();
			}
        }
    }
}
