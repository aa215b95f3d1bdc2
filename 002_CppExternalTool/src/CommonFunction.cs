/*
 * Provides static helpers for a Windows client: it creates the local SQLite table for announcement
 * items, caches announcement images under the roaming application data folder, and keeps sign-in
 * tokens in the registry. Token state lives only in the registry. GetTokens reads the four token
 * values, CheckTTL decides whether one is still usable, and ExchangeAuthCodeForAccessToken posts a
 * refresh token and hands the reply to RegistAccessTokenInfo, which writes the values back.
 * CheckSignin, SignOutProc and GetUserProfile build on that path and on the Bearer header. The
 * token key depends on the shared static IsChinaRegion, so it has to be set before any token call.
 * Other helpers cover registry counters, EULA agreement values, debug network mode, launching an
 * installed app, and locale-based language and region codes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;


namespace CppExternalTool {
    public static class CommonFunction {
        // OS version
        public enum VER_OS_VER : int {
            /// <summary>
            /// Members take the values 0, 1 and 2 in declaration order.
            /// </summary>
            WIN_7 = 0, WIN_081, WIN_100
        };

        // For locale check
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetUserDefaultLocaleName(StringBuilder lpLocaleName, int cchLocaleName);


        // Get database full path.
        private static string GetDataBaseConnectionString() {
            // データベースの格納ディレクトリーパスを生成する。
            string dataBaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                              Constants.IED_DB_DIR);
            // データベースディレクトリーが存在しない場合は、ディレクトリーを生成する。
            if (!Directory.Exists(dataBaseDir)) {
                // SQLite can create a missing database file when it opens, but not a missing
                // parent folder, so the folder under the roaming application data directory is
                // made first.
                Directory.CreateDirectory(dataBaseDir);
            }
            // データベースのパスを生成して返す。
            string dataBasePath = Path.Combine(dataBaseDir, Constants.IED_DB_NAME);
            // Only the data source is set, so every other connection setting stays at its default.
            SQLiteConnectionStringBuilder csb = new SQLiteConnectionStringBuilder() { DataSource = dataBasePath };
            return csb.ToString();
        }

        //-----------------------------------
        /// <summary>
        /// データベースファイルが存在しない場合に、新規でデータベースファイルを作成する。
        /// </summary>
        public static void CreateDataBase() {
            // Opening the connection creates the database file if it is absent. Because the table
            // statement uses IF NOT EXISTS, calling this on every start leaves existing rows
            // untouched.
            using (SQLiteConnection connection = new SQLiteConnection(GetDataBaseConnectionString())) {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    // GUID is the primary key, so SQLiteExtension.Insert cannot add a second row
                    // with the same GUID. Forcibly and ShowForce are TEXT, matching the string
                    // arguments of Insert. ReadFlag and DeleteFlag are the INTEGER columns that
                    // SQLiteExtension.Update changes.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS AnnounceItem(GUID TEXT PRIMARY KEY, Category TEXT, Title TEXT, Description TEXT, ContentURL TEXT, ImageURL TEXT, IconPath TEXT, Date TEXT, Forcibly TEXT, ShowForce TEXT, ReadFlag INTEGER, DeleteFlag INTEGER)";
                    command.ExecuteNonQuery();
                }
            }
        }

        const string SQL_QUERY_SELECT_GUID = @"SELECT * FROM AnnounceItem WHERE GUID==@id";

        //--------------------------------
        /// <summary>
        /// Installer情報パネルの画像ファイルをダウンロード保存する。
        /// </summary>
        //--------------------------------
        private static string ImageDownloadAndSave(string url, string guid) {
            // Stays empty unless the image is found or downloaded, so a caller gets an empty
            // string after any failure.
            string imgPath = "";

            try {
                // 画像ファイルのダウンロード先となるローカルフォルダを作成する。存在しているときは上書きされる。
                string localImageDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                              Constants.IED_DB_DIR_IEM_ICON);
                if (!System.IO.Directory.Exists(localImageDir)) {
                    System.IO.Directory.CreateDirectory(localImageDir);
                }
                // The trailing backslash lets the file name be joined to the folder by plain
                // concatenation.
                string localImageDir2 = localImageDir + @"\";
                // 指定した画像（ダウンロード元）からダウンロードして、上記ローカルフォルダに保存する。
                string fileNameStr = "";
                // The local name is the last URL segment. A URL with no slash, or only a slash at
                // index 0, falls back to the guid with a .png extension.
                int lastIndex = url.LastIndexOf("/");
                if (0 < lastIndex) {
                    // The length is everything after the slash. For example, "x/y.png" has length
                    // 7 and lastIndex 1, so Substring(2, 5) gives "y.png".
                    fileNameStr = url.Substring(lastIndex + 1, url.Length - lastIndex - 1);
                } else {
                    fileNameStr = guid + ".png";
                }
                string saveFilePath = localImageDir2 + fileNameStr;
                // A file already present under that name is reused without any request, so images
                // act as a cache keyed by file name across calls.
                if (!System.IO.File.Exists(saveFilePath)) {
                    // GetResponse throws a WebException for an HTTP error status. The catch below
                    // handles it, and no final file is created.
                    WebRequest wr = WebRequest.Create(url);
                    WebResponse ws = wr.GetResponse();
                    using (System.IO.Stream s = ws.GetResponseStream()) {
                        // FileStreamを作成して、ファイルに書き込む
                        using (System.IO.FileStream fs = new System.IO.FileStream(saveFilePath + ".part", System.IO.FileMode.Create,
                                                                                              System.IO.FileAccess.Write)) {
                            int readSize;
                            byte[] bytes = new byte[1024];
                            // Read returns 0 only at the end of the stream. The loop copies the
                            // body in chunks of up to 1024 bytes and writes a short last chunk
                            // with its actual size.
                            while ((readSize = s.Read(bytes, 0, bytes.Length)) > 0) {
                                fs.Write(bytes, 0, readSize);
                            }
                        }
                    }
                    // The response is closed only after the response stream and the file stream
                    // are both disposed.
                    ws.Close();
                    // Only a finished download takes the final name, so a broken one is fetched again.
                    System.IO.File.Move(saveFilePath + ".part", saveFilePath);
                }
                // Reached either after a successful rename or when the file already existed.
                imgPath = saveFilePath;
            } catch (Exception ex) {
                // Any failure is logged and returns the still-empty path: folder creation, the
                // request, the write or the rename. A leftover .part file is truncated on the next
                // attempt because FileMode.Create overwrites it.
                System.Console.WriteLine(ex.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, ex.Message);
                return imgPath;
            }
            return imgPath;
        }

        /// <summary>
        /// Scans the text rather than parsing XML. It finds the first "ShowForce", skips that word
        /// plus six more characters for "&lt;/key&gt;", finds the next '&lt;' and tests the five
        /// characters after it. For "&lt;key&gt;ShowForce&lt;/key&gt;&lt;true/&gt;", start is 5,
        /// pos is 20, the '&lt;' is at 20, and Substring(21, 5) is "true/", so the result is
        /// "true". "&lt;false/&gt;" yields "false". At least five characters must follow that
        /// '&lt;'.
        /// </summary>
        public static string ParseShowForce(string xml) {
            string forceFlag = "false";
            int start = xml.IndexOf("ShowForce");
            // A match at index 0 is not accepted; the word must appear after the first character.
            if (0 < start) {
                int pos = start + "ShowForce".Length + "</key>".Length;
                int valuePos = xml.IndexOf("<", pos);
                if (0 < valuePos) {
                    string showforceFlag = xml.Substring(valuePos + 1, 5);
                    if (0 <= showforceFlag.IndexOf("true")) {
                        forceFlag = "true";
                    }
                }
            }
            return forceFlag;
        }


        // ネットワーク接続状態を確認する。
        public static bool IsOnline() {
            // True when any adapter that is up, and is neither loopback nor of unknown type, has
            // an IPv4 or IPv6 unicast address. No host is contacted.
            bool isOnline = false;

            //--- Checking IP
            List<IPAddress> ipList = new List<IPAddress>();
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nic in networkInterfaces) {
                // Excluded network I/F : not up
                if (OperationalStatus.Up != nic.OperationalStatus) {
                    continue;
                }
                // Excluded network I/F : loopback or unknown
                if (NetworkInterfaceType.Unknown == nic.NetworkInterfaceType ||
                    NetworkInterfaceType.Loopback == nic.NetworkInterfaceType) {
                    continue;
                }
                // Get IP
                IPInterfaceProperties prop = nic.GetIPProperties();
                // Link-local addresses that an adapter assigns itself are included, so an address
                // without a working route still counts.
                foreach (UnicastIPAddressInformation uni in prop.UnicastAddresses) {
                    if (uni.Address.AddressFamily == AddressFamily.InterNetwork) {
                        // IPv4
                        ipList.Add(uni.Address);
                    } else if (uni.Address.AddressFamily == AddressFamily.InterNetworkV6) {
                        // IPv6
                        ipList.Add(uni.Address);
                    }
                }
            }
            if (0 < ipList.Count) {
                isOnline = true;
            }
            return isOnline;
        }

        // Check region flug
        public static bool IsChinaRegion { get; set; }

        // Get registry key name by region
        public static string GetTokenRegistryKeyName() {
            // Every token read and write goes through this name. Changing IsChinaRegion between
            // calls switches to a separate set of registry values.
            return IsChinaRegion ? Constants.MDCIM_REG_PATH_SIGNIN_CN : Constants.MDCIM_REG_PATH_SIGNIN;
        }




        // トークン情報をクリアする。
        public static void ClearTokens() {
            // Registry.SetValue creates the key if needed, so clearing works even before any
            // sign-in has stored values.
            string targetKey = GetTokenRegistryKeyName();

            Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_AT, "");
            Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_RT, "");
            // The TTLs become QWORD 0, which CheckTTL treats as expired. The empty access token
            // makes CheckSignin return false at its first test.
            Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_AT_TTL, 0, RegistryValueKind.QWord);
            Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_RT_TTL, 0, RegistryValueKind.QWord);
        }

        public static AccessToken GetTokens() {
            string targetKey = GetTokenRegistryKeyName();
            AccessToken tmpAt = new AccessToken();
            // create is true, so each missing value is written with an empty-string or zero
            // default. On that first read RegGetValueString still returns null, while
            // RegGetValueInt returns 0.
            tmpAt.Access_token = RegGetValueString(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_AT, true);
            // TTL fields hold the raw registry object, an int for a DWORD or a long for a QWORD,
            // which is why callers convert them through ToString.
            tmpAt.Access_token_ttl = RegGetValueInt(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_AT_TTL, true);
            tmpAt.Refresh_token = RegGetValueString(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_RT, true);
            tmpAt.Refresh_token_ttl = RegGetValueInt(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_RT_TTL, true);
            return tmpAt;
        }

        //Signin WebAPI access
        public static string GetUserAgentInfo() {
            //IE Desktop/1.0 ( <OS name> <OS version> )   e,g, IE Desktop/1.0 ( Windows 6.3 )
            OperatingSystem os = Environment.OSVersion;
            // Built from Environment.OSVersion. For example, a Major of 10 and a Minor of 0 give
            // "IE Desktop/1.0 ( Windows 10.0 )".
            string UserAgentInfo = "IE Desktop/1.0 ( Windows " + os.Version.Major.ToString() + "." + os.Version.Minor.ToString() + " )";
            return UserAgentInfo;
        }

        /// <summary>
        /// Returns the server's delete-session URL on success. It returns "401" when the server
        /// rejects the token and "500" for other web errors. It returns null when no URL came back,
        /// when the stored access token is absent, or when a non-web exception occurs.
        /// </summary>
        public static string SignOutProc() {
            string delete_session_url = null;

            // get refresh_token & AccessToken
            AccessToken atoken = GetTokens();
            string access_token = "";
            bool result = false;
            // Check Auth and refresh (Up to date)
            if (!string.IsNullOrEmpty(atoken.Refresh_token)) {
                // The refresh token is used only while its expiry is more than 60 seconds away.
                // The tokens are then reloaded from the registry, so access_token holds whatever
                // the exchange stored, or the earlier value if it stored nothing.
                if (CheckTTL(atoken.Refresh_token_ttl)) {
                    // The TTL object is converted to a long through its text, since it may be
                    // boxed as an int or a long.
                    result = ExchangeAuthCodeForAccessToken(atoken.Refresh_token, Convert.ToInt64(atoken.Refresh_token_ttl.ToString()));
                    // reload token
                    atoken = GetTokens();
                    access_token = atoken.Access_token;
                }
            }

            // access_token is null only when the reload found no stored access-token value.
            // RegGetValueString returns null even while it creates an empty one.
            if (access_token == null) {
                MyDebugLogListener.LOGOUT(LogType.ERROR, "AT is nothing");
            } else {
                // Fine sign-out url from  Sign-in WebAPI swagger setting
                string signout_api = Constants.GetMdcimSigninHost() + Constants.MDCIM_SIGNIN_API_PATH_TOKEN +
                                        "?redirect_url=" + HttpUtility.UrlEncode(Constants.GetMdcimSigninRedirect());
                Console.WriteLine(signout_api);
                try {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(signout_api);
                    // Create header
                    req.Method = "DELETE";
                    req.ContentType = "application/x-www-form-urlencoded";
                    string bearer = "Bearer " + access_token;
                    req.Headers.Add("Authorization", bearer);
                    req.UserAgent = GetUserAgentInfo();
                    // Recv return
                    WebResponse res = req.GetResponse();
                    using (Stream stream = res.GetResponseStream()) {
                        StreamReader reader = new StreamReader(stream);
                        string resp = reader.ReadToEnd();
                        Console.WriteLine(resp);
                        // The reply is deserialized only when the expected marker text appears
                        // after its first character. Otherwise the body is logged and the result
                        // stays null.
                        if (0 < resp.IndexOf(Constants.MDCIM_SIGNOUT_API_RESP)) {
                            // Decord 
                            JavaScriptSerializer inst = new JavaScriptSerializer();
                            SignoutAck signout = inst.Deserialize<SignoutAck>(resp);
                            // An empty URL in the reply leaves the result null.
                            if (0 < signout.Delete_session_url.Length) {
                                delete_session_url = signout.Delete_session_url;
                            }
                        } else {
                            MyDebugLogListener.LOGOUT(LogType.DEBUG, "DELETE request return : " + resp);
                        }
                    }
                    res.Close();
                    // Tokens are cleared after any successful response, whether or not a URL was
                    // found.
                    ClearTokens(); // Logout status -> clear

                } catch (WebException wexp) {
                    // The using block disposes the error response. A timeout or connection failure
                    // has no response, so it goes to the "500" branch. Both branches clear the
                    // stored tokens.
                    using (var httpResponse = wexp.Response as HttpWebResponse) {
                        if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized) {
                            // 401
                            ClearTokens(); // Logout status -> clear
                            delete_session_url = "401";
                        } else {
                            System.Console.WriteLine(wexp.Message);
                            ClearTokens(); // Logout status -> clear
                            MyDebugLogListener.LOGOUT(LogType.ERROR, wexp.Message);
                            delete_session_url = "500"; // Communication error
                        }
                    }
                } catch (Exception exp) {
                    // Non-web exceptions return null. Tokens are cleared here only if ClearTokens
                    // itself already ran.
                    delete_session_url = null; // Process error
                    System.Console.WriteLine(exp.Message);
                    MyDebugLogListener.LOGOUT(LogType.ERROR, exp.Message);
                }
            }

            return delete_session_url;
        }

        /// <summary>
        /// Returns the two-letter ISO code of CurrentCulture. The exceptions are a UI culture of
        /// zh-CN, which gives "zh-hans", and zh-TW, which gives "zh-hant". For example, a UI
        /// culture of ja-JP with a culture of en-US gives "en".
        /// </summary>
        public static string GetLanguage() {
            // First priority : user current language configuration
            String langCode = System.Globalization.CultureInfo.CurrentUICulture.Name;
            langCode = langCode.ToLower();
            // Second priority : Bundle configuration
            String languageCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (langCode == "zh-cn") {
                languageCode = "zh-hans";
            } else if (langCode == "zh-tw") {
                languageCode = "zh-hant";
            }
            return languageCode;
        }

        // Get user profile with the access token
        public static bool GetUserProfile(ref UserProfile prof) {
            bool isOK = false;
            // Reads without create, so a missing access token is never written here and simply
            // fails the check below.
            string access_token = RegGetValueString(GetTokenRegistryKeyName(), Constants.MDCIM_REG_KEY_SIGNIN_AT, false);

            if (string.IsNullOrEmpty(access_token)) {
                MyDebugLogListener.LOGOUT(LogType.ERROR, "AT is nothing");
            } else {
                // User profile url
                string userprofile_api = Constants.GetMdcimSigninHost() + Constants.MDCIM_USERPROF_API;
                Console.WriteLine(userprofile_api);
                try {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(userprofile_api);
                    // Create header
                    req.Method = "GET";
                    req.ContentType = "application/x-www-form-urlencoded";
                    string bearer = "Bearer " + access_token;
                    req.Headers.Add("Authorization", bearer);
                    req.UserAgent = GetUserAgentInfo();
                    // Recv return
                    WebResponse res = req.GetResponse();
                    Console.WriteLine(((HttpWebResponse)res).StatusDescription);
                    using (Stream stream = res.GetResponseStream()) {
                        StreamReader reader = new StreamReader(stream);
                        string resp = reader.ReadToEnd();
                        Console.WriteLine(resp);
                        // On success, the profile passed in is replaced by the deserialized object
                        // and true is returned. Without the marker text the reply is only logged.
                        if (0 < resp.IndexOf(Constants.MDCIM_USERPROF_API_RESP)) {
                            // Deserialize
                            JavaScriptSerializer infSerializar = new JavaScriptSerializer();
                            prof = infSerializar.Deserialize<UserProfile>(resp);
                            if (prof != null) {
                                Console.WriteLine(prof.Email);
                                isOK = true;
                            }
                        } else {
                            MyDebugLogListener.LOGOUT(LogType.DEBUG, "UserProfile request return : " + resp);
                        }
                    }
                    res.Close();

                } catch (WebException wexp) {
                    using (var httpResponse = wexp.Response as HttpWebResponse) {
                        if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized) {
                            // 401
                            ClearTokens(); // Logout status -> clear
                            // The 401 marker is set on the caller's object, so the caller must
                            // pass a non-null profile. The stored tokens are cleared first.
                            prof.Email = "401";
                            return isOK;
                        } else {
                            Console.WriteLine(wexp.Message);
                            MyDebugLogListener.LOGOUT(LogType.ERROR, wexp.Message);
                        }
                    }
                } catch (Exception exp) {
                    Console.WriteLine(exp.Message);
                    MyDebugLogListener.LOGOUT(LogType.ERROR, exp.Message);
                }
            }
            return isOK;
        }


        // 最新AccessToken取得. return is TRUE:success FALSE:fail
        private static bool ExchangeAuthCodeForAccessToken(string refTkn, long refTknTtl) {
            // Sends the refresh token, its TTL and a fixed audience key as JSON. It returns true
            // only when the reply contains the access-token marker, deserializes, and
            // RegistAccessTokenInfo accepts all four values.
            bool isSuccessed = false;

            // error check
            if (refTkn != null) {
                // Session WebAPI
                string signUrl = Constants.GetMdcimSigninHost() + Constants.MDCIM_SIGNIN_API_PATH_TOKEN;
                Console.WriteLine(signUrl);
                try {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(signUrl);
                    // Create header
                    req.Method = "POST";
                    req.ContentType = "application/json";
                    req.UserAgent = GetUserAgentInfo();

                    // BODY(Request data) Create
                    var newReqInf = new {
                        refresh_token = refTkn,
                        refresh_token_ttl = refTknTtl,
                        audiencekey = "cpplugin"
                    };
                    // Serialize
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // JSON keys come from the anonymous type's member names, for example
                    // {"refresh_token":…,"refresh_token_ttl":…,"audiencekey":"cpplugin"}.
                    string reqString = serializer.Serialize(newReqInf);

                    // Request ready
                    byte[] reqBinary = System.Text.Encoding.UTF8.GetBytes(reqString.ToCharArray());
                    // ContentLength is the UTF-8 byte count, not the character count. It must be
                    // set before GetRequestStream opens the body.
                    req.ContentLength = reqBinary.Length;
                    Stream reqStream = req.GetRequestStream();
                    reqStream.Write(reqBinary, 0, reqBinary.Length);
                    // Closing the request stream completes the body before GetResponse sends the
                    // request.
                    reqStream.Close();

                    // Get return
                    WebResponse res = req.GetResponse();
                    Console.WriteLine(((HttpWebResponse)res).StatusDescription);
                    using (Stream strRes = res.GetResponseStream()) {
                        StreamReader reader = new StreamReader(strRes);
                        string resp = reader.ReadToEnd();
                        Console.WriteLine(resp);
                        if (0 < resp.IndexOf(Constants.MDCIM_SIGNIN_API_AT)) {
                            // Deserialize
                            AccessToken atoken = serializer.Deserialize<AccessToken>(resp);
                            if (atoken != null) {
                                // The serializer created for the request is reused to read the
                                // reply. Success depends on the registry write accepting every
                                // field.
                                isSuccessed = RegistAccessTokenInfo(atoken);
                            }
                        } else {
                            MyDebugLogListener.LOGOUT(LogType.DEBUG, "AT request return : " + resp);
                        }
                    }
                    res.Close();

                } catch (Exception exp) {
                    // Any failure, including an HTTP error status raised by GetResponse, is logged
                    // and returns false.
                    Console.WriteLine(exp.Message);
                    MyDebugLogListener.LOGOUT(LogType.ERROR, exp.Message);
                }
            }
            return isSuccessed;
        }

        // Checking token TTL
        private static bool CheckTTL(object ttl) {
            // TTLs are compared as seconds since the Unix epoch; a null or non-positive value
            // counts as unusable.
            bool result = false; // false -> token is not available

            if (ttl != null) {
                // The stored TTL is in milliseconds, hence the division. For example,
                // 1700000000000 becomes 1700000000 seconds.
                long ttlSec = Convert.ToInt64(ttl.ToString()) / 1000;
                DateTimeOffset unixEpoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
                // Subtracting DateTimeOffset values compares UTC instants, so the local time zone
                // does not shift the result.
                long nowSec = (Convert.ToInt64((DateTimeOffset.Now - unixEpoch).Ticks / TimeSpan.TicksPerSecond));
                if (0 < ttlSec) {
                    // TTL > (but offset=60sec)
                    if (nowSec + 60 < ttlSec) {
                        result = true;
                    }
                }
            }
            return result;
        }

        // Checking to signin state
        //   true -> OK
        //   false -> NG
        public static bool CheckSignin() {
            // Checks run in a fixed order. A usable access token returns true with no network
            // call. Otherwise a usable refresh token is exchanged, and the exchange result
            // decides.
            bool signInResult = false; // false -> 非サインイン状態
            AccessToken atoken = GetTokens();

            // 保持している AT,ATTL 情報に異常がある時はエラー。
            if (string.IsNullOrEmpty(atoken.Access_token) || atoken.Access_token_ttl == null) {
                return signInResult;
            }
            // Checking ATTL 
            if (CheckTTL(atoken.Access_token_ttl)) {
                signInResult = true;
                return signInResult;
            }
            // Checking RT or RTTL
            if (string.IsNullOrEmpty(atoken.Refresh_token) || !CheckTTL(atoken.Refresh_token_ttl)) {
                return signInResult;
            }

            // Doing exchange RT to AT
            if (!ExchangeAuthCodeForAccessToken(atoken.Refresh_token, Convert.ToInt64(atoken.Refresh_token_ttl.ToString()))) {
                return signInResult;
            }
            signInResult = true;
            return signInResult;
        }

        // レジストリ”Sign-in系API”情報登録
        public static bool RegistAccessTokenInfo(AccessToken tkn) {
            // Error flags per item
            string targetKey = GetTokenRegistryKeyName();
            // Each missing item sets its own bit: 0x01 for the access token, 0x02 for its TTL,
            // 0x04 for the refresh token and 0x08 for its TTL. For example, a reply without a
            // refresh token gives 0x04 and returns false, but the valid access token and TTLs are
            // still written.
            int registError = 0;
            long tmpVal;

            // AccessToken
            if ((tkn.Access_token != null) && (0 < tkn.Access_token.Length)) {
                Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_AT, tkn.Access_token, RegistryValueKind.String);
            } else {
                registError |= 0x01;
            }
            // Access Token TTL
            tmpVal = Convert.ToInt64(tkn.Access_token_ttl.ToString());
            // TTLs are stored as QWORD values. Zero or negative values are rejected.
            if ((tkn.Access_token_ttl != null) && (0 < tmpVal)) {
                Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_AT_TTL, tmpVal, RegistryValueKind.QWord);
            } else {
                registError |= 0x02;
            }
            // Refresh Token
            if ((tkn.Refresh_token != null) && (0 < tkn.Refresh_token.Length)) {
                Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_RT, tkn.Refresh_token, RegistryValueKind.String);
            } else {
                registError |= 0x04;
            }
            // Refresh Token TTL
            tmpVal = Convert.ToInt64(tkn.Refresh_token_ttl.ToString());
            if ((tkn.Refresh_token_ttl != null) && (0 < tmpVal)) {
                Registry.SetValue(targetKey, Constants.MDCIM_REG_KEY_SIGNIN_RT_TTL, tmpVal, RegistryValueKind.QWord);
            } else {
                registError |= 0x08;
            }

            // Result
            if (0 < registError) {
                // Sign-in not do yet
                return false;
            }
            return true;
        }

        // レジストリのカウンターを増やす
        public static void DoIncrementCounter(string key) {
            //カウントの初期値
            int count = 1;
            //値を受け取る
            object storedCount = null;


            // The write in finally runs even when the read throws. A missing value or a failed
            // read stores 1; a stored 5 becomes 6.
            try {
                //カウント値の読み込み
                storedCount = Registry.GetValue(Constants.IED_REG_PATH_IEDCLIENT, key, null);
            } catch (Exception e) {
                //エラー出力
                Console.WriteLine(e.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, e.Message);
            } finally {
                //値があれば
                if (storedCount != null) {
                    //値を変換してカウントを増やす
                    count = Convert.ToInt32(storedCount);
                    count++;
                }
                //設定
                Registry.SetValue(Constants.IED_REG_PATH_IEDCLIENT, key, count, RegistryValueKind.DWord);
            }
        }

        public static bool IsInstallApp(string targetApp) {
            bool result = false;
            try {
                // The install location and targetApp are joined without a separator, so one of
                // them must supply the backslash.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.RVE_REG_HKLM);
                if (key != null) {
                    string installLoc = (string)key.GetValue(Constants.RVE_REG_KEY_INSTALLLOC);
                    if (installLoc != null) {
                        result = System.IO.File.Exists(installLoc + targetApp);
                    }
                }
            } catch (Exception exp) {
                System.Console.WriteLine(exp.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, exp.Message);
            }
            return result;
        }


        // Get installed file path
        private static string GetInstallPath(string targetApp) {
            string retPath = null;
            try {
                // Get install location
                string installPath = RegGetValueString(Constants.RVE_REG_PATH_INSTALL, Constants.RVE_REG_KEY_INSTALLLOC, false);
                if (installPath != null) {
                    // Append target app
                    retPath = installPath + targetApp;
                }
            } catch (Exception exp) {
                System.Console.WriteLine(exp.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, exp.Message);
            }
            return retPath;
        }

        public static void ExecProcess(string targetApp) {
            try {
                string appPath = GetInstallPath(targetApp);
                if (appPath == null) {
                    System.Console.WriteLine("unsuccess : getting installed path.");
                    MyDebugLogListener.LOGOUT(LogType.ERROR, "Unsuccess is GetInstallPath()");
                    return;
                }
                using (Process proc = new Process()) {
                    // With UseShellExecute off, FileName must name an executable file. Disposing
                    // the Process releases only the handle; the started app keeps running.
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.FileName = appPath;
                    proc.Start();
                }
            } catch (Exception exp) {
                System.Console.WriteLine(exp.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, exp.Message);
            }
        }

        public static string GetCurrentRegionCode() {
            var buffer = new StringBuilder(20);
            var result = GetUserDefaultLocaleName(buffer, 20);
            var fullLocale = buffer.ToString();
            // Takes the two characters after the last dash, so "en-US" gives "US" and "zh-Hant-TW"
            // gives "TW". A name with no dash, including an empty buffer, gives "US".
            var indexOfDash = fullLocale.LastIndexOf("-");
            if (indexOfDash == -1 || indexOfDash + 2 > fullLocale.Length) {
                return "US";
            }
            return fullLocale.Substring(indexOfDash + 1, 2);
        }

        public static bool RegistAgreedEulaCountry(string countryCode) {
            // With no kind given, a string is stored as REG_SZ.
            Registry.SetValue(Constants.EULA_REG_PATH, Constants.EULA_REG_KEY_AGREED_COUNYRY_CODE, countryCode);
            return true;
        }
        public static string GetAgreedEulaCountry() {
            String value = null;
            // Returns null when the value is absent.
            value = (String)Registry.GetValue(Constants.EULA_REG_PATH, Constants.EULA_REG_KEY_AGREED_COUNYRY_CODE, value);
            return value;
        }

        public static bool RegistAgreedEulaVersion(int version) {
            // With no kind given, an int is stored as a DWORD.
            Registry.SetValue(Constants.EULA_REG_PATH, Constants.EULA_REG_KEY_AGREED_VERSION, version);
            return true;
        }
        public static int GetAgreedEulaVersion() {
            int value = 0;
            // A missing value yields the default of 0.
            value = (int)Registry.GetValue(Constants.EULA_REG_PATH, Constants.EULA_REG_KEY_AGREED_VERSION, value);
            return value;
        }

        // Get registry value string (string only)
        public static string RegGetValueString(string path, string key, bool create = false) {
            // With create, a missing value is written as an empty string, but this call still
            // returns null; only the next read sees "". A non-string value fails the cast, is
            // logged, and with create is then overwritten by an empty string.
            string value = null;

            try {
                value = (string)Registry.GetValue(path, key, null);
            } catch (Exception e) {
                value = null;
                System.Console.WriteLine(e.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, e.Message + "(path=" + path + ", key=" + key + ")");
            } finally {
                if (create && value == null) {
                    Registry.SetValue(path, key, "", RegistryValueKind.String);
                }
            }
            return value;
        }
        public static object RegGetValueInt(string path, string key, bool create = false) {
            // With create, a missing value returns 0 and is written as DWORD 0. Otherwise the
            // stored object is returned as it is, for example an int or a long.
            object value = null;

            try {
                value = Registry.GetValue(path, key, null);
            } catch (Exception e) {
                value = null;
                System.Console.WriteLine(e.Message);
                MyDebugLogListener.LOGOUT(LogType.ERROR, e.Message + "(path=" + path + ", key=" + key + ")");
            } finally {
                if (create && value == null) {
                    value = 0;
                    Registry.SetValue(path, key, 0, RegistryValueKind.DWord);
                }
            }
            return value;
        }

        public static bool ExistDebugDatFile() {
            // Looks for a marker file in the same application data folder as the database.
            String localIedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                              Constants.IED_DB_DIR);
            String filename = "com.sony.EULA-PP-Checker.dat";
            String pathString = Path.Combine(localIedFolder, filename);
            return System.IO.File.Exists(pathString);
        }

        public static bool IsOfflienMode() {
            if (!ExistDebugDatFile())
                return false;

            // Offline mode needs both the marker file and this registry value. The value must be
            // stored as a string, since it is cast to String and parsed, and only 9999 counts.
            object networkMode = Registry.GetValue(Constants.DEBUG_REG_PATH, Constants.DEBUG_NETWORK_MODE_KEY, null);
            if (networkMode == null)
                return false;

            int value = int.Parse((String)networkMode);
            bool result = value == 9999;
            return result;
        }

        public static Constants.EnumDebugNetworkMode GetNetworkMode() {
            object networkMode = Registry.GetValue(Constants.DEBUG_REG_PATH, Constants.DEBUG_NETWORK_MODE_KEY, null);
            if (networkMode == null)
                return Constants.EnumDebugNetworkMode.NONE;

            // Unlike IsOfflienMode, this ignores the marker file. Any parsed integer is cast to
            // the enum, even one with no named member.
            return (Constants.EnumDebugNetworkMode)int.Parse((String)networkMode);
        }

        public static void ClearLogCount() {
            // log count clear
            Registry.SetValue(Constants.IED_REG_PATH_IEDCLIENT, Constants.IED_REG_KEY_CLICKCOUNT_UPDATE, 0);
            Registry.SetValue(Constants.IED_REG_PATH_IEDCLIENT, Constants.IED_REG_KEY_CLICKCOUNT_VIEW, 0);
            Registry.SetValue(Constants.IED_REG_PATH_IEDCLIENT, Constants.IED_REG_KEY_CLICKCOUNT_EDIT, 0);
            Registry.SetValue(Constants.IED_REG_PATH_IEDCLIENT, Constants.IED_REG_KEY_CLICKCOUNT_REMOTE, 0);
        }

        private static ProgressWindow progressWin = null;
    }
}
