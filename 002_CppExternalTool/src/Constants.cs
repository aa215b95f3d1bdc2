/*
 * Gathers the names that the tool's registry, database and web code share: registry keys as full
 * hive paths under one per-user root, the value names inside them, database folder, file and
 * column names, web API paths and JSON field names, and the sign-in error numbers. Only the host
 * methods compute anything. They ask CommonFunction.GetNetworkMode on every call, so a change of
 * the debug mode applies to the next URL built.
 */
using System.Collections.Generic;

namespace CppExternalTool {
    /// <summary>
    /// Registry, database and web API names of the tool. The hosts are placeholders under
    /// vendor.example and follow the debug network mode (production where none is set).
    /// </summary>
    public static class Constants {
        public const string IED_APP_VERSION = "3.0.2";

        #region Registry
        /// <summary>
        /// Written with the hive prefix, the form that Registry.GetValue and SetValue take; code
        /// that opens Registry.CurrentUser must strip "HKEY_CURRENT_USER\" first, as the tests do.
        /// </summary>
        private const string REG_ROOT = @"HKEY_CURRENT_USER\Software\Sony\davinci_plugin";

        // Device id and click counters
        public const string IED_REG_PATH_IEDCLIENT = REG_ROOT;
        /// <summary>
        /// IED_REG_PATH_IEDCLIENT and RVE_REG_PATH_INSTALL both equal REG_ROOT, so these values and
        /// InstallLocation share one key and their names must stay distinct.
        /// </summary>
        public const string RVE_REG_KEY_GUID = "DeviceId";
        public const string IED_REG_KEY_CLICKCOUNT_UPDATE = "ClickCountUpdate";
        public const string IED_REG_KEY_CLICKCOUNT_VIEW = "ClickCountView";
        public const string IED_REG_KEY_CLICKCOUNT_EDIT = "ClickCountEdit";
        public const string IED_REG_KEY_CLICKCOUNT_REMOTE = "ClickCountRemote";

        // Sign-in tokens
        public const string MDCIM_REG_PATH_SIGNIN = REG_ROOT + @"\SignIn";
        public const string MDCIM_REG_PATH_SIGNIN_CN = REG_ROOT + @"\SignInCN";
        /// <summary>
        /// Value names used inside either sign-in key; the TTL values hold milliseconds, as
        /// AccessToken describes.
        /// </summary>
        public const string MDCIM_REG_KEY_SIGNIN_AT = "AccessToken";
        public const string MDCIM_REG_KEY_SIGNIN_AT_TTL = "AccessTokenTTL";
        public const string MDCIM_REG_KEY_SIGNIN_RT = "RefreshToken";
        public const string MDCIM_REG_KEY_SIGNIN_RT_TTL = "RefreshTokenTTL";

        // Install location (RVE_REG_HKLM is a subkey of HKEY_LOCAL_MACHINE)
        public const string RVE_REG_HKLM = @"SOFTWARE\Sony\davinci_plugin";
        public const string RVE_REG_PATH_INSTALL = REG_ROOT;
        public const string RVE_REG_KEY_INSTALLLOC = "InstallLocation";

        // Privacy-policy consent
        public const string PP_REG_PATH = REG_ROOT + @"\PrivacyPolicy";
        public const string PP_REG_KEY_AGREED_VERSION = "AgreedVersion";
        public const string PP_REG_KEY_AGREED_REGION_GROUP = "AgreedRegionGroup";
        public const string PP_REG_KEY_AGREED_COUNYRY_CODE = "AgreedCountryCode";
        public const string PP_REG_KEY_AGREED_OPTIN_INFO = "AgreedOptinInfo";
        public const string PP_REG_KEY_AGREED_DATE = "AgreedDate";
        public const string PP_REG_KEY_AGREED_APP_VER = "AgreedAppVersion";
        public const string PP_REG_KEY_IS_UPDATENEEDED = "IsUpdateNeededAtNotify";
        public const string PP_REG_KEY_CHECK_DATE_AT_NOTIFY = "CheckDateAtNotify";
        public const string PP_REG_KEY_IS_FIRST_SIGN_IN = "IsFirstSignIn";
        /// <summary>
        /// Held as text: 24 × 60 × 60 = 86400 seconds.
        /// </summary>
        public const string PP_DEFAULT_CHECK_INTERVAL_TIME_SEC = "86400"; // 24 hours

        // EULA
        public const string EULA_REG_PATH = REG_ROOT + @"\EULA";
        /// <summary>
        /// These are the same value names as under PrivacyPolicy, but they live in the EULA key and
        /// do not clash.
        /// </summary>
        public const string EULA_REG_KEY_AGREED_COUNYRY_CODE = "AgreedCountryCode";
        public const string EULA_REG_KEY_AGREED_VERSION = "AgreedVersion";

