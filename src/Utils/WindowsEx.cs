using System.Windows;

namespace BelsaRen.Utils
{
    public static class WindowsEx
    {
        /// <summary>
        /// Makes the caption element drag the window with the left mouse button.
        /// </summary>
        public static void SetCaption(Window window, FrameworkElement caption)
        {
            caption.MouseLeftButtonDown += (sender, e) => window.DragMove();
        }
    }
}
