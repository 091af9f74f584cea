using System;

namespace Common.GUI
{
    /// <summary>
    /// A viewer that shows a target of TargetType.
    /// </summary>
    public interface ITargetViewer : IViewer
    {
        Type TargetType { get; }

        void Show(object target);
    }
}
