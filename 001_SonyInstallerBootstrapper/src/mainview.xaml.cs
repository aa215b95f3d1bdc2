/*
 * Hosts the installer window and sets its localized title, Back label and Exit text. While the
 * current pane is the install or uninstall progress pane, it refuses to close, logging each
 * attempt.
 */
namespace Sony.InstallerBootstrapper
{
    using System.ComponentModel;
    using System.Windows;

    public partial class MainView : Window
    {
        public MainView()
        {
            this.InitializeComponent();
            this.Window.Title = LocalizationProvider.Get("AdvancedWelcomeEulaDlg_Title");
            this.BackButton.Content = LocalizationProvider.Get("WixUIBack");
            MainViewModel.Instance().ExitText = LocalizationProvider.Get("WixUICancel");
        }

        public void OnCloseHandler(object sender, CancelEventArgs e)
        {
            MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Got window close event!");
            if (MainViewModel.Instance().CurrentView is InstallProgressControl || MainViewModel.Instance().CurrentView is UninstallProgressControl)
            {
                MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Cancelling window closure based on current control.");
                // Setting Cancel keeps the window open; on any other pane it closes normally.
                e.Cancel = true;
            }
        }
    }
}
