/*
 * A viewer that can be shown and hidden, and says whether it hides itself on Awake.
 */
namespace Common.GUI
{
    public interface IViewer
    {
        bool HideOnAwake { get; }

        void Show();
        void Hide();
    }
}
