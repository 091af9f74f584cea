using System;

namespace Common.GUI
{
    /// <summary>
    /// A viewer of one target. The target stays after Hide, so views can unsubscribe from it
    /// there.
    /// </summary>
    public abstract class BaseTargetViewer<TTarget> : BaseViewer, ITargetViewer
        where TTarget : class
    {
        private TTarget target;

        public TTarget Target
        {
            get { return target; }
        }

        public virtual void Show(TTarget target)
        {
            this.target = target;
            Show();
        }

        #region ITargetViewer implementation

        Type ITargetViewer.TargetType
        {
            get { return typeof(TTarget); }
        }

        void ITargetViewer.Show(object target)
        {
            Show(target as TTarget);
        }

        #endregion
    }
}
