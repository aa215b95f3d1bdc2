/*
 * Drives the installer window and the bootstrapper engine's detect, plan and apply sequence
 * through one shared view model. InstallerMain calls Initialize, which creates the instance,
 * subscribes to the engine events and starts detection. During detection, OnDetectRelatedBundle
 * fills RelatedProducts. OnDetectComplete then uses those versions, the launch action and any
 * /INSTALL or /UNINSTALL switch to pick the first pane and open the window, or to start a silent
 * uninstall. Panes call BeginInstallation or BeginUninstallation, which ask the engine to plan.
 * OnPlanComplete starts apply, OnApplyComplete completes the progress, and closing the window
 * shuts down the dispatcher so Run can end.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned by Initialize; until then Instance() throws instead of returning null.
        /// </summary>
        private static MainViewModel instance;


        public bool IsInstallAction { get; private set; }

        public static MainViewModel Instance()
        {
            if (instance == null)
            {
                throw new NullReferenceException($"{nameof(MainViewModel)}::Instance() was called before {nameof(MainViewModel)}::Initialize()");
            }

            return instance;
        }

        /// <summary>
        /// Keys are product codes lowercased at detection, and values are their detected versions.
        /// OnPlanRelatedBundle looks bundle ids up here after lowercasing them. Dictionary.Add
        /// throws if the same code is detected twice.
        /// </summary>
        internal Dictionary<string, Version> RelatedProducts = new Dictionary<string, Version>();

        private string nextText = "Cancel";
        private string exitText = "Cancel";
        private IInstallerPane currentView;
        /// <summary>
        /// Static so the window can be reached without the instance; each branch that opens a
        /// window assigns it here.
        /// </summary>
        public static Window mainWindow;

        /// <summary>
        /// Set for runs without UI. OnPlanComplete and OnApplyComplete read it to call ExitExecute
        /// themselves instead of waiting for the user.
        /// </summary>
        internal bool IsSilent = false;

        /// <summary>
        /// Cache and execute percentages are kept apart and averaged with integer division: cache
        /// 100 and execute 41 give Progress 70.
        /// </summary>
        private int cacheProgress;
        private int executeProgress;

        private MainViewModel(BootstrapperApplication bootstrapper)
        {
            IsThinking = false;
            IsInstallAction = false;
            Bootstrapper = bootstrapper;

            Bootstrapper.DetectComplete += OnDetectComplete;
            Bootstrapper.ApplyComplete += OnApplyComplete;
            Bootstrapper.PlanComplete += OnPlanComplete;
            Bootstrapper.DetectRelatedBundle += OnDetectRelatedBundle;
            Bootstrapper.PlanRelatedBundle += OnPlanRelatedBundle;

            Bootstrapper.CacheAcquireProgress += delegate (object sender, CacheAcquireProgressEventArgs args)
            {
                cacheProgress = args.OverallPercentage;
                Progress = (cacheProgress + executeProgress) / 2;
            };
            Bootstrapper.ExecuteProgress += delegate (object sender, ExecuteProgressEventArgs args)
            {
                executeProgress = args.OverallPercentage;
                Progress = (cacheProgress + executeProgress) / 2;
            };
            // The engine's overall progress event overwrites the average, so Progress shows
            // whichever of the three events arrived last.
            Bootstrapper.Progress += delegate (object sender, ProgressEventArgs args)
            {
                Progress = args.OverallPercentage;
            };
        }

        /// <summary>
        /// The instance and its event handlers exist before Detect is called, so the detection
        /// events reach them. LocalizationProvider is initialized before Get reads the button
        /// texts.
        /// </summary>
        public static void Initialize(BootstrapperApplication bootstrapper)
        {
            instance = new MainViewModel(bootstrapper);
            LocalizationProvider.Initialize();
            instance.NextText = LocalizationProvider.Get("WixUINext");
            instance.ExitText = LocalizationProvider.Get("WixUICancel");
            instance.ExitEnabled = true;

            // Bootstrapper is the static property that the constructor has just assigned.
            Bootstrapper.Engine.Log(LogLevel.Standard, $"Requested Action: '{Bootstrapper.Command.Action}'");
            Bootstrapper.Engine.Detect();
        }

        internal void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // /INSTALL is checked first, so it wins when both switches are given; either switch
            // overrides the engine's requested action.
            LaunchAction action = Bootstrapper.Command.Action;
            if (Bootstrapper.Command.GetCommandLineArgs().Contains("/INSTALL"))
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "Got install override flag");
                action = LaunchAction.Install;
            }
            else if (Bootstrapper.Command.GetCommandLineArgs().Contains("/UNINSTALL"))
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "Got uninstall override flag");
                action = LaunchAction.Uninstall;
            }
            Bootstrapper.Engine.Log(LogLevel.Standard, $"Bootstrapper Command:\n\tDisplay: {Bootstrapper.Command.Display}\n\tOther: [{string.Join(", ", Bootstrapper.Command.GetCommandLineArgs())}]");
            switch (action)
            {
                case LaunchAction.Help:
                    // Help shows the text, then ends the process with code 0 inside the dispatcher
                    // call, so Engine.Quit in Run is not reached on this path.
                    InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(InstallerMain.HelpText);
                        InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                        Environment.Exit(0);
                    }));
                    break;

                case LaunchAction.Install:
                    // Three passes run in priority order: a newer related version blocks,
                    // otherwise an equal version offers removal, otherwise an older version leads
                    // to an upgrade. With bundle 3.0 and related versions 2.0 and 3.0, the equal
                    // case wins and no upgrade is offered. An entry with an empty key counts only
                    // in the equal-version pass.
                    if (RelatedProducts.Count > 0)
                    {
                        Bootstrapper.Engine.Log(LogLevel.Standard, $"Related products exists.");
                        var olderVersionExists = new List<string>();
                        bool newVersionExists = false;
                        bool isSameVersionExists = false;
                        bool hasLowerVersion = false;
                        foreach (var kvp in RelatedProducts)
                        {
                            if (!string.IsNullOrEmpty(kvp.Key) && kvp.Value > Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                            {
                                newVersionExists = true;
                            }
                        }
                        if (!newVersionExists)
                        {
                            foreach (var kvp in RelatedProducts)
                            {
                                if (kvp.Value == Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                                {
                                    isSameVersionExists = true;
                                }
                            }
                        }
                        if (!newVersionExists && !isSameVersionExists)
                        {
                            foreach (var kvp in RelatedProducts)
                            {
                                if (!string.IsNullOrEmpty(kvp.Key) && kvp.Value < Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                                {
                                    if (!olderVersionExists.Contains(kvp.Key))
                                        olderVersionExists.Add(kvp.Key);
                                    hasLowerVersion = true;
                                }
                            }
                        }

                        Bootstrapper.Engine.Log(LogLevel.Standard, e.Status.ToString());
                        if (newVersionExists)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, $"New version already installed.");
                            // Window work is sent to the dispatcher that Run is pumping, because
                            // WPF windows and controls must be created on that thread.
                            InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                            {
                                // On the blocking pane, the Next button carries the remove label.
                                instance.NextText = LocalizationProvider.Get("VerifyReadyDlgRemove");
                                this.CurrentView = new CannotInstallControl();
                                CurrentView.Awake();

                                var w = new MainView();
                                mainWindow = w;
                                w.DataContext = this;
                                // Closing the window stops the dispatcher, which returns from
                                // Dispatcher.Run so that Run can call Engine.Quit.
                                w.Closed += (_sender, _e) => InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                                w.Show();
                            }));
                        }
                        else if (isSameVersionExists)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, $"Same version installed, display removing current version dialog.");
                            InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                            {
                                // With cache progress preset to 100, the averaged progress starts
                                // at 50 and only execute progress moves it: execute 60 gives 80.
                                instance.cacheProgress = 100;
                                this.CurrentView = new UninstallWelcomeControl();
                                CurrentView.Awake();

                                var w = new MainView();
                                mainWindow = w;
                                w.DataContext = this;
                                w.Closed += (_sender, _e) => InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                                w.Show();
                            }));
                        }
                        else if (hasLowerVersion)
                        {
                            // IsInstallAction is true only on the upgrade path and the
                            // fresh-install path.
                            IsInstallAction = true;
                            Bootstrapper.Engine.Log(LogLevel.Standard, $"Old version installed. Starting version up.");
                            InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                            {
                                this.CurrentView = new WelcomeControl();
                                CurrentView.Awake();

                                var w = new MainView();
                                mainWindow = w;
                                w.DataContext = this;
                                w.Closed += (_sender, _e) => InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                                w.Show();
                            }));
                        }
                    }
                    else
                    {
                        // When no related bundle was detected but the engine reports this bundle
                        // as installed, the removal pane is shown, as in the same-version case.
                        if (Bootstrapper.Engine.NumericVariables["WixBundleInstalled"] > 0)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, $"Same version installed, display removing current version dialog.");
                            InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                            {
                                instance.cacheProgress = 100;
                                this.CurrentView = new UninstallWelcomeControl();
                                CurrentView.Awake();

                                var w = new MainView();
                                mainWindow = w;
                                w.DataContext = this;
                                w.Closed += (_sender, _e) => InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                                w.Show();
                            }));

                        }
                        else
                        {
                            IsInstallAction = true;
                            InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                            {
                                this.CurrentView = new WelcomeControl();
                                CurrentView.Awake();

                                var w = new MainView();
                                mainWindow = w;
                                w.DataContext = this;
                                w.Closed += (_sender, _e) => InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                                w.Show();
                            }));
                        }
                    }
                    break;

                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                case LaunchAction.Repair:
                case LaunchAction.UpdateReplace:
                case LaunchAction.UpdateReplaceEmbedded:
                    // Runs with no display or an embedded display skip the window and plan the
                    // uninstall directly. Modify, Repair and the update actions are handled here
                    // as uninstall. IsSilent is set once the Invoke returns.
                    if (Bootstrapper.Command.Display == Display.None || Bootstrapper.Command.Display == Display.Embedded)
                    {
                        InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, $"Received silent uninstall switch");
                            Instance().BeginUninstallation();
                        }));
                        IsSilent = true;
                    }
                    else
                    {
                        InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                        {
                            instance.cacheProgress = 100;
                            this.CurrentView = new UninstallWelcomeControl();
                            CurrentView.Awake();

                            var w = new MainView();
                            mainWindow = w;
                            w.DataContext = this;
                            w.Closed += (_sender, _e) => InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                            w.Show();
                        }));
                    }
                    break;

                // Any other launch action stops detection handling with an exception, and the
                // dispatcher is stopped so that Run ends.
                default:
                    InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                    throw new InvalidOperationException($"LaunchAction {Bootstrapper.Command.Action} was not any supported value");
            }
        }

        internal void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Lowercased so that lookups by a differently cased bundle id still match.
            RelatedProducts.Add(e.ProductCode.ToLower(), e.Version);
        }

        /// <summary>
        /// Removes a related bundle whose detected version is not newer than this bundle, using
        /// Windows Installer with its UI silenced. With bundle 2.0, related 1.5 and 2.0 are removed
        /// and 2.5 is left alone. Any exception is logged at error level and does not propagate to
        /// the engine.
        /// </summary>
        internal void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            try
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, $"Got Related Bundle: [{e.Result}]{e.BundleId}/{e.State} (Current bundle: {Bootstrapper.Engine.VersionVariables["WixBundleVersion"]})");

                if (RelatedProducts.ContainsKey(e.BundleId.ToLower()))
                {
                    var version = RelatedProducts[e.BundleId.ToLower()];
                    Bootstrapper.Engine.Log(LogLevel.Standard, $"... which was detected with version {version}.");
                    if (version <= Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                    {
                        try
                        {
                            // SetInternalUI changes process-wide Windows Installer state, and it
                            // is set before ConfigureProduct so the removal shows no dialogs.
                            Installer.SetInternalUI(InstallUIOptions.Silent);
                            // Requesting InstallState.Absent removes the product; the code is
                            // uppercased to match the form product codes take.
                            Installer.ConfigureProduct(e.BundleId.ToUpper(), 0, InstallState.Absent, string.Empty);
                        }
                        catch (Exception internalEx)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, $"Uninstall failure. ex:{internalEx}");
                            // If the Windows Installer removal throws, the cached bundle
                            // executable, found by bundle id and detected version, is started with
                            // quiet uninstall switches; the process is not waited for.
                            Process.Start("C:\\ProgramData\\Package Cache\\" + e.BundleId + "\\Catalyst Prepare Plugin." + version + ".exe", "/uninstall /quiet");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               Bootstrapper.Engine.Log(LogLevel.Error, $"Exception occurred when processing related bundle '{e.BundleId}': {ex}");
            }
        }

        /// <summary>
        /// The setter swaps UIContent to the pane's control and raises both notifications so the
        /// window rebinds. It does not call Awake; callers call it after assigning.
        /// </summary>
        public IInstallerPane CurrentView
        {
            get => currentView;
            set
            {
               currentView = value;
               uiContent = currentView.AsUserControl();

               RaisePropertyChanged(nameof(CurrentView));
               RaisePropertyChanged(nameof(UIContent));

               UIContent.UpdateLayout();
            }
        }

        /// <summary>
        /// Writes the given text as UTF-8 to a consent file, then plans installation. The folder
        /// depends on which of two names the running executable's path contains. When the path
        /// contains neither, the method returns before Plan, and installation does not start.
        /// </summary>
        internal void BeginInstallation(string MixpanelFileContent)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Beginning Installation. Acceptance status: '"+MixpanelFileContent+"'");
            var processName = Process.GetCurrentProcess().MainModule.FileName;
            string writePath;
            if (processName.Contains("DaVinci"))
            {
                // The consent file lives in the local application data folder.
                writePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Sony\davinci_plugin\dataPfActive");
            }
            else if (processName.Contains("Premiere"))
            {
                writePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Sony\nle_plugin\mixpanelActive");
            }
            else
            {
                return;
            }

            new FileInfo(writePath).Directory.Parent.Create();
            new FileInfo(writePath).Directory.Create();

            // FileMode.Create truncates an existing file, so a repeated run replaces the earlier
            // content.
            using (FileStream fs = File.Open(writePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var bytes = Encoding.UTF8.GetBytes(MixpanelFileContent.ToCharArray());
                fs.Write(bytes, 0, bytes.Length);
            }
            Bootstrapper.Engine.Log(LogLevel.Standard, "Saved privacy policy data");
            Bootstrapper.Engine.Log(LogLevel.Standard, "Sending install signal");
            // The engine reports the plan's result through OnPlanComplete, which starts apply.
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        internal void BeginUninstallation()
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Sending uninstall signal");
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        /// <summary>
        /// Apply ending with this one status switches to the done pane; in every case progress is
        /// set to 100, and a silent run exits.
        /// </summary>
        internal void OnApplyComplete(object sender, ApplyCompleteEventArgs args)
        {
            if (args.Status == -2147023294)
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "User cancelled in UAC!");
                InstallerMain.BootstrapperDispatcher.Invoke(new Action(() =>
                {
                    Bootstrapper.Engine.Log(LogLevel.Standard, "Sending control change to dispatcher...");
                    this.CurrentView = new InstallDoneControl();
                    CurrentView.Awake();
                }));


            }
            // Sets the bar to full even when the last progress event reported less, such as an
            // average of 95.
            if (Progress != 100)
            {
                Progress = 100;
            }
            if (IsSilent)
            {
                ExitExecute();
            }
        }
        /// <summary>
        /// These fields back the bindable properties below; each setter raises PropertyChanged even
        /// when the value is unchanged.
        /// </summary>
        private int progress;
        private bool nextVisible;
        private bool nextEnabled;

        private bool mixpanelAcceptance;

        private bool defaultCheckState;

        private bool backVisible;
        private bool backEnabled;
        private bool exitEnabled;

        private bool isThinking;
        
        public int Progress { get
            {
                return progress;
            }
            set
            {
                progress = value;
                RaisePropertyChanged(nameof(Progress));
            } }
        public bool NextVisible
        {
            get
            {
                return nextVisible;
            }
            set
            {
                nextVisible = value;
                RaisePropertyChanged(nameof(NextVisible));
            }
        }
        public bool NextEnabled
        {
            get
            {
                return nextEnabled;
            }
            set
            {
                nextEnabled = value;
                RaisePropertyChanged(nameof(NextEnabled));
            }
        }

        public bool MixpanelAcceptance
        {
            get
            {
                return mixpanelAcceptance;
            }
            set
            {
                mixpanelAcceptance = value;
                RaisePropertyChanged(nameof(MixpanelAcceptance));
            }
        }

        public bool DefaultCheckState
        {
            get
            {
                return defaultCheckState;
            }
            set
            {
                defaultCheckState = value;
                RaisePropertyChanged(nameof(DefaultCheckState));
            }
        }


        public bool BackVisible
        {
            get
            {
                return backVisible;
            }
            set
            {
                backVisible = value;
                RaisePropertyChanged(nameof(BackVisible));
            }
        }
        public bool BackEnabled
        {
            get
            {
                return backEnabled;
            }
            set
            {
                backEnabled = value;
                RaisePropertyChanged(nameof(BackEnabled));
            }
        }
        public string NextText
        {
            get
            {
                return nextText;
            }
            set
            {
                nextText = value;
                RaisePropertyChanged(nameof(NextText));
            }
        }
        public string ExitText
        {
            get
            {
                return exitText;
            }
            set
            {
                exitText = value;
                RaisePropertyChanged(nameof(ExitText));
            }
        }
        public bool ExitEnabled
        {
            get
            {
                return exitEnabled;
            }
            set
            {
                exitEnabled = value;
                RaisePropertyChanged(nameof(ExitEnabled));
            }
        }

        public bool IsThinking
        {
            get
            {
                return isThinking;
            }
            set
            {
                isThinking = value;
                RaisePropertyChanged(nameof(IsThinking));
            }
        }


        /// <summary>
        /// The CurrentView setter writes this field directly and raises UIContent itself.
        /// </summary>
        private System.Windows.Controls.ContentControl uiContent;
        public System.Windows.Controls.ContentControl UIContent
        {
            get
            {
                return uiContent;
            }
            set
            {
                uiContent = value;
                RaisePropertyChanged(nameof(UIContent));
            }
        }

        /// <summary>
        /// Static and assigned in the private constructor; MSIHelper and the event handlers reach
        /// the engine through it.
        /// </summary>
        public static BootstrapperApplication Bootstrapper { get; private set; }


        public void NextExecute()
        {
            IInstallerPane nextPane = CurrentView.Next();
            // A null pane throws before the setter runs, so CurrentView keeps the previous pane.
            this.CurrentView = nextPane ?? throw new NullReferenceException("Next view pane was null");
             
            CurrentView.Awake();
        }

        public void BackExecute()
        {
            IInstallerPane prevPane = CurrentView.Prev();
            this.CurrentView = prevPane ?? throw new NullReferenceException("Previous view pane was null");

            CurrentView.Awake();
        }

        public void ExitExecute()
        {
            // The tutorial link opens only when the done pane is current and its flag is set, and
            // the host executable's path chooses which link. The dispatcher then shuts down, which
            // ends Run.
            var doneControl = CurrentView as InstallDoneControl;

            if (doneControl != null && doneControl.IsOpenTutorial)
            {
                var processName = Process.GetCurrentProcess().MainModule.FileName;
                if (processName.Contains("DaVinci"))
                {
                    Process.Start("https://docs.vendor.example/catalyst/manual/?cid=app-catalyst-tutorial-davinci-20250626");
                }
                else if (processName.Contains("Premiere"))
                {
                    Process.Start("https://docs.vendor.example/catalyst/manual/?cid=app-catalyst-tutorial-premiere-20250626");

                }
            }
           
            InstallerMain.BootstrapperDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Apply starts only when planning succeeded; after a negative status Exit is enabled, and a
        /// silent run exits.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // A negative status is a failure HRESULT. IntPtr.Zero passes no parent window handle
            // to Apply.
            if (e.Status >= 0)
            {
                Bootstrapper.Engine.Apply(IntPtr.Zero);
            }
            else
            {
                Bootstrapper.Engine.Log(LogLevel.Error, $"Planning failed: {e.Status}");
                ExitEnabled = true;
                if (IsSilent)
                {
                    ExitExecute();
                }
            }
        }

        private RelayCommand nextCommand;
        public RelayCommand NextCommand
        {
            get
            {
                // Commands are created on first access and reused. Next and Back can execute only
                // while their buttons are visible.
                return nextCommand ?? (nextCommand = new RelayCommand(() =>
                 {
                     NextExecute();
                 },
                () => { return NextVisible; }));
            }
        }
        private RelayCommand backCommand;
        public RelayCommand BackCommand
        {
            get
            {
                return backCommand ?? (backCommand = new RelayCommand(() =>
                 {
                     BackExecute();
                 },
                () => { return BackVisible; }));
            }
        }
        private RelayCommand exitCommand;
        public RelayCommand ExitCommand
        {
            get
            {
                // The Exit command has no can-execute condition, so ExitEnabled does not gate it.
                return exitCommand ?? (exitCommand = new RelayCommand(() =>
                {
                    ExitExecute();
                }));
            }
        }
    }
}
