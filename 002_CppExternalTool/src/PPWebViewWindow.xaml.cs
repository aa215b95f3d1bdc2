/*
 * Hosts the privacy-policy page in a WPF browser control and decides what follows when it closes.
 * DoPP either loads a supplied policy URL or asks GdprUtils for one, showing an error or an update
 * prompt as needed. The PpInfo stored in m_PpInfo before each navigation is what Wv_Navigating
 * saves when the browser reaches the agreement redirect URL. CloseWindow marks a deliberate close,
 * so Window_Closing runs the caller's next-step action; any other close continues only if an
 * agreement for this app version is stored, otherwise the application shuts down.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Net;

using CppExternalTool.GDPR;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using CppExternalTool;
using System.Threading.Tasks;

namespace CppExternalTool
{
    public partial class PPWebViewWindow : Window
    {

        private const int GWL_STYLE         = (-16);

        private const uint WS_MINIMIZEBOX     = 0x00020000;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern Int32 GetWindowLong(
            IntPtr wnd,
            int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(
            IntPtr wnd,
            int index,
            Int32 newValue);

        /// <summary>
        /// Set only by CloseWindow, telling Window_Closing that the close followed an agreement, a
        /// refusal or an error rather than the user closing the window.
        /// </summary>
        private bool m_PPWebViewClosingStatus = false;
        /// <summary>
        /// Starts as a no-op so Window_Closing can invoke it even when DoPP received no action.
        /// </summary>
        private Action m_ProceedNextWindow = () => { };
        /// <summary>
        /// Passed to GdprUtils.SaveAgreedData at the redirect; it is assigned before each wv.Source
        /// change so it matches the page shown.
        /// </summary>
        private PpInfo m_PpInfo = new PpInfo();

        /// <summary>Wv_Loaded()で、ProgressWindowを生成する</summary>
        private ProgressWindow m_ProgressWin = null;

        public PPWebViewWindow()
        {
            InitializeComponent();

            this.m_PPWebViewClosingStatus = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The native handle exists only once the source is initialized, so the minimize bit is
            // cleared here by reading the style, masking WS_MINIMIZEBOX off and writing it back.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int oldStyle = GetWindowLong(hwnd, GWL_STYLE);

            //最小化ボタン無効
            oldStyle &= ~(int)WS_MINIMIZEBOX;

            SetWindowLong(hwnd, GWL_STYLE, oldStyle);
        }

        /// <summary>
        /// URL内の文字列を取得する。
        /// </summary>
        /// <remarks>
        /// URL内のkeyに指定した文字列が一致した時に、
        /// key=の後の文字列を返却する。
        /// </remarks>
        /// <param name="url">URL</param>
        /// <param name="key">URL内の文字列</param>
        /// <returns>URL内のkeyの後の文字列</returns>
        private string UrlSubstring(string url, string key)
        {
            string value = null;
            int key_length = key.Length;
            int pos = url.IndexOf(key);
            int end_pos;

            // Only a match after index 0 counts, so a key at the very start of the URL gives null.
            // The value starts one character past the key, skipping the = sign, and runs to the
            // next & or the end of the URL.
            if (0 < pos)
            {
                end_pos = url.IndexOf(@"&", pos);
                if (0 >= end_pos)
                {
                    end_pos = url.Length;
                }

                // Example: url "a?k=xy&z" with key "k" gives pos 2, end_pos 6, copylength 6-2-1-1
                // = 2 and Substring(4, 2) = "xy". The url "a?k=&z" gives an empty string, so null
                // is returned.
                int copylength = (end_pos - pos) - key_length - 1;
                string substr = url.Substring((pos + key_length + 1), copylength);
                Console.WriteLine(key + " = " + substr);

                if (0 < substr.Length)
                {
                    value = substr;
                }
            }
            return value;
        }

        /// <summary>
        /// プライバシーポリシー表示
        /// </summary>
        /// <param name="isSettingMode">設定解除モード</param>
        /// <param name="info">PP情報</param>
        public void DoPP(bool isSettingMode=false, PpInfo info=null, Action _proceedNextWindow = null)
        {
            // Stored first, so even the error paths that close the window run the caller's action
            // through Window_Closing.
            m_ProceedNextWindow = _proceedNextWindow != null ? _proceedNextWindow : () => { };

            try
            {
                if( info != null)
                {
                    // PP情報あればそれをURLに設定
                    this.m_PpInfo = info;
                    this.wv.Source = new Uri(this.m_PpInfo.Url);

                    return;
                }

                GdprUtils.ProceedPpCheck(isSettingMode, (result) => {

                    // Errors close through CloseWindow, which sets the closing flag, so
                    // Window_Closing proceeds to the next step instead of shutting down.
                    if( result.Error == GetPpError.Network )
                    {
                        InformationShow(Properties.Resources.STRID_err_common_network_off);
                        CloseWindow();
                        
                        return;
                    }
                    if (result.Error == GetPpError.Other)
                    {
                        InformationShow(Properties.Resources.STRID_err_common_other);
                        CloseWindow();

                        return;
                    }

                    PpInfo ppInfo = result.PpInfo;

                    // With no update needed the current policy is shown straight away; otherwise
                    // the user is asked first.
                    if ( ! ppInfo.Is_update_needed )
                    {
                        // 更新不要の場合、そのままPPを表示
                        this.m_PpInfo = ppInfo;
                        this.wv.Source = new Uri(ppInfo.Url);

                        return;
                    }

                    // 更新ダイアログ
                    ShowUpdateConfirm(ppInfo);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, e.Message);
            }
        }

        /// <summary>
        /// プライバシーポリシー更新ダイアログ表示
        /// </summary>
        /// <param name="info">前回利用時のPP情報</param>
        private void ShowUpdateConfirm(PpInfo info)
        {

            // Answering No closes the window as a deliberate close. Any other answer loads the
            // policy only when online. Offline, a message is shown and the prompt repeats through
            // a nested call per retry, until the user refuses or the network is back.
            System.Windows.Forms.DialogResult result = GdprUtils.ShowPpConfirmDialog();
            if (result == System.Windows.Forms.DialogResult.No)
            {
                CloseWindow();
            }
            else if (CommonFunction.IsOnline())
            {
                // OKならPP webviewを開く
                this.m_PpInfo = info;
                wv.Source = new Uri(info.Url);
            }
            else
            {
                InformationShow(Properties.Resources.STRID_err_common_network_off_2);
                ShowUpdateConfirm(info);
            }
        }

        /// <summary>
        /// インフォメーション表示
        /// </summary>
        /// <param name="message">メッセージ</param>
        private void InformationShow(string message)
        {
            ButtonTextCustomizableMessageBox formMessageBox = new ButtonTextCustomizableMessageBox();
            formMessageBox.ButtonText.OK = Properties.Resources.STRID_CMN_OK_ALL;
            formMessageBox.Show(message, Properties.Resources.STRID_appname_IED, System.Windows.Forms.MessageBoxButtons.OK);
        }

        private void CloseWindow()
        {
            m_PPWebViewClosingStatus = true;
            Close();
        }

        private void Wv_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Console.WriteLine("Wv_Navigating()  e.Uri=" + e.Uri.ToString());
            MyDebugLogListener.LOGOUT(LogType.DEBUG, e.Uri.ToString());

            string uristr = e.Uri.ToString();

            // The redirect prefix marks the end of the policy page. Only when saving from m_PpInfo
            // and the redirect URI succeeds is the agreement sent to the server and the
            // update-needed flag cleared. Either way the navigation is cancelled and the window
            // closed.
            if (uristr.StartsWith(Constants.GetMdcimPpRedirect()))
            {
                if(GdprUtils.SaveAgreedData(this.m_PpInfo, e.Uri))
                {
                    // 同意済みを送信、失敗してもキャンセルしない
                    GdprUtils.UpdateAgreedPpToServer();

                    GdprUtils.RegistIsUpdateNeededAtNotify(false);
                }

                e.Cancel = true;
                CloseWindow();

                return;
            }
        }

        private void Wv_Navigated(object sender, NavigationEventArgs e)
        {
            Console.WriteLine("Wv_Navigated()  e.Uri=" + e.Uri.ToString());
            MyDebugLogListener.LOGOUT(LogType.DEBUG, e.Uri.ToString());

           // Each completed navigation closes the progress window from Wv_Loaded. Navigations this
           // browser did not itself initiate are only logged and end here.
           m_ProgressWin?.Close();
            bool navigationFlag = e.IsNavigationInitiator;
            if( navigationFlag == false )
            {
                MyDebugLogListener.LOGOUT(LogType.DEBUG, e.Uri.ToString());
                return;
            }

            try
            {
            }
            catch (Exception ex )
            {
                Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Windowクローズ処理
        /// </summary>
        /// <remarks>
        /// 同意済みでないままクローズされた場合はアプリケーションを終了する。
        /// </remarks>
        /// <param name="sender">
        ///     本ウィンドウ
        /// </param>
        /// <param name="e">
        ///     持ち主が取り消されることを承認するために設定できるオブジェクト。
        /// </param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The progress window from Wv_Loaded goes with this one, even if no page has loaded.
            m_ProgressWin?.Close();

            // A deliberate close runs the next-step action. A user close still proceeds when an
            // agreed version exists and matches this app version. Otherwise the application shuts
            // down without an agreement.
            if (m_PPWebViewClosingStatus)
            {
                // 承認ボタンか拒否ボタンをクリックして終了

                // 次画面（又はデータ更新チェック）へ
                m_ProceedNextWindow();
            }
            else if( GdprUtils.GetAgreedPpVersion() != null && GdprUtils.IsAgreedThisAppVersion() )
            {
                // 通知タイミングで同意。

                // 次画面（又はデータ更新チェック）へ
                m_ProceedNextWindow();
            }
            else
            {
                // 同意せずに本ウィンドウがクローズされたらアプリケーションを終了
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void Wv_Loaded(object sender, RoutedEventArgs e)
        {

            // Shown once the browser control loads, then centred on this window from its Left,
            // Top, Width and Height. Wv_Navigated or Window_Closing closes it.
            m_ProgressWin = new ProgressWindow("");
            m_ProgressWin.Show();

            // オーナー画面の中心に配置
            this.m_ProgressWin.Left = this.Left + this.Width / 2d - this.m_ProgressWin.Width / 2d;
            this.m_ProgressWin.Top = this.Top + this.Height / 2d - this.m_ProgressWin.Height / 2d;
        }
    }

}
