using System;
using System.Threading;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Lets one installer run at a time: the first start holds a named mutex for the life of the
    /// process, a second start is told so and ends before detection.
    /// </summary>
    public class MultipleStartMonitor
    {
        // Windows Installer's code for "another installation is already in progress".
        private const int ErrorInstallAlreadyRunning = 1618;

        private const string MutexName = "Global\\Sony.InstallerBootstrapper.SingleInstance";

        // Kept in a static field so the mutex is not collected while the process runs.
        private static Mutex instanceMutex;

        private readonly BootstrapperApplication bootstrapper;

        public MultipleStartMonitor(BootstrapperApplication bootstrapper)
        {
            this.bootstrapper = bootstrapper;
        }

        public void EnsureSingleInstance()
        {
            instanceMutex = new Mutex(true, MutexName, out bool createdNew);
            if (createdNew)
            {
                return;
            }

            bootstrapper.Engine.Log(LogLevel.Standard, "Another installer is already running; exiting.");
            LocalizationProvider.Initialize();
            MessageBox.Show(LocalizationProvider.Get("AlreadyRunning"));
            bootstrapper.Engine.Quit(ErrorInstallAlreadyRunning);
            Environment.Exit(ErrorInstallAlreadyRunning);
        }
    }
}
