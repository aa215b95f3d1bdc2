/*
 * Declares the progress status values; FINISH is 0, CANCEL 1 and ERROR fixed at 9.
 */
using System;
using System.Windows.Forms;

namespace CppExternalTool
{
    #region アプコン、バックグラウンド処理の外部設定
    #region Version No.J
    /// <summary>
    /// 進捗ステータス
    /// </summary>
    public enum ProgressStatus
    {
        FINISH,
        CANCEL,
        ERROR = 9
    }
    #endregion
    #endregion アプコン、バックグラウンド処理の外部設定
}
