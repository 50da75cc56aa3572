/*
 * Exposes a native window handle as IWin32Window, so WinForms APIs can use a raw handle or a WPF
 * window as owner. The WPF constructors read the handle once; a window whose handle is not yet
 * created yields IntPtr.Zero.
 */
using System;
using System.Windows.Forms;

namespace SynoVel.Util
{
    public class WindowWrapper : IWin32Window
    {
        IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public WindowWrapper(System.Windows.Window window)
        {
            _hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }

    public class Wpf32Window : IWin32Window
    {
        public IntPtr Handle { get; private set; }

        public Wpf32Window(System.Windows.Window wpfWindow)
        {
            Handle = new System.Windows.Interop.WindowInteropHelper(wpfWindow).Handle;
        }
    }
}
