/*
 * Fetches privacy-policy consent state from a server and uses it to decide which dialogs or
 * windows appear at startup and after sign-in. It keeps the agreed consent in the registry under
 * Constants.PP_REG_PATH. ProceedPpCheck runs the online check and GetPpInfoFromServer on a worker
 * task behind a modal progress window, then passes a GetPpResult to a callback.
 * HandleGetPpInfoResult takes such a result and does one of three things: it saves the server
 * agreement and shows the main window, it asks the user through ShowPpConfirmDialog and
 * HandlePpConfirmDialogResult, or it shuts the application down. Values written by the Regist
 * methods are read back by the Get methods to build requests and to judge whether this app version
 * was already agreed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.Win32;

using CppExternalTool.Properties;
using System.Windows.Forms;

namespace CppExternalTool.GDPR
{
    public static class GdprUtils
    {
        /// <summary>
        /// Query-string keys for the GET requests. The LAST_* keys are sent only on the
        /// unauthenticated path, and only when a stored value exists.
        /// </summary>
        private static readonly string REQUEST_PARAM_COUNTRY = "country";
        private static readonly string REQUEST_PARAM_LANG = "lang";
        private static readonly string REQUEST_PARAM_SETTING_MODE = "is_setting_mode";
        private static readonly string REQUEST_PARAM_LAST_VERSION = "last_version";
        private static readonly string REQUEST_PARAM_LAST_AGREE_COUNTRY = "last_agree_country";
        private static readonly string REQUEST_PARAM_LAST_OPTIN = "last_optin";

        /// <summary>
        /// JSON property names of the PUT body built by CreateUpdateAgreedPpBody.
        /// </summary>
        private static readonly string REQUEST_BODY_REGION_GROUP = "region_group";
        private static readonly string REQUEST_BODY_VERSION = "version";
        private static readonly string REQUEST_BODY_OPTIN = "optin";
        private static readonly string REQUEST_BODY_AGREE_DATE = "agree_date";

        /// <summary>
        /// Query keys read from the redirect URI by SaveAgreedData(PpInfo, Uri).
        /// </summary>
        private static readonly string REDIRECT_PARAM_SERVER_DATE = "server_date";
        private static readonly string REDIRECT_PARAM_OPTIN = "optin";

        /// <summary>
        /// ネットワークチェック⇒PP情報取得を行う
        /// </summary>
        public static void ProceedPpCheck(bool isSettingMode, Action<GetPpResult> completion)
        {
            // プログレスウィンドウ
            ProgressWindow progressWin = new ProgressWindow("");
            // Filled in by the worker task. PpInfo is assigned only on success, so a null PpInfo
            // marks every failure path, including an exception thrown before it is set.
            GetPpResult result = new GetPpResult();

            // The task is not awaited. Instead, the ShowDialog call at the end holds this thread
            // in a modal loop while the task works.
            Task task = Task.Run(() =>
            {
                try
                {
                    // オンラインチェック
                    if (!CommonFunction.IsOnline())
                    {
                        // ネットワークエラー
                        result.Error = GetPpError.Network;
                        return;
                    }

                    var info = GdprUtils.GetPpInfoFromServer(isSettingMode);

                    if (info == null)
                    {
                        // その他のエラー
                        result.Error = GetPpError.Other;
                        return;
                    }

                    result.PpInfo = info;
                }
                finally
                {
                    // The finally block also runs on the early returns, so the dialog always
                    // closes and completion always runs once, on the dialog's UI thread. The window
                    // is created before the task starts, so it is there however fast the task ends.
                    progressWin.Dispatcher.Invoke(() =>
                    {
                        progressWin?.Close();
                        progressWin = null;
                        completion?.Invoke(result);
                    });
                }
            });

            // Blocks the calling thread until the window is closed from the task's finally block.
            progressWin.ShowDialog();
        }

        /// <summary>
        /// pp情報取得
        ///
        /// _is_setting_mode:"pp設定"からの起動の場合にtrueを指定
        /// </summary>
        public static PpInfo GetPpInfoFromServer(bool _is_setting_mode = false)
        {
            // Signed-in users are queried by user ID with their access token. Everyone else sends
            // the locally stored agreement as query parameters instead.
            if (!CommonFunction.CheckSignin())
            {
                return GetPpInfoNoAuth(_is_setting_mode);
            }
            else
            {
                return GetPpInfoWithAuth(_is_setting_mode);
            }
        }

        private static PpInfo GetPpInfoWithAuth(bool _is_setting_mode)
        {
            // pp認証URLを生成
            string reqUrl = CreateGetPpUrlWithAuth(_is_setting_mode);
            // A null URL means the user profile could not be read. The request then falls back to
            // the unauthenticated endpoint rather than failing.
            if (string.IsNullOrEmpty(reqUrl))
            {
                return GetPpInfoNoAuth(_is_setting_mode);
            }

            // The access token comes from the sign-in registry key. If that read returns null, the
            // concatenation below yields just "Bearer ".
            string? _token = CommonFunction.RegGetValueString(Constants.MDCIM_REG_PATH_SIGNIN, Constants.MDCIM_REG_KEY_SIGNIN_AT, false);
            var reqPp = (HttpWebRequest)System.Net.WebRequest.Create(reqUrl);
            reqPp.Method = "GET";
            reqPp.ContentType = "application/json";
            string credentials = "Bearer " + _token;
            reqPp.Headers.Add("Authorization", credentials);
            reqPp.UserAgent = CommonFunction.GetUserAgentInfo();

            try
            {
                // Any failure ends in the catch and yields null, which ProceedPpCheck reports as
                // GetPpError.Other. This includes a non-success HTTP status, which GetResponse
                // raises as a WebException.
                using (WebResponse response = reqPp.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    Console.WriteLine(((HttpWebResponse)response).StatusDescription);

                    StreamReader reader = new StreamReader(stream);
                    string resString = reader.ReadToEnd();
                    Console.WriteLine(resString);
                    // JavaScriptSerializer maps the JSON properties onto PpInfo's properties by
                    // name.
                    return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<PpInfo>(resString);
                }
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        private static string CreateGetPpUrlWithAuth(bool _is_setting_mode)
        {
            string lang = CommonFunction.GetLanguage();
            string region = CommonFunction.GetCurrentRegionCode();

            UserProfile userProfile = new UserProfile();
            // Returns null when the profile lookup fails, which GetPpInfoWithAuth treats as the
            // signal to use the unauthenticated request.
            if (!CommonFunction.GetUserProfile(ref userProfile))
            {
                return null;
            }
            string userId = userProfile.User_id;

            var param = HttpUtility.ParseQueryString(string.Empty);
            param.Add(REQUEST_PARAM_COUNTRY, region);
            // lang joins the language and region; for example, language "en" and region "US" give
            // lang=en-US alongside country=US.
            param.Add(REQUEST_PARAM_LANG, lang + "-" + region);
            // bool.ToString yields "True" or "False", with a capital letter.
            param.Add(REQUEST_PARAM_SETTING_MODE, _is_setting_mode.ToString());

            // The user ID is formatted into the WEB_API_PP_STATUS path template, so the endpoint
            // differs per user.
            string path = Constants.GetMdcimPpHost() + string.Format(Constants.WEB_API_PP_STATUS, userId);

            // ParseQueryString(string.Empty) gives a collection whose ToString URL-encodes the
            // pairs as key=value joined by &. UriBuilder then places that string as the query of
            // the path.
            string reqUrl = new UriBuilder(path)
            {
                Query = param.ToString()
            }.Uri.ToString();

            return reqUrl;
        }

        private static PpInfo GetPpInfoNoAuth(bool _is_setting_mode)
        {
            string reqUrl = CreateGetPpUrlNoAuth(_is_setting_mode);

            // Builds the same GET request as the authenticated path but without an Authorization
            // header. Errors likewise become null.
            var reqPp = (HttpWebRequest)System.Net.WebRequest.Create(reqUrl);
            reqPp.Method = "GET";
            reqPp.ContentType = "application/json";
            reqPp.UserAgent = CommonFunction.GetUserAgentInfo();

            try
            {
                using (WebResponse response = reqPp.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    Console.WriteLine(((HttpWebResponse)response).StatusDescription);

                    StreamReader reader = new StreamReader(stream);
                    string resString = reader.ReadToEnd();
                    Console.WriteLine(resString);
                    return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<PpInfo>(resString);
                }
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        private static string CreateGetPpUrlNoAuth(bool _is_setting_mode)
        {
            string lang = CommonFunction.GetLanguage();
            string region = CommonFunction.GetCurrentRegionCode();
            int? version = GetAgreedPpVersion();
            string country = GetAgreedCountry();
            // GetAgreedOptinInfo returns an empty OptinInfo when nothing is stored. So the optin
            // check below passes even before any agreement, and last_optin then carries that empty
            // instance's ToString.
            OptinInfo optin = GetAgreedOptinInfo();

            var param = HttpUtility.ParseQueryString(string.Empty);
            param.Add(REQUEST_PARAM_COUNTRY, region);
            param.Add(REQUEST_PARAM_LANG, lang + "-" + region);
            param.Add(REQUEST_PARAM_SETTING_MODE, _is_setting_mode.ToString());
            // Version and country are added only when present in the registry. A user who never
            // agreed therefore sends just country, lang, is_setting_mode and last_optin.
            if (version != null)
            {
                param.Add(REQUEST_PARAM_LAST_VERSION, version.ToString());
            }
            if (country != null)
            {
                param.Add(REQUEST_PARAM_LAST_AGREE_COUNTRY, country);
            }
            if (optin != null)
            {
                param.Add(REQUEST_PARAM_LAST_OPTIN, optin.ToString());
            }

            string reqUrl = new UriBuilder(Constants.GetMdcimPpHost() + Constants.WEB_API_PP)
            {
                Query = param.ToString()
            }.Uri.ToString();

            return reqUrl;
        }

        /// <summary>
        /// サーバーへ同意したPP情報を送信
        /// </summary>
        public static void UpdateAgreedPpToServer()
        {
            // The task is fire-and-forget: it is not returned, so callers cannot wait for or
            // observe the upload, and failures are only written to the console.
            System.Threading.Tasks.Task.Run(() =>
            {
                // ログイン済みでなければ何もしない
                if (!CommonFunction.CheckSignin())
                {
                    return;
                }

                try
                {
                    string? _token = CommonFunction.RegGetValueString(Constants.MDCIM_REG_PATH_SIGNIN, Constants.MDCIM_REG_KEY_SIGNIN_AT, false);

                    // ユーザーIDを取得
                    UserProfile userProfile = new UserProfile();
                    if (!CommonFunction.GetUserProfile(ref userProfile))
                    {
                        return;
                    }
                    string userId = userProfile.User_id;

                    // pp認証URLを生成
                    string reqUrl = Constants.GetMdcimPpHost() +
                        string.Format(Constants.WEB_API_PP_STATUS, userId);

                    // The body is built from the locally stored agreement, so the Regist methods
                    // must have run before it carries any values.
                    string bodyJson = CreateUpdateAgreedPpBody();

                    var reqPp = (HttpWebRequest)System.Net.WebRequest.Create(reqUrl);
                    reqPp.Method = "PUT";
                    reqPp.ContentType = "application/json";
                    string credentials = "Bearer " + _token;
                    reqPp.Headers.Add("Authorization", credentials);
                    reqPp.UserAgent = CommonFunction.GetUserAgentInfo();

                    // System.Text.Json's default encoder escapes non-ASCII characters, so the body
                    // is ASCII. ContentLength must equal the byte count written to the request
                    // stream.
                    byte[] bytes = Encoding.ASCII.GetBytes(bodyJson);
                    reqPp.ContentLength = bytes.Length;

                    WebResponse response;
                    using (Stream stream = reqPp.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    // The response is read only for its status line. An error status throws and
                    // lands in the catch.
                    response = reqPp.GetResponse();

                    Console.WriteLine(((HttpWebResponse)response).StatusDescription);
                    response.Close();
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            });
        }

        /// <summary>
        /// PP情報更新時のbodyを生成
        /// </summary>
        public static string CreateUpdateAgreedPpBody()
        {
            string? regionGroup = GetAgreedRegionGroup();
            int? version = GetAgreedPpVersion();
            OptinInfo optin = GetAgreedOptinInfo();
            string agreeDate = GetAgreedDate();

            // Missing registry values serialize as JSON null. The version is sent as a string
            // (stored version 3 becomes "3"), and optin as the dictionary from
            // OptinInfo.GetDictionaly.
            Dictionary<string, object> bodyJson = new Dictionary<string, object>()
                {
                    { REQUEST_BODY_REGION_GROUP, regionGroup },
                    { REQUEST_BODY_VERSION, version?.ToString() },
                    { REQUEST_BODY_OPTIN, optin?.GetDictionaly() },
                    { REQUEST_BODY_AGREE_DATE, agreeDate }
                };
            var json = JsonSerializer.Serialize(bodyJson);

            return json;
        }

        /// <summary>
        /// PP確認ダイアログを表示
        /// </summary>
        public static DialogResult ShowPpConfirmDialog()
        {
            // A user who has agreed before, under the current major.minor app version, gets a
            // Yes/No choice between checking now and checking later. Anyone else gets OK/Cancel,
            // where Cancel makes HandlePpConfirmDialogResult shut the application down.
            if (GetAgreedPpVersion() != null && IsAgreedThisAppVersion())
            {
                // 変更確認ダイアログ（更新後）
                var msgBox = new ButtonTextCustomizableMessageBox();
                msgBox.ButtonText.Yes = Resources.STRID_check_now;
                msgBox.ButtonText.No = Resources.STRID_check_later;
                return msgBox.Show(Resources.STRID_after_update_pp_description, Resources.STRID_appname_IED, MessageBoxButtons.YesNo);
            }
            else
            {
                // 変更確認ダイアログ（初回）
                var msgBox = new ButtonTextCustomizableMessageBox();
                msgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_btn_confirm;
                msgBox.ButtonText.Cancel = CppExternalTool.Properties.Resources.STRID_CMN_CANCEL;
                return msgBox.Show(Resources.STRID_after_update_pp_description, Resources.STRID_appname_IED, MessageBoxButtons.OKCancel);
            }
        }

        /// <summary>
        /// PP確認ダイアログの結果イベント
        /// </summary>
        public static void HandlePpConfirmDialogResult(
            bool isSettingMode, PpInfo info, DialogResult result, System.Action showMainWindow
        )
        {
            // ユーザー同意拒否はアプリ終了
            if (result == DialogResult.Cancel)
            {
                // Cancel comes from the first-time OK/Cancel dialog, where declining means the
                // application cannot be used.
                System.Windows.Application.Current.Shutdown();
            }
            // ユーザー同意許可 or 初回確認画面のOK
            else if (result == DialogResult.Yes || result == DialogResult.OK)
            {
                // オフライン時はオンラインを促すダイアログを表示してからリトライ
                if (!CommonFunction.IsOnline())
                {
                    // Yes comes from the returning-user dialog. After the offline notice the
                    // confirm dialog is shown again and handled recursively, so the user loops
                    // until online or chooses to check later.
                    if (result == DialogResult.Yes)
                    {
                        // 変更確認ダイアログ（更新後）
                        var offlineMsgBox = new ButtonTextCustomizableMessageBox();
                        offlineMsgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_CMN_OK_ALL;
                        offlineMsgBox.Show(Resources.STRID_err_common_network_off_2, Resources.STRID_appname_IED, MessageBoxButtons.OK);

                        HandlePpConfirmDialogResult(isSettingMode, info, GdprUtils.ShowPpConfirmDialog(), showMainWindow);
                    }
                    else if (result == DialogResult.OK)
                    {
                        // 変更確認ダイアログ（初回）
                        var offlineMsgBox = new ButtonTextCustomizableMessageBox();
                        // A first-time user who is offline cannot view the policy, so the
                        // application shuts down after the notice.
                        offlineMsgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_CMN_OK_ALL;
                        offlineMsgBox.Show(Resources.STRID_err_common_network_off, Resources.STRID_appname_IED, MessageBoxButtons.OK);
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                else
                {
                    // When online, the policy window opens non-modally, and showMainWindow is
                    // handed on to run when that flow completes.
                    GdprUtils.ShowPpWindow(isSettingMode, info, showMainWindow);
                }
            }
            else if (result == DialogResult.No)
            {
                // Checking later skips the policy window and continues straight to the main
                // window. Any other DialogResult does nothing.
                showMainWindow?.Invoke();
            }
        }

        /// <summary>
        /// PP情報があるかチェック
        /// </summary>
        public static void HandleGetPpInfoResult(bool isSettingMode, GetPpResult result, System.Action showMainWindow)
        {
            // If the server could not be reached, a user already agreed under this app version
            // continues with the stored agreement. Anyone else sees a network or general error and
            // the app shuts down.
            if (result.Error.IsError)
            {
                if (GetAgreedPpVersion() != null && IsAgreedThisAppVersion())
                {
                    showMainWindow?.Invoke();
                }
                else
                {
                    // IsOnline is checked again to pick the message; the error kind inside result
                    // is not consulted here.
                    if (!CommonFunction.IsOnline())
                    {
                        var offlineMsgBox = new ButtonTextCustomizableMessageBox();
                        offlineMsgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_CMN_OK_ALL;
                        offlineMsgBox.Show(Resources.STRID_err_common_network_off, Resources.STRID_appname_IED, MessageBoxButtons.OK);
                    }
                    else
                    {
                        var offlineMsgBox = new ButtonTextCustomizableMessageBox();
                        offlineMsgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_CMN_OK_ALL;
                        offlineMsgBox.Show(Resources.STRID_err_common_other, Resources.STRID_appname_IED, MessageBoxButtons.OK);
                    }

                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                // On success, Is_update_needed decides the path. When it is false, the server
                // agreement is current and is mirrored locally. When it is true, the user is asked
                // to review the changed policy.
                if (!result.PpInfo.Is_update_needed)
                {
                    // 取得したデータから同意情報を保存
                    SaveServerAgreeData(result);

                    showMainWindow?.Invoke();
                }
                else
                {
                    // 変更しますか？ダイアログを表示
                    HandlePpConfirmDialogResult(isSettingMode, result.PpInfo, ShowPpConfirmDialog(), showMainWindow);
                }
            }
        }

        private static void SaveServerAgreeData(GetPpResult result)
        {
            PpInfo resPpInfo = result.PpInfo;

            // Saves only when both the agreement date and opt-in are present, so a server record
            // without an agreement leaves the registry unchanged.
            if (resPpInfo.Agreed_date != null && resPpInfo.Agreed_optin != null)
            {
                GdprUtils.SaveAgreedData(resPpInfo);
            }
        }

        /// <summary>
        /// pp確認画面を表示
        /// </summary>
        public static void ShowPpWindow(bool isSettingMode, PpInfo info, System.Action showMainWindow)
        {
            // 確認・変更画面
            var webWindow = new PPWebViewWindow();
            // DoPP receives the callback that continues to the main window. Show returns
            // immediately, so this method does not wait for the user.
            webWindow.DoPP(isSettingMode, info, () =>
            {
                showMainWindow?.Invoke();
            });
            webWindow.Show();
        }

        /// <summary>
        /// 合意したデータを保存
        /// </summary>
        public static void SaveAgreedData(PpInfo serverInfo)
        {
            // 国情報を保存
            RegistAgreedRegionGroup(serverInfo.Last_agreed_region_group);
            // バージョン情報を保存
            RegistAgreedPpVersion(serverInfo.Agreed_version.GetValueOrDefault());
            // 同意日を保持
            RegistAgreedDate(serverInfo.Agreed_date);
            // 合意内容を保存
            RegistAgreedOptinInfo(serverInfo.Agreed_optin);
        }

        /// <summary>
        /// 合意したデータを保存
        ///
        /// 成功時はtrue、失敗時はfalseを返す。
        /// </summary>
        public static bool SaveAgreedData(PpInfo resInfo, Uri redirect)
        {
            // redirect URLのクエリリストを取得
            var queryList = HttpUtility.ParseQueryString(redirect.Query);

            // server_date
            string? server_date = queryList.Get(REDIRECT_PARAM_SERVER_DATE);
            // The redirect's server_date must equal the one in the fetched PP info. A redirect
            // from another request is therefore rejected, as is one that lacks server_date while
            // the info has one. Nothing is saved in either case.
            if (resInfo.Server_date != server_date)
            {
                return false;
            }

            // サーバーから返却のoptin情報を取得
            string? opt_str = queryList.Get(REDIRECT_PARAM_OPTIN);
            if (opt_str == null)
            {
                return false;
            }
            // The optin query value is parsed as JSON into OptinInfo. A malformed value throws out
            // of this method rather than returning false.
            OptinInfo optin = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<OptinInfo>(opt_str);

            // コピー機能リセット
            if (!optin.HasTrue())
            {
                // ログのコピー回数をクリア
                CommonFunction.ClearLogCount();
            }

            // 国情報を保存
            RegistAgreedCountry(CommonFunction.GetCurrentRegionCode());
            // 国グループを保存
            RegistAgreedRegionGroup(resInfo.Region_group);
            // ppバージョンを保持
            RegistAgreedPpVersion(resInfo.Version);
            // 合意日を保持
            RegistAgreedDate(server_date);
            // optinの合意情報を保持
            RegistAgreedOptinInfo(optin);
            // appバージョンを保持
            RegistAgreedCurrentAppVersion();
            // Success is reported only after every value has been written, including the
            // major.minor app version. The country saved is the current region, not one taken from
            // the server.
            return true;
        }

        /// <summary>
        /// サインイン成功時の処理
        /// </summary>
        public static void ProceedAfterSignin()
        {
            // IsFirstSignin returns true only while the flag is still unset or "True", so the
            // first sign-in takes the "AtFirst" path.
            if (IsFirstSignin())
            {
                // 初回サインイン
                ProceedAfterSigninAtFirst();
            }
            else
            {
                // Later sign-ins compare the server agreement with the local one.
                ProceedAfterSigninAtSecond();
            }
        }

        private static void ProceedAfterSigninAtSecond()
        {
            // Runs the PP check in setting mode. A null PpInfo means an error, which is silently
            // ignored.
            GdprUtils.ProceedPpCheck(true, result =>
            {
                var info = result.PpInfo;

                if (info == null)
                {
                    // エラーは何もしない
                    return;
                }

                if (info.Is_update_needed == true)
                {
                    // When the server needs an update and IsNewAccount holds, the locally stored
                    // agreement is uploaded instead of asking the user.
                    if (info.IsNewAccount())
                    {
                        GdprUtils.UpdateAgreedPpToServer();
                        return;
                    }

                    ShowConfirmDialogAfterSignin(info);
                    return;
                }

                // 取得したデータから同意情報を保存
                OptinInfo? agreedOptin = GdprUtils.GetAgreedOptinInfo();
                OptinInfo? svOptin = info.Agreed_optin;
                // A null local opt-in counts as equal, so no dialog is shown. Otherwise
                // OptinInfo.Equals decides. The comparison is taken before SaveAgreedData
                // overwrites the local values with the server's.
                bool isEqs = agreedOptin?.Equals(svOptin) ?? true;
                GdprUtils.SaveAgreedData(info);

                if (isEqs)
                {
                    // サーバー情報とローカル情報が一致していたら何もしない
                    return;
                }

                // The opt-in choices differ, so the user is asked to review them after the server
                // values have been saved locally.
                ShowConfirmDialogAfterSignin(info);
            });
        }

        private static void ShowConfirmDialogAfterSignin(PpInfo info)
        {
            // PP情報確認ダイアログを表示
            var offlineMsgBox = new ButtonTextCustomizableMessageBox();
            offlineMsgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_btn_confirm;
            offlineMsgBox.Show(Resources.STRID_after_signin_pp_description, Resources.STRID_appname_IED, MessageBoxButtons.OK);

            if (CommonFunction.IsOnline())
            {
                // Opens the policy window in setting mode with no follow-up action.
                GdprUtils.ShowPpWindow(true, info, null);
            }
            else
            {
                // The same message box object is reused with its OK text changed. Offline, the
                // review cannot happen, so the application shuts down.
                offlineMsgBox.ButtonText.OK = CppExternalTool.Properties.Resources.STRID_CMN_OK_ALL;
                offlineMsgBox.Show(Resources.STRID_err_common_network_off, Resources.STRID_appname_IED, MessageBoxButtons.OK);
                System.Windows.Application.Current.Shutdown();
            }
        }

        private static void ProceedAfterSigninAtFirst()
        {
            // フラグ更新
            GdprUtils.RegistIsFirstSignin(false);

            // The first-sign-in flag is already cleared, so even if this check fails, the next
            // sign-in takes the second-sign-in path.
            GdprUtils.ProceedPpCheck(true, result =>
            {
                var pp_info = result.PpInfo;

                if (pp_info == null)
                {
                    // エラーは何もしない
                    return;
                }

                if (pp_info.Is_update_needed == true)
                {
                    // The server needs an update, so the local agreement is pushed up instead.
                    GdprUtils.UpdateAgreedPpToServer();
                    return;
                }

                // Both dates are parsed with DateTime.Parse. If the local date is later, the local
                // agreement is uploaded; if the dates are equal or the server's is later, the
                // server copy is written to the registry.
                DateTime serverDateTime = DateTime.Parse(pp_info.Agreed_date);
                DateTime localDateTime = DateTime.Parse(GdprUtils.GetAgreedDate());

                // ローカルで同意したデータとサーバーから返却のデータを比較し、
                // ローカルの時間が新しかったらサーバーのデータを更新する
                if (serverDateTime < localDateTime)
                {
                    GdprUtils.UpdateAgreedPpToServer();
                }
                else
                {
                    // 取得したデータからローカルに同意情報を保存
                    GdprUtils.SaveAgreedData(pp_info);
                }
            });
        }

        #region アプリケーション内設定

        public static bool IsAgreedThisAppVersion()
        {
            string registAppVersion = GetAgreedAppVersion();
            // An empty stored version, as GetAgreedAppVersion returns when nothing is stored,
            // means not agreed for this version.
            if (string.IsNullOrEmpty(registAppVersion)) return false;
            // The stored major.minor must be followed by a dot: "1.2" matches app version "1.2.3"
            // but not "1.20.0".
            return Constants.IED_APP_VERSION.StartsWith(registAppVersion + ".");
        }

        public static bool Within24HourAfterNewsReceived()
        {
            try
            {
                // Gives true while now is no later than the stored check time plus the interval
                // from GetCheckIntervalTimeSec. For example, an interval of 86400 seconds gives a
                // 24-hour window.
                var checkTimeStr = GetCheckPpTimeAtNotify();
                if (checkTimeStr == null) return false;
                var checkTime = DateTime.Parse(checkTimeStr);
                int intervalTimeSec = GetCheckIntervalTimeSec();
                checkTime = checkTime.AddSeconds(intervalTimeSec);

                // A failure to parse either the stored time or the interval lands in the catch and
                // counts as outside the window.
                return DateTime.Now <= checkTime;
            }
            catch (Exception ex)
            {
                // 何もしない
                return false;
            }
        }

        public static void RegistAgreedPpVersion(int version)
        {
            // SetValue with an int stores a REG_DWORD, which GetAgreedPpVersion unboxes back to
            // int.
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_VERSION, version);
        }

        public static int? GetAgreedPpVersion()
        {
            var ret = Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_VERSION, null);
            // Registry.GetValue returns null when the key or value is absent, which becomes a null
            // version here.
            return (int?)ret;
        }

        public static void RegistAgreedRegionGroup(string regionGroup)
        {
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_REGION_GROUP, regionGroup);
        }

        public static string GetAgreedRegionGroup()
        {
            string result = null;
            result = (string)Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_REGION_GROUP, result);
            return result;
        }

        public static void RegistAgreedCountry(string countryCode)
        {
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_COUNYRY_CODE, countryCode);
        }

        public static string? GetAgreedCountry()
        {
            string? result = null;
            result = (string)Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_COUNYRY_CODE, result);
            return result;
        }

        public static void RegistAgreedOptinInfo(OptinInfo info)
        {
            // SetValue stores an object of another type through its ToString. The registry
            // therefore holds OptinInfo.ToString(), which GetAgreedOptinInfo later parses as JSON.
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_OPTIN_INFO, info);
        }

        public static OptinInfo GetAgreedOptinInfo()
        {
            var infoStr = (string)Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_OPTIN_INFO, null);
            // When nothing is stored, an empty OptinInfo is returned rather than null.
            var info = (infoStr != null)
                ? new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<OptinInfo>(infoStr)
                : new OptinInfo();
            return info;
        }

        public static void RegistAgreedDate(string date)
        {
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_DATE, date);
        }

        public static string GetAgreedDate()
        {
            string result = null;
            result = (string)Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_DATE, result);
            return result;
        }

        public static void RegistIsUpdateNeededAtNotify(bool isUpdateNeeded)
        {
            // A bool is stored as the string "True" or "False", which IsUpdateNeededAtNotify
            // parses back with Boolean.Parse.
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_IS_UPDATENEEDED, isUpdateNeeded);
        }

        public static bool IsUpdateNeededAtNotify()
        {
            // The default "False" applies when the value is missing. null comes back only when the
            // key path itself is absent.
            var regValue = Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_IS_UPDATENEEDED, "False");
            if (regValue == null) return false;
            bool isTrue = System.Boolean.Parse((string)regValue);
            return isTrue;
        }

        public static void RegistCheckPpTimeAtNotify(string checkDate)
        {
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_CHECK_DATE_AT_NOTIFY, checkDate);
        }

        public static string GetCheckPpTimeAtNotify()
        {
            var checkTime = Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_CHECK_DATE_AT_NOTIFY, null);
            return (checkTime != null) ? (string)checkTime : null;
        }

        public static void RegistIsFirstSignin(bool isFirstSignin)
        {
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_IS_FIRST_SIGN_IN, isFirstSignin);
        }

        public static bool IsFirstSignin()
        {
            // Defaults to true both when the value is missing and when the key is absent, so a
            // fresh install counts as a first sign-in.
            var regValue = Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_IS_FIRST_SIGN_IN, "True");
            if (regValue == null) return true;
            bool isTrue = System.Boolean.Parse((string)regValue);
            return isTrue;
        }

        public static void RegistAgreedCurrentAppVersion()
        {
            string appVer = Constants.IED_APP_VERSION;
            string[] versionTrimed = appVer.Split('.');
            // Keeps major.minor only: app version 1.2.3 is stored as "1.2", which matches the dot
            // check in IsAgreedThisAppVersion. The version must have at least two dot-separated
            // parts.
            appVer = versionTrimed[0] + "." + versionTrimed[1]; //ビルド番号以下は切り捨て
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_APP_VER, appVer);
        }

        public static string GetAgreedAppVersion()
        {
            var regValue = Registry.GetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_APP_VER, null);
            // A missing key gives an empty string rather than null.
            if (regValue == null) return "";
            return (string)regValue;
        }

        /// <summary>
        /// PPチェックインターバルのデバッグ用の値を取得する
        /// </summary>
        public static int GetCheckIntervalTimeSec()
        {
            // A string in the debug registry value overrides the default interval. If the value or
            // key path is absent, the default string is used. Either way the text must be decimal
            // digits for int.Parse.
            var intervalTimeStr = Registry.GetValue(Constants.DEBUG_REG_PATH, Constants.DEBUG_PP_CHECK_INTERVAL_KEY, Constants.PP_DEFAULT_CHECK_INTERVAL_TIME_SEC);
            string intervalTimeSecStr = (intervalTimeStr != null) ? (string)intervalTimeStr : Constants.PP_DEFAULT_CHECK_INTERVAL_TIME_SEC;
            return int.Parse(intervalTimeSecStr);
        }

        #endregion // アプリケーション内設定
    }
}
