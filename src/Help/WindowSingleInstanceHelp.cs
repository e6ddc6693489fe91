/*
 * Uses the Visual Basic application model to allow one running instance. Returning false from
 * OnStartup tells the base class not to continue to its run step.
 */
using Microsoft.VisualBasic.ApplicationServices;

namespace RecoverySetup.Help
{
    public class WindowSingleInstanceHelp : WindowsFormsApplicationBase
    {
        public WindowSingleInstanceHelp()
        {
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            return false;
        }
    }
}
