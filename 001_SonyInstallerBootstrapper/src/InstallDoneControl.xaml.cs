using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for InstallDoneControl.xaml
    /// </summary>
    public partial class InstallDoneControl : UserControl, IInstallerPane
    {
        public InstallDoneControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read by MainViewModel.ExitExecute to open the tutorial on exit.
        /// </summary>
        public bool IsOpenTutorial
        {
            get
            {
                return OpenTutorial.IsChecked.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Last page: Back and Next hidden, Exit enabled and labelled as finishing; the tutorial
        /// checkbox is offered after an install only.
        /// </summary>
        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();
            vm.BackVisible = false;
            vm.NextVisible = false;
            vm.ExitEnabled = true;
            vm.ExitText = LocalizationProvider.Get("WixUIFinish");

            Title.Text = LocalizationProvider.Get("ExitDialogTitle");
            Title.FontSize = 18;
            Text.Text = LocalizationProvider.Get("ExitDialogDescription");

            if (vm.IsInstallAction)
            {
                OpenTutorialText.Text = LocalizationProvider.Get("OpenTutorial");
                OpenTutorial.Visibility = Visibility.Visible;
            }
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return null;
        }

        public IInstallerPane Prev()
        {
            return null;
        }
    }
}
