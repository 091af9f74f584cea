/*
 * A disposable object that names the type the container registers it under.
 */
using System;

namespace Container
{
    public interface IContainerItem : IDisposable
    {
        Type ItemType { get; }
    }
}
