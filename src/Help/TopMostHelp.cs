/*
 * Brings the application's main window to the front from any thread: TopMostWindows moves onto the
 * UI dispatcher, shows the window if it is hidden, restores it with ShowWindowAsync and asks
 * Windows to give it focus with SetForegroundWindow.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Interop;

namespace RecoverySetup.Help
{
    public class TopMostHelp
    {
        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        public static extern int SetForegroundWindow(IntPtr hWnd);

        public static void TopMostWindows()
        {
            // Invoke is synchronous, so the caller waits until the UI thread has run the block;
            // nothing happens when there is no current application.
            App.Current?.Dispatcher.Invoke(() =>
            {
                if (App.Current?.MainWindow != null)
                {
                    if (!App.Current.MainWindow.IsVisible)
                    {
                        App.Current.MainWindow.Show();
                    }
                    var p = new WindowInteropHelper(App.Current.MainWindow).Handle;
                    // 1 is SW_SHOWNORMAL, which also restores a minimized window.
                    ShowWindowAsync(p, 1);
                    SetForegroundWindow(p);
                }
            });
        }
    }
}
