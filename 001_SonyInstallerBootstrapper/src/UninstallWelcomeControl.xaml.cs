/*
 * First page of the uninstall flow: it shows a localized confirmation text, relabels the Next
 * button as the remove action and hides Back. Its interface members are implemented explicitly, so
 * they can be reached only through IInstallerPane. Next leads to UninstallProgressControl, which
 * starts the removal.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for UninstallWelcomeControl.xaml
    /// </summary>
    public partial class UninstallWelcomeControl : UserControl, IInstallerPane
    {
        public UninstallWelcomeControl()
        {
            InitializeComponent();
        }

        UserControl IInstallerPane.AsUserControl()
        {
            return this;
        }

        void IInstallerPane.Awake()
        {
            MainViewModel.Instance().BackVisible = false;
            MainViewModel.Instance().NextVisible = true;
            MainViewModel.Instance().NextEnabled = true;
            MainViewModel.Instance().NextText = LocalizationProvider.Get("VerifyReadyDlgRemove");

            Title.Text = LocalizationProvider.Get("WelcomeDlgTitle");
            Title.FontSize = 18;

            Text.Text = LocalizationProvider.Get("VerifyReadyDlgRemoveTitle");
        }

        IInstallerPane IInstallerPane.Next()
        {
            return new UninstallProgressControl();
        }

        IInstallerPane IInstallerPane.Prev()
        {
            // Back is hidden in Awake, so this pane has no way back; calling Prev throws instead
            // of returning null.
            throw new NullReferenceException("Prev() should not be called by this pane");
        }
    }
}
