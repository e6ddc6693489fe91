using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RecoverySetup.Common;
using RecoverySetup.Help;
using RecoverySetup.ViewModel;

namespace RecoverySetup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }

        /// <summary>
        /// Starts the "installer started" event and the ad attribution once the window is up.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() => SendNetPowerTools.TrackInstallerBegin());
            AdsHelper.GetAdvertisementByFileNameAsync();
        }

        /// <summary>
        /// ChangeUI rebuilds ArchiveLanguages, which clears the selection, so only a real pick acts.
        /// The settings service receives the language as App() hands it on.
        /// </summary>
        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(((ListBox)sender).SelectedItem is ArchiveLanguage language)) return;
            var viewModel = (MainViewModel)DataContext;
            viewModel.SelectLanguageCode = language.Language;
            viewModel.ChangeLangu();
            SettingService.Instance.LangCode = SetupInfo.Current.LangCode;
            SettingService.Instance.Language = SetupInfo.Current.UICulture_Name;
            viewModel.ChangeUI();
        }
    }
}