        // Debug settings
        public const string DEBUG_REG_PATH = REG_ROOT + @"\Debug";
        public const string DEBUG_NETWORK_MODE_KEY = "NetworkMode";
        public const string DEBUG_PP_CHECK_INTERVAL_KEY = "PpCheckIntervalSec";
        #endregion

        #region Database
        public const string IED_DB_DIR = @"Sony\davinci_plugin";
        public const string IED_DB_DIR_IEM_ICON = @"Sony\davinci_plugin\AnnounceIcon";
        public const string IED_DB_NAME = "Announce.db";
        /// <summary>
        /// These are the only column names that SQLiteExtension's Update accepts; the tests expect
        /// -1 for any other column, such as Title.
        /// </summary>
        public const string IED_DB_ITEM_FLAG_READ = "ReadFlag";
        public const string IED_DB_ITEM_FLAG_DELETE = "DeleteFlag";
        #endregion

        #region Sign-in web API
        public const string MDCIM_SIGNIN_API_PATH_AUTH = "/v1/auth";
        public const string MDCIM_SIGNIN_API_PATH_TOKEN = "/v1/token";
        public const string MDCIM_USERPROF_API = "/v1/user/profile";
        public const string MDCIM_SIGNIN_APP_TYPE = "cpplugin";
        public const string MDCIM_SIGNIN_API_AUTH = "code";
        /// <summary>
        /// "error" is contained in "error_code", so a substring search for
        /// MDCIM_SIGNIN_API_AUTH_NG2 also hits a URL that carries MDCIM_SIGNIN_API_AUTH_NG.
        /// </summary>
        public const string MDCIM_SIGNIN_API_AUTH_NG = "error_code";
        public const string MDCIM_SIGNIN_API_AUTH_NG2 = "error";
        public const string MDCIM_SIGNIN_API_AT = "access_token";
        public const string MDCIM_SIGNOUT_API_RESP = "delete_session_url";
        public const string MDCIM_USERPROF_API_RESP = "user_id";
        public const string MDCIM_SIGNOUT_REDIRECT_WORD = "redirect_uri";
        public const string MDCIM_SIGNOUT_ERRORCODE_WORD = "error_code";
        // Not a part of MDCIM_SIGNOUT_ERRORCODE_WORD: UrlSubstring finds a word anywhere in the URL.
        public const string MDCIM_SIGNOUT_CODE_WORD = "result_code";

        public static readonly List<RedirectSigninErrorInfo> GetSigninErrorInfo = new List<RedirectSigninErrorInfo>() {
            new RedirectSigninErrorInfo() { Number = "100104", Message = "Sign-in was canceled by the user." },
            new RedirectSigninErrorInfo() { Number = "100001", Message = "The sign-in request was canceled." },
        };

        /// <summary>
        /// Same messages as GetSigninErrorInfo, with three-digit numbers that are the last three
        /// digits of the six-digit ones: 100104 and 104, 100001 and 001.
        /// </summary>
        public static readonly List<RedirectSigninErrorInfo> GetSigninErrorInfo_2 = new List<RedirectSigninErrorInfo>() {
            new RedirectSigninErrorInfo() { Number = "104", Message = "Sign-in was canceled by the user." },
            new RedirectSigninErrorInfo() { Number = "001", Message = "The sign-in request was canceled." },
        };
        #endregion

        #region Privacy-policy web API
        public const string WEB_API_PP = "/v1/pp";
        /// <summary>
        /// A composite format string: with user id "u1", string.Format gives "/v1/users/u1/pp".
        /// </summary>
        public const string WEB_API_PP_STATUS = "/v1/users/{0}/pp"; // {0}: user id
        #endregion

        #region Hosts
        /// <summary>
        /// NONE, value 0, is the enum's default and selects the production hosts; only QA changes
        /// them.
        /// </summary>
        public enum EnumDebugNetworkMode {
            NONE = 0,
            QA = 1,
        }

        private static bool IsQaMode() {
            return CommonFunction.GetNetworkMode() == EnumDebugNetworkMode.QA;
        }

        public static string GetMdcimSigninHost() {
            return IsQaMode() ? "https://signin-qa.vendor.example" : "https://signin.vendor.example";
        }

        public static string GetMdcimSigninRedirect() {
            return GetMdcimSigninHost() + "/redirect";
        }

        public static string GetMdcimPpHost() {
            return IsQaMode() ? "https://pp-qa.vendor.example" : "https://pp.vendor.example";
        }

        public static string GetMdcimPpRedirect() {
            return GetMdcimPpHost() + "/agreed";
        }

        /// <summary>
        /// "QA_AUTH" selects the QA client of AuthSeedsUtils.
        /// </summary>
        public static string GetEnvInfo() {
            // With "QA_AUTH", the sign-in URL that AuthSeedsUtils builds points at
            // auth-qa.vendor.example, as the tests check.
            return IsQaMode() ? "QA_AUTH" : "AUTH";
        }
        #endregion
    }
}
