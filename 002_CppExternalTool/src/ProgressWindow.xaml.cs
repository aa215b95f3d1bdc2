/*
 * Shows a small progress window titled with the app name and a caption, and can download a URL to
 * a file in the background. DoDownload runs DownloadTask on a thread-pool thread and, after the
 * await, raises m_event with FINISH, the resulting status and the target path. The close button is
 * removed by clearing WS_SYSMENU once the native window exists.
 */
using System;

using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Animation;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Interop;
using CppExternalTool;
using Microsoft.Win32;

namespace CppExternalTool{
    public partial class ProgressWindow : Window
    {
		private const int GWL_STYLE		= (-16);
		private const int WS_SYSMENU	= 0x80000;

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
		/// Raised only by DoDownload, after the download ends, whether it succeeded or not; with no
		/// subscriber the result is dropped.
		/// </summary>
		public event ProgressEventHandler m_event = null;// イベント

        public ProgressWindow(string desc)
        {
			InitializeComponent();

			Title = Properties.Resources.STRID_appname_IED;
			lblDesc.Text = desc;
        }

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			IntPtr hwnd = new WindowInteropHelper(this).Handle;
			int oldStyle = GetWindowLong(hwnd, GWL_STYLE);

			//閉じるボタン無効
			oldStyle &= ~WS_SYSMENU;

			SetWindowLong(hwnd, GWL_STYLE, oldStyle);
		}

		/// <summary>ダウンロード</summary>
		public async void DoDownload( string src, string dst )
		{
			WebExceptionStatus ret = await Task.Run( () => DownloadTask( src, dst ) );

			if( m_event != null )
                m_event(new ProgressEventArgs(ProgressStatus.FINISH, ret, dst));
		}

        /// <summary>
        /// ダウンロードタスク
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns>ウェブエクセプションステータス</returns>
        private WebExceptionStatus DownloadTask(string src, string dst)
        {
            // Stays Success unless an exception occurs. A WebException yields its own status and
            // anything else yields UnknownError, so DoDownload always has a status to report.
            WebExceptionStatus ret = System.Net.WebExceptionStatus.Success;

 
            Thread.Sleep(1000);

            try
            {
                WebRequest request = WebRequest.Create(src);

                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        int size;
                        byte[] buf = new byte[1024];

                        // Each read waits up to 10 seconds. FileMode.Create overwrites any
                        // existing file at dst, and data is copied 1024 bytes at a time until Read
                        // returns 0.
                        stream.ReadTimeout = 10000;

                        using (FileStream fs = new FileStream(dst, FileMode.Create, FileAccess.Write))
                        {
                            // 読み取りが終わるまでfsに書き込み続ける
                            while ((size = stream.Read(buf, 0, buf.Length)) > 0)
                            {
                                fs.Write(buf, 0, size);
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                ret = e.Status;
                Console.WriteLine(e.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, e.Message);
            }
            catch (Exception e)
            {
                ret = System.Net.WebExceptionStatus.UnknownError;
                Console.WriteLine(e.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, e.Message);
            }
            return ret;
        }
    }

}
