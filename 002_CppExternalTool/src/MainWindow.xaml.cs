/*
 * Runs a WebView2 window that signs the user in or out of an online account and reports the
 * outcome as the process exit code. The constructor checks for the WebView2 Runtime and reads
 * --lang, --signout and --cn from the command line, then starts either the sign-in or the sign-out
 * flow by setting the browser's Source. The navigation handlers do the rest: Wv_NavigationStarting
 * looks for redirect and error markers and sets flags, and Wv_NavigationCompleted reads the loaded
 * URL, exchanges an auth code for a token or checks the sign-out code, then ends the process.
 * m_SignType, the status flags and m_SignoutRedirectUri are the state these handlers share. A
 * static logger writes timestamped lines to a daily file.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Directory = System.IO.Directory;

namespace CppExternalTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sign-out succeeds only when the code returned by the final page equals the earlier error
        /// code plus this offset: an error code of 5 must be followed by a code of 100005.
        /// </summary>
        private const int SIGNOUT_CODE_OFFSET = 100000;
        private string m_signoutURL;
        
        /// <summary>
        /// GetWindowLong and SetWindowLong read and write the native window style so
        /// OnSourceInitialized can remove the minimize button.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// GWL_STYLE selects the window-style slot, and WS_MINIMIZEBOX is the style bit that shows
        /// the minimize button.
        /// </summary>
        private const int GWL_STYLE = -16;        
        private const int WS_MINIMIZEBOX = 0x20000;

        private MainWindow signWin = null;
        private bool m_isCN;
        /// <summary>
        /// Non-null only when --cn was given; DoSignin, DoSignout and Wv_NavigationStarting then
        /// take its branch instead of the default sign-in and sign-out flows.
        /// </summary>
        private AuthSeedsUtils m_authSeedsUtil;

        // {F3017226-FE2A-4295-8BDF-00C3A9A7E4C5} is corresponds to Windows Webview2 Runtime
        const string WEBVIEW2_CLIENT_KEY = @"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        // Microsoft Edge WebView2 for Windows
        const string WEBVIEW2_DOWNLOAD_URL = @"https://developer.microsoft.com/en-us/microsoft-edge/webview2/consumer/";

        internal static string RegistryClientKeyVersion(RegistryKey key) => key?.GetValue("pv") as string is { Length: > 0 } ver and not "0.0.0.0" ? ver : null;

        // When WebView2 is running as admin user, registry cannot be retrieved via WOW6432Node.
        // https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/distribution#detect-if-a-webview2-runtime-is-already-installed
        static bool IsWebView2RuntimeInstalled()
        {
            // The runtime counts as installed if either the machine-wide 32-bit view key or the
            // per-user key holds a usable version; any registry error is logged and reported as
            // not installed, which stops startup in the constructor.
            try
            {
                using var sharedKey = Registry.LocalMachine.OpenSubKey(@$"SOFTWARE\WOW6432Node\{WEBVIEW2_CLIENT_KEY}");
                using var userKey = Registry.CurrentUser.OpenSubKey(@$"Software\{WEBVIEW2_CLIENT_KEY}");
                return RegistryClientKeyVersion(sharedKey) is not null || RegistryClientKeyVersion(userKey) is not null;
            }
            catch (Exception e)
            {                
                MyDebugLogListener.LOGOUT(LogType.ERROR, $"Failed to check for WebView2 Runtime: {e.Message}");
                return false;
            }
        }

        public event SignEventHandler m_SignEvent;

        /// <summary>
        /// Language passed in the sign-in URL; replaced by the argument after the last --lang on
        /// the command line.
        /// </summary>
        private string m_lang = "en";
        /// <summary>
        /// True while PostRequestToken exchanges the auth code; both navigation handlers skip their
        /// sign-in processing while it is set.
        /// </summary>
        private bool m_SigninExecStatus = false;
        /// <summary>
        /// Set when Wv_NavigationStarting sees the second error marker; Wv_NavigationCompleted then
        /// reads the error code from the loaded URL and exits.
        /// </summary>
        private bool m_SigninClosingStatus = false;
        /// <summary>
        /// Arms the final sign-out check in Wv_NavigationCompleted once the redirect carrying an
        /// error code has been seen.
        /// </summary>
        private bool m_SignoutFinalProcExecStatus = false;
        /// <summary>
        /// Redirect URI taken from the sign-out URL; Wv_NavigationStarting watches for it and
        /// clears it after reading the error code.
        /// </summary>
        private string m_SignoutRedirectUri = null;
        /// <summary>
        /// Stays -1 until read from the sign-out redirect; values below 1 make
        /// Wv_NavigationCompleted exit with 1.
        /// </summary>
        private int m_SignoutErrorCode = -1;
        /// <summary>
        /// Sign-in processing in the navigation handlers runs only for SIGN_IN and WAKEUP_SIGN_IN,
        /// and sign-out processing only for SIGN_OUT.
        /// </summary>
        private SignType m_SignType = SignType.WAKEUP_SIGN_IN;
        /// <summary>
        /// Shown in Wv_Loaded and closed when a navigation completes.
        /// </summary>
        private ProgressWindow m_ProgressWin = null;
        /// <summary>
        /// Set once the process has begun to exit, so that OnClosed does not exit again.
        /// </summary>
        private bool m_ProcessExiting = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            // Logging starts first so that every later step, including the runtime check, can
            // write to the log file.
            MyDebugLogListener.Initialize();

            InitializeComponent();

            // Releases the WebView2 control together with the window.
            Unloaded += (s, e) => wv.Dispose();

            // Normal exit then set exit code 0. Do not call Environment.Exit at the normal case. [LMD-18114]
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                MyDebugLogListener.LOGOUT(LogType.DEBUG, "Exit requested with code " + Environment.ExitCode);
                // Marks the exit as already under way so that OnClosed, reached through Close
                // below, does not call Environment.Exit a second time and replace the exit code.
                m_ProcessExiting = true;
                // Without Dispatcher, exceptions below could happen: [LMD-18576]
                // System.Runtime.InteropServices.COMException (0x8001010E): The application called an interface that was marshalled for a different thread.
                if (Application.Current != null) Application.Current.Dispatcher.Invoke(() => Close());
            };

            const string APP_NAME = @"Sony\davinci_plugin";
            const string DEFAULT_CAPTION = "Catalyst Prepare Plugin for DaVinci Resolve";
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            string app_ver = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.MinorRevision);

            // Without the runtime nothing can be shown, so the user is offered the download page
            // and the application shuts down; the return keeps the rest of the constructor from
            // running.
            if (!IsWebView2RuntimeInstalled())
            {
                MyDebugLogListener.LOGOUT(LogType.ERROR, $"Microsoft Edge WebView2 Runtime was not found on this computer. Sign-in cannot proceed.");

                var result = MessageBox.Show(string.Format(Properties.Resources.STRID_err_webview2_not_installed, WEBVIEW2_DOWNLOAD_URL), DEFAULT_CAPTION, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // UseShellExecute lets the shell open the URL in the default browser.
                        Process.Start(new ProcessStartInfo(WEBVIEW2_DOWNLOAD_URL) { UseShellExecute = true });
                    }
                    catch (Exception e)
                    {
                        MyDebugLogListener.LOGOUT(LogType.ERROR, $"Failed to open WebView2 download page: {e.Message}");
                    }
                }

                Application.Current.Shutdown();
                return;
            }

            // WebView2 keeps its profile data in a fixed folder under the user's
            // LocalApplicationData; .Result blocks until the environment exists, while control
            // initialization itself continues asynchronously.
            string userDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_NAME);
            var wv2_initialized_task = wv.EnsureCoreWebView2Async(CoreWebView2Environment.CreateAsync(userDataFolder: userDataFolder, options: new CoreWebView2EnvironmentOptions()).Result);

            var args = Environment.GetCommandLineArgs();
            // The last --lang wins, and the comparison with args.Length makes sure a value follows
            // it; a trailing --lang with nothing after it is ignored.
            int argpos = Array.FindLastIndex(args, item => (item == "--lang"));
            if (argpos != -1 && argpos + 1 != args.Length)
            {
                m_lang = args[argpos + 1];
            }
            // Only the presence of --signout and --cn matters; their positions are not used beyond
            // that.
            int argpos_SignOut = Array.FindIndex(args, item => (item == "--signout"));
            argpos = Array.FindLastIndex(args, item => (item == "--ver"));
            if (argpos != -1 && argpos + 1 != args.Length)
            {
                Regex apiSecRegex = new Regex(@"\d+\.\d+\.\d+");
                string str = args[argpos + 1];
                if (apiSecRegex.IsMatch(str)) app_ver = str;
            }
            int argpos_CN = Array.FindIndex(args, item => (item == "--cn"));
            m_isCN = (argpos_CN != -1);

            // The region flag is also published through CommonFunction before any sign-in or
            // sign-out call runs.
            CommonFunction.IsChinaRegion = m_isCN;

            if (m_isCN) m_authSeedsUtil = new AuthSeedsUtils(Constants.GetEnvInfo());

            // Settings are changed only after EnsureCoreWebView2Async finishes, and on the UI
            // thread through the dispatcher, because CoreWebView2 is null before initialization.
            wv2_initialized_task.ContinueWith((t) => Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Disable developer tools in WebView2 component to address vulnerabilities, such as SQL injection or XSS.
                wv.CoreWebView2.Settings.AreDevToolsEnabled = false;

                // Obtain product name from registry.
                string osname = "Windows 11";
                using (var rk_os_ver = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (rk_os_ver != null)
                    {
                        // Set operating system name from registry value
                        if (rk_os_ver.GetValue("ProductName") is string product_name && product_name.StartsWith("Windows"))
                        {
                            int iPos = product_name.IndexOf(' ', 8);
                            if (iPos < 0) iPos = product_name.Length;
                            osname = product_name.Substring(0, iPos);

                            // Windows 11 submitter ignores updating default product name string to remove "Windows 10" string.
                            // It means “ProductName” key has always “Windows 10” string to identification.
                            // It is said that we should use CurrentBuildNumber, instead of ProductName. [LMD-19235]
                            if (osname == "Windows 10")
                            {
                                // If build number is 22000 or later, Windows 11.
                                if (rk_os_ver.GetValue("CurrentBuildNumber") is string build_number && long.TryParse(build_number, out long build_number_int))
                                {
                                    if ((build_number_int >= 22000)) osname = "Windows 11";
                                }
                            }
                        }
                        else
                        {
                            MyDebugLogListener.LOGOUT(LogType.ERROR, $"Unknown product name: {rk_os_ver.GetValue("ProductName") ?? "(null)"}");
                        }
                    }
                    else
                    {
                        MyDebugLogListener.LOGOUT(LogType.ERROR, "Unable to find product name from registry.");
                    }
                }
                MyDebugLogListener.LOGOUT(LogType.DEBUG, "User Agent: " + wv.CoreWebView2.Settings.UserAgent);
                MyDebugLogListener.LOGOUT(LogType.DEBUG, "is dev tools enabled: " + wv.CoreWebView2.Settings.AreDevToolsEnabled);
            }));

            // Without --signout the window signs in; with it, sign-out runs only when
            // CommonFunction reports the machine online, otherwise the constructor returns with no
            // page loaded.
            if (argpos_SignOut == -1)
            {
                m_SigninExecStatus = false;
                m_SigninClosingStatus = false;
                DoSignin();
            }
            else
            {               
                if (!CommonFunction.IsOnline())
                {
                    return;
                }
                try
                {
                    // Errors from sign-out are only logged; the window stays open.
                    DoSignout();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
                }
            }

        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Closing the window ends the process with 0, unless an exit with its own code is
            // already closing it.
            if (!m_ProcessExiting) Environment.Exit(0);
        }

        /// <summary>
        /// The native handle exists from OnSourceInitialized onward, so this is the first point
        /// where the minimize button can be removed from the window style.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr wndHandle = new WindowInteropHelper(this).Handle;
            int iOldWindowStyle = GetWindowLong(wndHandle, GWL_STYLE);
            // Clears only the minimize-box bit and keeps every other style bit.
            iOldWindowStyle &= ~WS_MINIMIZEBOX;

            SetWindowLong(wndHandle, GWL_STYLE, iOldWindowStyle);
        }

        private string UrlSubstring(string url, string key)
        {
            url = HttpUtility.UrlDecode(url);

            string ret = null;

            int iKeyLen = key.Length;

            int iOffset = url.IndexOf(key);
            int iCutLen = 0;
            // A key that is absent or found at index 0 gives null, as does an empty value.
            if (0 < iOffset)
            {
                // The '&' is searched from the key's start onward; with none, the value runs to
                // the end of the URL.
                iCutLen = url.IndexOf("&", iOffset);
                if (!(iCutLen > 0))
                {
                    iCutLen = url.Length;
                }
                int iLen = iCutLen - iOffset - iKeyLen - 1;

                string code = url.Substring(iOffset + iKeyLen + 1, iLen);
                Console.WriteLine(key + " = " + code);
                if (0 < code.Length)
                {
                    ret = code;
                }
            }


            return ret;
        }

        /// <summary>
        /// Marks the flow as sign-in and points the browser at the sign-in page; the result arrives
        /// through the navigation handlers, not from this method.
        /// </summary>
        public void DoSignin()
        {
            m_SignType = SignType.SIGN_IN;

            try
            {                
                // In --cn mode the URL comes entirely from AuthSeedsUtils and none of the
                // device-ID logic below runs.
                if (m_authSeedsUtil != null)
                {
                    wv.Source = new Uri(m_authSeedsUtil.GenerateSignInUrl());
                    return;
                }

                object deviceId;
                // The device ID is stored in the registry in braces; when the value is missing, a
                // new upper-case GUID is generated and saved as "{GUID}", while the unbraced form
                // is sent.
                deviceId = CommonFunction.RegGetValueString(Constants.IED_REG_PATH_IEDCLIENT, Constants.RVE_REG_KEY_GUID, false);
                if (deviceId == null)
                {
                    deviceId = Guid.NewGuid().ToString().ToUpper();
                    var deviceIdValue = "{" + deviceId + "}";/*{GUIDString}形式*/
                    Microsoft.Win32.Registry.SetValue(Constants.IED_REG_PATH_IEDCLIENT, Constants.RVE_REG_KEY_GUID, deviceIdValue);
                }
                else
                {
                    string strDeviceId = deviceId.ToString();
                    // Strips the first and last characters, turning a stored "{ABC-123}" into
                    // "ABC-123".
                    deviceId = strDeviceId.Substring(1, strDeviceId.Length - 2);/*{GUIDString}形式からGUIDStringをデバイスIDとして取り出す*/
                }

                // The URL is the sign-in host plus the auth path with a query built below; only
                // redirect_url and device_name are URL-encoded, and the other values are appended
                // as they are.
                string signin_url = Constants.GetMdcimSigninHost() + Constants.MDCIM_SIGNIN_API_PATH_AUTH;
                string lang = m_lang;
                string reg_country = CommonFunction.GetCurrentRegionCode();
                string app_type = Constants.MDCIM_SIGNIN_APP_TYPE;                
                string device_id = deviceId.ToString();
                string device_name = Environment.MachineName;
                string device_type = "pc";

                //Create signin URI
                string signin_full_url = signin_url
                            + "?lang=" + lang
                            + "&country=" + reg_country
                            + "&app_type=" + app_type                            
                            + "&redirect_url=" + HttpUtility.UrlEncode(Constants.GetMdcimSigninRedirect())
                            + "&device_id=" + device_id
                            + "&device_name=" + HttpUtility.UrlEncode(device_name)
                            + "&device_type=" + device_type
                            ;
                // Only the base path is logged, so the query with device ID and machine name stays
                // out of the log.
                MyDebugLogListener.LOGOUT(LogType.DEBUG, "Sign in url: " + signin_url);

                // Setting Source starts navigation; Wv_NavigationStarting and
                // Wv_NavigationCompleted then watch for the redirect.
                wv.Source = new Uri(signin_full_url);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
            }

        }

        private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            m_signoutURL = CommonFunction.SignOutProc();
        }

        /// <summary>
        /// Marks the flow as sign-out; depending on CommonFunction.SignOutProc's answer it ends the
        /// process at once or navigates to a sign-out page whose redirect the navigation handlers
        /// check.
        /// </summary>
        public void DoSignout()
        {
            m_SignType = SignType.SIGN_OUT;

            try
            {
                if (m_authSeedsUtil != null)
                {
                    // In --cn mode sign-out is token revocation only: exit 0 on success, -1 on
                    // failure.
                    Environment.Exit(m_authSeedsUtil.RevokeToken() ? 0 : -1);
                    return;
                }

                string signout_url = CommonFunction.SignOutProc();
                // A null result leaves the window open with nothing loaded; "401" and "500" are
                // treated as status answers rather than URLs and end the process with 1.
                if (signout_url != null)
                {
                    if (signout_url.Equals("401"))
                    {
                        Environment.Exit(1);
                    }
                    else if (signout_url.Equals("500"))
                    {
                        System.Timers.Timer oTimer = new System.Timers.Timer(1500);
                        oTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                        oTimer.Start();
                        Environment.Exit(1);
                    }
                    else
                    {
                        string code = null;
                        // The redirect value is kept so Wv_NavigationStarting can recognise the
                        // return from the sign-out page; without it the error code is never read
                        // and no final check happens.
                        code = UrlSubstring(signout_url, Constants.MDCIM_SIGNOUT_REDIRECT_WORD);
                        if (code != null)
                        {
                            m_SignoutRedirectUri = HttpUtility.UrlDecode(code);
                            MyDebugLogListener.LOGOUT(LogType.DEBUG, "redirect_uri = " + code);
                        }
                        wv.Source = new Uri(signout_url);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
            }

        }

        /// <summary>
        /// Maps the UI culture to a language tag: "zh-CN" gives "zh-hans" and "zh-TW" gives
        /// "zh-hant"; anything else falls back to the two-letter code of the current formatting
        /// culture, such as "en", which can differ from the UI culture.
        /// </summary>
        private string GetLanguage()
        {
            string lang = "";
            string browser_language_code = System.Globalization.CultureInfo.CurrentUICulture.Name;
            browser_language_code = browser_language_code.ToLower();
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (browser_language_code == "zh-cn")
            {
                lang = "zh-hans";
            }
            else if (browser_language_code == "zh-tw")
            {
                lang = "zh-hant";
            }

            return lang;
        }

        /// <summary>
        /// Exchanges the authorization code for an access token with a synchronous JSON POST and
        /// stores it through CommonFunction.RegistAccessTokenInfo; the exit code in the finally
        /// block depends on whether that store succeeded.
        /// </summary>
        private void PostRequestToken(string _auth_code)
        {
            // Set first so the navigation handlers ignore sign-in URLs while the request runs; the
            // finally block clears it.
            m_SigninExecStatus = true;

            bool isRegistSucceeded = false;
            WebExceptionStatus we_status = WebExceptionStatus.Success;
            try
            {
                string post_url = Constants.GetMdcimSigninHost() + Constants.MDCIM_SIGNIN_API_PATH_TOKEN;
                // The body is a JSON object with the code and a fixed app_type, for example
                // {"code":"abc","app_type":"cpplugin"}.
                string postData = new JavaScriptSerializer().Serialize(new
                {
                    code = _auth_code,
                    app_type = "cpplugin"
                });

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(post_url);
                req.Method = "POST";
                req.ContentType = "application/json";                
                req.UserAgent = CommonFunction.GetUserAgentInfo();
                // ContentLength must match the UTF-8 byte count, not the character count, so the
                // body is encoded before the header is set.
                byte[] postBytes = Encoding.UTF8.GetBytes(postData.ToCharArray());
                req.ContentLength = postBytes.Length;
                Stream st = req.GetRequestStream();
                st.Write(postBytes, 0, postBytes.Length);
                st.Close();

                WebResponse res = req.GetResponse();
                using (Stream resStream = res.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(resStream);
                    var contents = sr.ReadToEnd();
                    Console.WriteLine(contents);

                    // The response is deserialized only when the token field name appears past
                    // index 0; any other response is logged and the exit code stays 1.
                    if (0 < contents.IndexOf(Constants.MDCIM_SIGNIN_API_AT))
                    {
                        AccessToken token = new JavaScriptSerializer()
                            .Deserialize<AccessToken>(contents);

                        if (token != null)
                        {
                            isRegistSucceeded = CommonFunction.RegistAccessTokenInfo(token);
                        }
                    }
                    else
                    {
                        MyDebugLogListener.LOGOUT(LogType.DEBUG, "Token request2 return : " + contents);
                    }

                }
                res.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
                if (((WebException)ex).Status == WebExceptionStatus.ProtocolError)
                {
                    we_status = WebExceptionStatus.ProtocolError;
                }
                else
                {
                    we_status = WebExceptionStatus.UnknownError;
                }
            }
            finally
            {
                m_SigninExecStatus = false;
                MyDebugLogListener.LOGOUT(LogType.DEBUG, "PostRequestToken done, exiting...");
                // The finally always ends the process: with 0 when the token was stored, else 1.
                Environment.Exit(isRegistSucceeded ? 0 : 1);
            }
        }

        /// <summary>
        /// Gives a fixed English message for each listed WebView2 error status; any status not
        /// listed falls to the default unknown-error text.
        /// </summary>
        public string WebErrorMessage(CoreWebView2WebErrorStatus status)
        {
            switch (status)
            {
                case CoreWebView2WebErrorStatus.Unknown: return "An unknown error has occurred.";
                case CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect: return "The SSL certificate common name does not match the web address.";
                case CoreWebView2WebErrorStatus.CertificateExpired: return "The SSL certificate has expired.";
                case CoreWebView2WebErrorStatus.ClientCertificateContainsErrors: return "The SSL certificate contains errors.";
                case CoreWebView2WebErrorStatus.CertificateRevoked: return "The SSL certificate has been revoked.";
                case CoreWebView2WebErrorStatus.CertificateIsInvalid: return "The SSL certificate is invalid.";
                case CoreWebView2WebErrorStatus.ServerUnreachable: return "The server is not responding.";
                case CoreWebView2WebErrorStatus.Timeout: return "The connection has timed out.";
                case CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse: return "The server returned an invalid or unrecognized response.";
                case CoreWebView2WebErrorStatus.ConnectionAborted: return "The connection was aborted.";
                case CoreWebView2WebErrorStatus.ConnectionReset: return "The connection was reset.";
                case CoreWebView2WebErrorStatus.Disconnected: return "The connection was ended.";
                case CoreWebView2WebErrorStatus.CannotConnect: return "Cannot connect to destination.";
                case CoreWebView2WebErrorStatus.HostNameNotResolved: return "Could not resolve provided host name.";
                case CoreWebView2WebErrorStatus.OperationCanceled: return "The operation was canceled.";
                case CoreWebView2WebErrorStatus.RedirectFailed: return "The request redirect failed.";
                case CoreWebView2WebErrorStatus.UnexpectedError: return "An unexpected status code indicating a failure was received.";
                case CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired: return "HTTP response status code is 401.";
                case CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired: return "HTTP response status code is 407.";
                default: return "An unknown error has occurred.";
            }
        }
        
        /// <summary>
        /// Runs before each navigation and inspects only the target URL, setting flags that
        /// Wv_NavigationCompleted acts on; the --cn redirect is the one case handled to completion
        /// here.
        /// </summary>
        private void Wv_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Console.WriteLine("Wv_Navigating()  e.Uri=" + e.Uri.ToString());
            string url = e.Uri.ToString();
            // The query string is cut off before logging, so codes and device data in it are not
            // written to the log.
            MyDebugLogListener.LOGOUT(LogType.DEBUG, "Navigating to " + (url.Contains("?") ? url.Substring(0, url.IndexOf('?')) : url));
            try
            {
                if ((SignType.SIGN_IN == m_SignType) || (SignType.WAKEUP_SIGN_IN == m_SignType))
                {
                    // In --cn mode, reaching the redirect URI finishes sign-in: AuthSeedsUtils
                    // handles the redirect and the process exits with 0 before the page loads.
                    if (m_authSeedsUtil != null && m_authSeedsUtil.IsRedirectUri(e.Uri))
                    {
                        m_authSeedsUtil.HandleAuthorizationRedirect(e.Uri);
                        m_SigninClosingStatus = true;                        
                        Environment.Exit(0);
                    }

                    // While no token request is running and no error is pending, the marker "?" +
                    // MDCIM_SIGNIN_API_AUTH_NG2 + "=" found past index 8 arms
                    // m_SigninClosingStatus; a match at index 8 or earlier is ignored.
                    if ((m_SigninExecStatus == false) && (m_SigninClosingStatus == false))
                    {
                        string _auth_ng_w2 = "?" + Constants.MDCIM_SIGNIN_API_AUTH_NG2 + "=";

                        int _iError2 = url.LastIndexOf(_auth_ng_w2);
                        if (8 < _iError2)
                        {
                            m_SigninClosingStatus = true;
                        }

                    }
                }

                if (SignType.SIGN_OUT == m_SignType)
                {
                    // Once the sign-out redirect URI is known, the first navigation whose URL
                    // contains it supplies the error code; clearing the URI and setting the final
                    // flag stop this block from running again.
                    if (m_SignoutFinalProcExecStatus == false && m_SignoutRedirectUri != null)
                    {
                        if (0 <= url.IndexOf(m_SignoutRedirectUri))
                        {
                            string errorcode = UrlSubstring(url, Constants.MDCIM_SIGNOUT_ERRORCODE_WORD);
                            MyDebugLogListener.LOGOUT(LogType.DEBUG, "error_code = " + errorcode);
                            if (errorcode != null)
                            {
                                // A non-numeric code makes Convert.ToInt32 throw; the catch below
                                // only logs it, and the final flag stays unset.
                                m_SignoutErrorCode = Convert.ToInt32(errorcode);
                                m_SignoutRedirectUri = null;
                                m_SignoutFinalProcExecStatus = true;
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
            }

        }

        /// <summary>
        /// Acts on the page that finished loading: in sign-in it reads the code or error from the
        /// redirect URL and ends the process, and in sign-out it compares the returned code with
        /// the saved error code and ends the process.
        /// </summary>
        private void Wv_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Closes the progress window opened in Wv_Loaded once a page has loaded.
            m_ProgressWin?.Close();

            string strURL = wv.CoreWebView2.Source;
            MyDebugLogListener.LOGOUT(LogType.DEBUG, "Navigation to '" + (strURL.Contains("?") ? strURL.Substring(0, strURL.IndexOf('?')) : strURL) +
                "' Completed, Status: " + e.HttpStatusCode);

            try
            {
                if ((SignType.SIGN_IN == m_SignType) || (SignType.WAKEUP_SIGN_IN == m_SignType))
                {
                    if (m_SigninExecStatus == false)
                    {
                        string _auth_w = Constants.GetMdcimSigninRedirect() + "?" + Constants.MDCIM_SIGNIN_API_AUTH + "=";
                        string _auth_ng_w = Constants.GetMdcimSigninRedirect() + "?" + Constants.MDCIM_SIGNIN_API_AUTH_NG + "=";

                        // Any URL containing the redirect address hides the window; the success
                        // prefix built from MDCIM_SIGNIN_API_AUTH and the failure prefix built
                        // from MDCIM_SIGNIN_API_AUTH_NG are then tested in turn.
                        if (0 <= strURL.IndexOf(Constants.GetMdcimSigninRedirect()))
                        {
                           Hide();
                            if (0 <= strURL.IndexOf(_auth_w))
                            {
                                // The auth code is everything after the first _auth_w.Length
                                // characters, which is the rest of the URL when it begins with the
                                // success prefix.
                                var _auth_code = strURL.Substring(_auth_w.Length, strURL.Length - _auth_w.Length);
                                PostRequestToken(_auth_code);

                                // Set sign in action flag and request do GDPR related processing.
                                CppExternalTool.GDPR.GdprUtils.ProceedAfterSignin();
                            }
                            if (0 <= strURL.IndexOf(_auth_ng_w))
                            {
                                WebExceptionStatus we_status = WebExceptionStatus.Timeout;
                                // The code after the failure prefix is matched against
                                // GetSigninErrorInfo to log its message; the process then exits
                                // with 1 whichever code it was.
                                var _auth_code = strURL.Substring(_auth_ng_w.Length, strURL.Length - _auth_ng_w.Length);

                                var info = Constants.GetSigninErrorInfo;
                                foreach (var errorInfo in info)
                                {
                                    if (_auth_code.Equals(errorInfo.Number))
                                    {
                                        MyDebugLogListener.LOGOUT(LogType.WARNING, errorInfo.Message);
                                        if (_auth_code.Equals("100104"))
                                        {
                                            we_status = WebExceptionStatus.RequestCanceled;
                                        }
                                        else if (_auth_code.Equals("100001"))
                                        {
                                            we_status = WebExceptionStatus.RequestCanceled;
                                        }
                                        break;
                                    }
                                }

                                MyDebugLogListener.LOGOUT(LogType.ERROR, "Redirect NG, exiting...");
                                Environment.Exit(1);
                            }
                        }

                        // Set by Wv_NavigationStarting when the second error marker appeared; the
                        // same marker is looked up again in the loaded URL.
                        if (m_SigninClosingStatus)
                        {
                            string _auth_ng_w2 = "?" + Constants.MDCIM_SIGNIN_API_AUTH_NG2 + "=";

                            int _iError2 = strURL.LastIndexOf(_auth_ng_w2);
                            if (8 < _iError2)
                            {
                                m_SigninClosingStatus = false;
                                Hide();

                                WebExceptionStatus we_status = WebExceptionStatus.Timeout;
                                // Exactly three characters after the marker are taken as the code:
                                // when the marker is followed by "104&y=1", the code is "104",
                                // which is looked up in GetSigninErrorInfo_2 before the exit with
                                // 1.
                                string _auth_code2 = strURL.Substring(_iError2 + _auth_ng_w2.Length, 3);

                                var info = Constants.GetSigninErrorInfo_2;
                                foreach (var errorInfo in info)
                                {
                                    if (_auth_code2.Equals(errorInfo.Number))
                                    {
                                        MyDebugLogListener.LOGOUT(LogType.WARNING, errorInfo.Message);
                                        if (_auth_code2.Equals("104"))
                                        {
                                            we_status = WebExceptionStatus.RequestCanceled;
                                        }
                                        else if (_auth_code2.Equals("001"))
                                        {
                                            we_status = WebExceptionStatus.RequestCanceled;
                                        }
                                        break;
                                    }
                                }

                                MyDebugLogListener.LOGOUT(LogType.ERROR, "Redirect NG, exiting...");
                                Environment.Exit(1);
                            }
                        }

                    }
                }
                
                if (SignType.SIGN_OUT == m_SignType)
                {
                    // The final check runs only after Wv_NavigationStarting has read an error code
                    // from the sign-out redirect.
                    if (m_SignoutFinalProcExecStatus)
                    {
                        // An error code below 1, such as 0, counts as failure and ends with 1
                        // without reading the page's code.
                        if (m_SignoutErrorCode < 1)
                        {
                            m_SignoutFinalProcExecStatus = false;
                            Environment.Exit(1);
                        }
                        else {
                            // Success needs the page's code to equal the error code plus
                            // SIGNOUT_CODE_OFFSET, so error code 7 needs code 100007. A missing
                            // code gives null, which Convert.ToInt32 turns into 0, so the check
                            // fails and the exit code is 1.
                            string code2 = UrlSubstring(strURL, Constants.MDCIM_SIGNOUT_CODE_WORD);
                            int iCode2 = Convert.ToInt32(code2);
                            if (m_SignoutErrorCode + SIGNOUT_CODE_OFFSET == iCode2)
                            {
                                m_SignoutFinalProcExecStatus = false;
                                m_SignoutErrorCode = -1;
                                Environment.Exit(0);
                            }
                            else
                            {
                                m_SignoutFinalProcExecStatus = false;
                                Environment.Exit(1);
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
            }

        }

        /// <summary>
        /// Shows a progress window over the browser until a navigation completes.
        /// </summary>
        private void Wv_Loaded(object sender, RoutedEventArgs e)
        {
            m_ProgressWin = new ProgressWindow("");
            m_ProgressWin.Show();
            // Centers the progress window on this window: with Left 100, Width 800 and a progress
            // width of 300, it is placed at 100 + 400 - 150 = 350.
            m_ProgressWin.Left = Left + Width / 2 - m_ProgressWin.Width / 2;
            m_ProgressWin.Top = Top + Height / 2 - m_ProgressWin.Height / 2;

            try
            {
                object ax = wv.GetType().InvokeMember("ActiveXInstance",
                    BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Instance, null, wv, new object[] { });
                ((dynamic)ax).Silent = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
            }
        }
    }

    /// <summary>
    /// ログ出力器
    /// </summary>
    public class MyDebugLogListener{
        
        /// <summary>
        /// Builds the log folder under LocalApplicationData from fixed subfolder names and creates
        /// it when missing, so opening the log file does not fail for want of a directory.
        /// </summary>
        private static string GetLogFolderPath()
        {
            const string APP_NAME = @"davinci_plugin";

            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
             "Sony", APP_NAME, "CppExternalTool");

            if (! Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Tags indexed by the LogType value. With four entries, the cast value must be 0 to 3; any
        /// other value makes the lookup throw, and LOGOUT's catch then switches logging off.
        /// </summary>
        private static string[] tblLogType = { " [---] ", " [DBG] ", " [WNG] ", " [ERR] " };
        /// <summary>
        /// Null means logging is off: before Initialize, after a failed Initialize, or after any
        /// write error.
        /// </summary>
        private static TextWriterTraceListener myListener = null;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // One file per day, named by the current date in yyyyMMdd form;
                // TextWriterTraceListener appends to an existing file, so several runs on the same
                // day share it.
                System.DateTime cnow = System.DateTime.Now;
                string sdate = cnow.ToString("yyyyMMdd");

                string logFolder = GetLogFolderPath();
                string file_name = logFolder + @"\" + sdate + ".log";

                myListener = new TextWriterTraceListener(file_name);
                string text_w = cnow.ToString() + @" ========================== APPLICATION START ==========================";
                myListener.WriteLine(text_w);
                myListener.Flush();
            }
            catch (Exception ex)
            {
                // On failure the listener is dropped, so the LOGOUT call below writes nothing and
                // cannot recurse further.
                myListener = null;
                System.Console.WriteLine(ex.Message);
                LOGOUT(LogType.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// ログメッセージ出力
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public static void LOGOUT(LogType type, string message)
        {
            try
            {
                // Each line is flushed at once, so entries reach the file even when the process
                // ends abruptly through Environment.Exit.
                if (myListener != null)
                {
                    string text_w = System.DateTime.Now.ToString() + tblLogType[(int)type] + message;
                    myListener.WriteLine(text_w);
                    myListener.Flush();
                }
            }
            catch (Exception ex)
            {
                // A failing write disables logging; because myListener is set to null first, the
                // recursive LOGOUT returns without writing and the recursion stops.
                myListener = null;
                System.Console.WriteLine(ex.Message);
                LOGOUT(LogType.ERROR, ex.Message);
            }
        }
    }
    
}
