/*
 * First page of the install flow: Awake hides Back, enables Next and fills in the localized title
 * and description. Next leads to EULAControl, and Prev returns null because no page comes before
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for WelcomeControl.xaml
    /// </summary>
    public partial class WelcomeControl : UserControl, IInstallerPane
    {
        public WelcomeControl()
        {
            InitializeComponent();
        }

        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();
            vm.BackVisible = false;
            vm.NextVisible = true;
            vm.NextEnabled = true;

            Title.Text = LocalizationProvider.Get("WelcomeDlgTitle");
            Title.FontSize = 18;
            Text.Text = LocalizationProvider.Get("WelcomeDlgDescription");
        }

        public IInstallerPane Next()
        {
            return new EULAControl();
        }

        public IInstallerPane Prev()
        {
            return null;
        }

        public UserControl AsUserControl()
        {
            return this;
        }
    }
}
