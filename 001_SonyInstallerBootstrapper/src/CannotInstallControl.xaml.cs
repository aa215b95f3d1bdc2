using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for CannotInstallControl.xaml
    /// </summary>
    public partial class CannotInstallControl : UserControl, IInstallerPane
    {
        public CannotInstallControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shown when a newer version is installed: no Back, and Next (labelled Remove by
        /// OnDetectComplete) removes the installed version.
        /// </summary>
        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();
            vm.BackVisible = false;
            vm.NextVisible = true;
            vm.NextEnabled = true;

            Title.Text = LocalizationProvider.Get("WelcomeDlgTitle");
            Title.FontSize = 18;
            Text.Text = LocalizationProvider.Get("NewerVersionInstalled");
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return new UninstallProgressControl();
        }

        public IInstallerPane Prev()
        {
            return null;
        }
    }
}
