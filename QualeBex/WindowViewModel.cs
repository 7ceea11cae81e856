using System.Windows;
using TORMELIN.Core;

namespace QualeBex
{
    /// <summary>
    /// View model of the main window: the window it belongs to and the size limits the window
    /// binds. Pages and the side menu take their own view models.
    /// </summary>
    public class WindowViewModel : BaseViewModel
    {
        private readonly Window _window;

        public double WindowMinimumWidth { get; } = 1000;

        public double WindowMinimumHeight { get; } = 700;

        public WindowViewModel(Window window)
        {
            _window = window;
        }
    }
}
