namespace CppExternalTool.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager のインスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CppExternalTool.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   すべてのリソース検索で、現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   {METHOD} に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_after_signin_pp_description {
            get {
                return ResourceManager.GetString("STRID_after_signin_pp_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   利用規約が更新されました。 に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_after_update_pp_description {
            get {
                return ResourceManager.GetString("STRID_after_update_pp_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IED に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_appname_IED {
            get {
                return ResourceManager.GetString("STRID_appname_IED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OK に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_btn_confirm {
            get {
                return ResourceManager.GetString("STRID_btn_confirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   後で確認する に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_check_later {
            get {
                return ResourceManager.GetString("STRID_check_later", resourceCulture);
            }
        }
        
        /// <summary>
        ///   今すぐ確認する に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_check_now {
            get {
                return ResourceManager.GetString("STRID_check_now", resourceCulture);
            }
        }
        
        /// <summary>
        ///   取消 に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_CMN_CANCEL {
            get {
                return ResourceManager.GetString("STRID_CMN_CANCEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OK に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_CMN_OK_ALL {
            get {
                return ResourceManager.GetString("STRID_CMN_OK_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   インターネット等のネットワーク接続をご確認ください に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_err_common_network_off {
            get {
                return ResourceManager.GetString("STRID_err_common_network_off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   インターネット等のネットワーク接続をご確認ください。
        ///接続可能な場合はOKを押すと、
        ///専用Webページに移動します。に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_err_common_network_off_2 {
            get {
                return ResourceManager.GetString("STRID_err_common_network_off_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {MASSAGE} に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_err_common_other {
            get {
                return ResourceManager.GetString("STRID_err_common_other", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Microsoft Edge WebView2 Runtimeがインストールされていません に型指定されたローカライズされた文字列を検索します。
        /// </summary>
        internal static string STRID_err_webview2_not_installed {
            get {
                return ResourceManager.GetString("STRID_err_webview2_not_installed", resourceCulture);
            }
        }
    }
}
