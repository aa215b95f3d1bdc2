namespace CppExternalTool
{
    #region デリゲート宣言
    // 進捗ステータスイベントハンドラー
    public delegate void ProgressEventHandler(ProgressEventArgs e);
    // アプコンイベントハンドラー
    public delegate void AppCtrlEventHandler(AppCtrlEventArgs e);
    // サインインイベントハンドラー
    public delegate void SignEventHandler(SignEventArgs e);
    #endregion
}
