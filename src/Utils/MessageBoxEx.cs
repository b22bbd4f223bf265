using System.Windows;

namespace BelsaRen.Utils
{
    /// <summary>
    /// The system message box, shown through the owner's Dispatcher so that pool threads may call
    /// it. Every caller asks for the native box, the one form there is.
    /// </summary>
    public static class MessageBoxEx
    {
        public static void Alert(Window owner, string message, string title, MessageBoxImage image, bool native)
        {
            owner.Dispatcher.Invoke(() => MessageBox.Show(owner, message, title, MessageBoxButton.OK, image));
        }

        public static MessageBoxResult Confirm(Window owner, string message, string title, MessageBoxImage image, bool native)
        {
            return owner.Dispatcher.Invoke(() => MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, image));
        }
    }
}
