/*
 * Declares the shared enumerations for log levels, Windows 10 build thresholds, sign-in state,
 * application-control requests, news read state and a background-run flag. Several members carry
 * explicit numbers, so any integer that is stored or compared depends on them.
 */
namespace CppExternalTool
{
    /// <summary>
    /// ログの種類
    /// </summary>
    public enum LogType
    {
        NONE = 0,
        DEBUG = 1,
        WARNING = 2,
        ERROR = 3,
    }

    /// <summary>
    /// Windows10ビルド番号
    /// </summary>
    public enum CHECK_WINDOWS10_BUILD
    {
        LOG = 0,
        /// <summary>
        /// Each number is a Windows 10 build number, so casting a member to int gives that build.
        /// LOG is zero.
        /// </summary>
        NOTIFICATION = 16299,
        WEBVIEW = 17110,
    }

    /// <summary>
    /// サインインの状態
    /// </summary>
    public enum SignType
    {
        NONE = -2,  // なし
        WAKEUP_SIGN_IN = -1,  // ウェイクアップサインイン
        SIGN_IN = 0,  // サインイン（ユーザー操作）
        SIGN_OUT = 1, // サインアウト（ユーザー操作）
        AUTO_SIGN_OUT = 2, // サインアウト(自動)
    }

    /// <summary>
    /// アプリケーションコントロールが依頼する処理のタイプ
    /// </summary>
    public enum ApplicationControlType
    {
        MAINWINDOW_CLOSE,
        MAINWINDOW_HOME,
        MAINWINDOW_NOTICE,
        MAINWINDOW_NOTICE_DETAILS,
        MAINWINDOW_SETTING,
        CAN_UPDATE_RVE,
        CAN_UPDATE_DESKTOP,
        WAKEUP_NOTICE_REQUEST,
        BACKGROUNDTASK_TIMEOUT,
        BACKGROUNDTASK_CONTROL,
        UPDATE_BADGE,
        BALLON_NEWS,
        DELETE_NOTICE,
        /// <summary>
        /// PROCCESS_EXIT is fixed at 99, while the members before it count up from zero. Inserting
        /// a member above it renumbers the later implicit members but never this one.
        /// </summary>
        PROCCESS_EXIT = 99,
    }

    /// <summary>
    /// アプリケーションコントロール処理のタイプ
    /// </summary>
    public enum AppControlType
    {
        NOT_INSTALL,
        STANDARD,
        UPDATE,
    }

    /// <summary>
    /// 未読既読状態
    /// </summary>
    public enum NewsReadStatus
    {
        New = -1,
        Unread = 0,
        Read = 1,
    }

    /// <summary>
    /// アプコン設定のバックグラウンド処理実行フラグ
    /// </summary>
    public enum BackgroundTaskExecValue
    {
        NOT_RUN,
        RUN,
    }
}
