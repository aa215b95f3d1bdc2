/*
 * Shows the licence agreement page of the install wizard. Awake sets the buttons on the shared
 * MainViewModel, restores the checkbox from a static flag and loads the RTF licence into the
 * document viewer. The Click handler keeps the flag and the Next button in step with the checkbox.
 * Navigation builds fresh panes, so only the static flag survives a return to this page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for EULAControl.xaml
    /// </summary>
    public partial class EULAControl : UserControl, IInstallerPane
    {
        // Static, so the acceptance is restored when the user comes back from PPControl.
        static bool EULAAccepted = false;

        public EULAControl()
        {
            InitializeComponent();
            EULAAcceptance.Click += new RoutedEventHandler(EULAAcceptance_Click);
        }

        private void EULAAcceptance_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and GetValueOrDefault turns an indeterminate (null)
            // state into false, so Next stays disabled.
            EULAAccepted = EULAAcceptance.IsChecked.GetValueOrDefault();
            MainViewModel.Instance().NextEnabled = EULAAccepted;
        }

        /// <summary>
        /// Back leads to WelcomeControl; Next is enabled only while the licence is accepted.
        /// </summary>
        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();
            vm.BackVisible = true;
            vm.BackEnabled = true;
            vm.NextVisible = true;
            vm.NextEnabled = EULAAccepted;

            EULAAcceptance.IsChecked = EULAAccepted;

            Title.Text = LocalizationProvider.Get("LicenseAgreementDlgTitle");
            Title.FontSize = 18;
            // The range spans the whole document, so Load replaces any earlier content instead of
            // adding to it on each Awake.
            TextRange eulaRange = new TextRange(EULAContent.ContentStart, EULAContent.ContentEnd);
            eulaRange.Load(LocalizationProvider.GetEulaRtf(), DataFormats.Rtf);
            EULACheckboxText.Text = LocalizationProvider.Get("LicenseAgreementDlgLicenseAcceptedCheckBox");
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return new PPControl();
        }

        public IInstallerPane Prev()
        {
            return new WelcomeControl();
        }
    }
}
