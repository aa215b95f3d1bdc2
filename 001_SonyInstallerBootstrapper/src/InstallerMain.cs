using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Sony.InstallerBootstrapper.InstallerMain))]

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Bootstrapper entry point; the engine calls Run on its UI thread.
    /// </summary>
    public class InstallerMain : BootstrapperApplication
    {
        public static readonly string HelpText = "Catalyst Prepare Plugin Installer\r\nSetup.exe /INSTALL to force installation mode.\r\nSetup.exe /UNINSTALL to force uninstallation mode.";

        public static Dispatcher BootstrapperDispatcher { get; private set; }

        protected override void Run()
        {
            Engine.Log(LogLevel.Standard, "Launching custom Installer UI");

            // Captured before any UI exists; every later callback marshals onto this dispatcher.
            InstallerMain.BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            int exitCode = 0;
            try
            {
                Engine.Log(LogLevel.Standard, "Initializing Multiple Start Monitor");
                MultipleStartMonitor monitor = new MultipleStartMonitor(this);
                // Runs before the view model, so a second instance is dealt with before detection
                // begins.
                monitor.EnsureSingleInstance();
                Engine.Log(LogLevel.Standard, "Initializing UI");
                MainViewModel.Initialize(this);
                // Runs the dispatcher inside WiX to keep it synced up with internal events
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                // Any startup failure is shown to the user, and the engine is still told to quit
                // afterwards, with the failure's code.
                MessageBox.Show(ex.ToString());
                exitCode = ex.HResult;
            }
            // Reached only after the dispatcher stops, either by shutdown or after an exception.
            Engine.Quit(exitCode);
        }
    }
}
