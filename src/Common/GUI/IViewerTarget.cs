using System;

namespace Common.GUI
{
    /// <summary>
    /// A target that names the viewer type it is shown by.
    /// </summary>
    public interface IViewerTarget
    {
        Type TargetType { get; }
        object Target { get; }
    }
}
