/*
 * Loading screen that other views fetch from the container by this type to show and hide around
 * video playback. ItemType reports the runtime type.
 */
using Common.GUI;
using Container;
using System;
using UnityEngine;

namespace Zombies.UI
{
    /// <summary>
    /// Scene loading progress view.
    /// </summary>
    public sealed class SceneLoadingView : BaseTargetViewer<AsyncOperation>, IContainerItem, IDisposable
    {
        Type IContainerItem.ItemType
        {
            get
            {
                return this.GetType();
            }
        }

        void IDisposable.Dispose()
        {
        }
    }
}
