/*
 * Shows uninstall progress and moves on to the done page by itself once the progress bar is full.
 * Awake disables navigation and starts the uninstall through the view model. The constructor
 * routes both the bar's own ValueChanged events and the view model's Progress notifications into
 * one handler. When the bar reaches its Maximum, that handler enables Next and calls NextExecute,
 * which leads to InstallDoneControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for UninstallProgressControl.xaml
    /// </summary>
    public partial class UninstallProgressControl : UserControl, IInstallerPane
    {
        public UninstallProgressControl()
        {

            InitializeComponent();
            UninstallProgressBar.ValueChanged += UninstallProgressBar_ValueChanged;

            CurrentTask.Text = LocalizationProvider.Get("ProgressDlgTextRemoving");

            // The Progress notification is relayed with the same value as old and new. The handler
            // ignores the args and checks the bar's own Value, so both sources go through the same
            // test.
            MainViewModel.Instance().PropertyChanged +=
                (o, i) => {
                    if (i.PropertyName.Equals("Progress"))
                    {
                        UninstallProgressBar_ValueChanged(o, new RoutedPropertyChangedEventArgs<double>(
                            MainViewModel.Instance().Progress,
                            MainViewModel.Instance().Progress));
                    }
                };
        }

        void UninstallProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Runs on every value change but acts only at or above Maximum. Next is made visible
            // and enabled before NextExecute is called.
            if (UninstallProgressBar.Value >= UninstallProgressBar.Maximum)
            {
                MainViewModel.Instance().NextVisible = true;
                MainViewModel.Instance().NextEnabled = true;
                CurrentTask.Text = LocalizationProvider.Get("ProgressDlgProgressBar");
                MainViewModel.Instance().NextExecute();
            }
        }

        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();
            vm.BackVisible = false;
            vm.NextVisible = true;
            // Next and Exit stay disabled until the handler turns Next back on when the bar is
            // full.
            vm.NextEnabled = false;
            vm.ExitEnabled = false;
            MainViewModel.Instance().NextText = LocalizationProvider.Get("WixUINext");

            Title.Text = LocalizationProvider.Get("ProgressDlgTextRemoving");
            Title.FontSize = 18;
            MainViewModel.Instance().BeginUninstallation();
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return new InstallDoneControl();
        }

        public IInstallerPane Prev()
        {
            // There is no previous pane, and Back is hidden in Awake.
            return null;
        }
    }
}
