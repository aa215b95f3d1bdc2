/*
 * Runs the install step of the wizard. When the pane is activated through Awake, it locks
 * navigation, writes two PDF documents into a per-user folder chosen from the running executable's
 * path, and then starts installation through the shared view model. Progress reaches one handler
 * by two routes: the bar's own ValueChanged event and the view model's "Progress" notification.
 * That handler logs the value and, once the bar is full, re-enables Next and moves on to the done
 * pane.
 */
namespace Sony.InstallerBootstrapper
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public partial class InstallProgressControl : UserControl, IInstallerPane
    {
        private string mixpanelStr;
        public InstallProgressControl(string mixpanelStr)
        {
            this.InitializeComponent();
            this.mixpanelStr = mixpanelStr;
            this.InstallProgressBar.ValueChanged += InstallProgressBar_ValueChanged;
            this.CurrentTask.Text = LocalizationProvider.Get("ProgressDlgTitleInstalling");
            // Progress updates raised on the shared view model go to the same handler as the bar's
            // own value changes.
            MainViewModel.Instance().PropertyChanged += InstallProgressControl_PropertyChanged;
        }

        private void InstallProgressControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Progress"))
            {
                // The handler ignores these arguments and reads the bar itself, so completion is
                // judged only by what the bar currently shows.
                this.InstallProgressBar_ValueChanged(sender, new RoutedPropertyChangedEventArgs<double>(MainViewModel.Instance().Progress, MainViewModel.Instance().Progress));
            }
        }


        private void InstallProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, string.Format("Progress is at {0}/{1}", this.InstallProgressBar.Value, this.InstallProgressBar.Maximum));

            // The check uses >= so an overshoot still counts; for example, Value 100 with Maximum
            // 100 enables Next and calls NextExecute.
            if (this.InstallProgressBar.Value >= this.InstallProgressBar.Maximum)
            {

                MainViewModel.Instance().NextVisible = true;
                MainViewModel.Instance().NextEnabled = true;

                this.CurrentTask.Text = LocalizationProvider.Get("ProgressDlgProgressBar");
				MainViewModel.Instance().NextExecute();
			}
        }

        /// <summary>
        /// Back is hidden and Next and Exit are disabled while installing. Next is re-enabled by
        /// the progress handler on completion, and Exit only by the unknown-product branch.
        /// </summary>
        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();

            vm.BackVisible = false;
            vm.NextVisible = true;

            vm.NextEnabled = false;
            vm.ExitEnabled = false;

            this.Title.Text = LocalizationProvider.Get("ProgressDlgTextInstalling");

            string module_path = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string plugin_folder = string.Empty;
            // "DaVinci" is tested first, so a path containing both words selects davinci_plugin.
            if (module_path.Contains("DaVinci"))
            {
                plugin_folder = "davinci_plugin";
            }
            else
            if (module_path.Contains("Premiere"))
            {
                plugin_folder = "nle_plugin";
            }
            else
            {
                MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Copy PP failed, unknown product: " + module_path);
                // With an unknown product, nothing is copied and the installation is not started, so
                // Exit is enabled to let the user leave.
                vm.ExitEnabled = true;
                return;
            }

            // The files go to LocalApplicationData\Sony\<plugin_folder>, for example
            // ...\Sony\nle_plugin\catalyst_pp.pdf.
            string complete_folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Sony", plugin_folder);
            string destination_pp = System.IO.Path.Combine(complete_folder, "catalyst_pp.pdf");
            string destination_eula = System.IO.Path.Combine(complete_folder, "catalyst_eula.pdf");

            // A failure here is only logged; the copies below then fail and are logged in turn,
            // and installation still starts.
            try
            {
                if (!System.IO.Directory.Exists(complete_folder))
                {
                    System.IO.Directory.CreateDirectory(complete_folder);
                }
            }
            catch (System.Exception e)
            {
                MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Create folder " + complete_folder + " failed: " + e.Message);
            }

            MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Copying PP to: " + destination_pp);
            try
            {
                // FileMode.Create overwrites an existing file, and the using block closes the
                // stream even if the copy throws.
                using (System.IO.FileStream destination_file = new System.IO.FileStream(destination_pp, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    PPControl.CopyPP(destination_file);
                }
            }
            catch (System.Exception e1)
            {
                MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Copy PP failed: " + e1.Message);
            }


            MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Copying EULA to: " + destination_eula);

            try
            {
                using (System.IO.FileStream destination_file = new System.IO.FileStream(destination_eula, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    LocalizationProvider.GetEulaPdf().CopyTo(destination_file);
                }
            }
            catch (System.Exception e2)
            {
                MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Copy EULA failed: " + e2.Message);
            }


            // This runs whether or not either copy succeeded, passing on the string stored by the
            // constructor.
            MainViewModel.Instance().BeginInstallation(this.mixpanelStr);
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        /// <summary>
        /// Advancing always leads to the completion pane; Prev returns null, so there is no way
        /// back.
        /// </summary>
        public IInstallerPane Next()
        {
            return new InstallDoneControl();
        }

        public IInstallerPane Prev()
        {
            return null;
        }
    }
}
