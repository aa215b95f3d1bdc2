/*
 * Event argument types. ProgressEventArgs carries a progress status, the WebExceptionStatus of the
 * web request and a path, all fixed by its constructor. AppCtrlEventArgs and SignEventArgs carry
 * no data and only mark which event fired.
 */
using System;
using System.Net;

namespace CppExternalTool
{
    /// <summary>
    /// 進捗ステータスイベントの引数
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressStatus Status { get; }
        public WebExceptionStatus WebStatus { get; }
        public string Path { get; }

        public ProgressEventArgs(ProgressStatus status, WebExceptionStatus webStatus, string path)
        {
            Status = status;
            WebStatus = webStatus;
            Path = path;
        }
    }

    /// <summary>
    /// アプコンイベントの引数
    /// </summary>
    public class AppCtrlEventArgs : EventArgs
    {
    }

    /// <summary>
    /// サインインイベントの引数
    /// </summary>
    public class SignEventArgs : EventArgs
    {
    }
}
