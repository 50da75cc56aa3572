using System.Windows;

namespace SynoVel.Util
{
    /// <summary>
    /// MessageBox.Show that can be called from any thread: the box is shown on the UI thread,
    /// and the caller waits for the answer.
    /// </summary>
    static class MessageBoxExtended
    {
        public static MessageBoxResult Show(string message)
        {
            return Show(null, message, "SynoVel", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            return Show(null, message, caption, buttons);
        }

        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton buttons)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(owner, message, caption, buttons));
            }
            return owner == null ? MessageBox.Show(message, caption, buttons) : MessageBox.Show(owner, message, caption, buttons);
        }
    }
}
