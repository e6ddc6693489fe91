/*
 * Runs the installer as a single copy: if the named mutex already exists, other processes with
 * this name are killed, then the App is created, its main window shown and brought to the top, and
 * the message loop started.
 */
using System;
using System.Linq;
using System.Windows;
using RecoverySetup.Common;
using RecoverySetup.Accounts;
using System.Diagnostics;
using System.Threading;
using RecoverySetup.Help;

namespace RecoverySetup
{
    /// <summary>
    /// 程序入口
    /// </summary>
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            using (var mutex = new Mutex(true, "RecoverySetup_UniqueMutex", out createdNew))
            {
                if (!createdNew)
                {
                    CloseOldInstance();
                    // Pause so the killed processes can exit before the new window opens.
                    Thread.Sleep(800);
                }

                App app = new App();
                app.MainWindow = new MainWindow();  // 这里要保留，实例化
                app.MainWindow.Show();

                TopMostHelp.TopMostWindows();
                app.Run();
            }
        }
        
        private static void CloseOldInstance()
        {
            foreach (var p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName)
                                      .Where(p => p.Id != Process.GetCurrentProcess().Id))
            {
                // Errors are swallowed so that a process that has already exited does not stop
                // startup.
                using (p) try { p.Kill(); p.WaitForExit(2000); } catch { }
            }
        }
    }
}
