using RecoverySetup.Common;
using RecoverySetup.Help;
using System.Windows;

namespace RecoverySetup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Language setup happens in the constructor, before OnStartup, so it precedes any window.
        /// </summary>
        public App() : base()
        {
            this.InitializeComponent();
            SetupInfo.Current.LoadChangeLanguage();
            // Runs after LoadChangeLanguage so the settings service receives the chosen language
            // rather than whatever SetupInfo held before loading.
            SettingService.Instance.LangCode = SetupInfo.Current.LangCode;
            SettingService.Instance.Language = SetupInfo.Current.UICulture_Name;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
