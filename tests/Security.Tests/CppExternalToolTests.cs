/*
 * Checks the tool's building blocks against real state. GdprUtils round-trips consent through the
 * per-user registry, AuthSeedsUtils builds PKCE sign-in URLs, and the SQLite command extensions
 * limit updates to the flag columns. The generated resource class must have a text for every
 * string, and the log listener writes to a per-day file. Each GDPR test starts from an emptied
 * PrivacyPolicy key, so it does not depend on an earlier run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using CppExternalTool;
using CppExternalTool.GDPR;
using Microsoft.Win32;
using Xunit;

// The log listener and the registry are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    // Every test here reads or writes the consent key, so they run one after the other.
    public class GdprUtilsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every one. The hive
        /// prefix is cut off to get a path under Registry.CurrentUser, and false lets the delete
        /// pass when the key does not exist.
        /// </summary>
        public GdprUtilsTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Constants.PP_REG_PATH.Substring(@"HKEY_CURRENT_USER\".Length), false);
        }

        [Fact]
        public void Consent_from_the_server_is_saved_and_uploaded()
        {
            var fromServer = new PpInfo()
            {
                Last_agreed_region_group = "EU",
                Agreed_version = 3,
                Agreed_date = "2026-01-02T03:04:05Z",
                Agreed_optin = new OptinInfo() { Optin_service_improvement_develop = true, Optin_notification_delivery = true },
            };

            GdprUtils.SaveAgreedData(fromServer);

            // The body turns the integer version 3 into the string "3", writes the unset customize
            // opt-in as false, and keeps the field order region_group, version, optin, agree_date.
            Assert.Equal(
                "{\"region_group\":\"EU\",\"version\":\"3\",\"optin\":{\"optin_service_improvement_develop\":true," +
                "\"optin_service_improvement_customize\":false,\"optin_notification_delivery\":true},\"agree_date\":\"2026-01-02T03:04:05Z\"}",
                GdprUtils.CreateUpdateAgreedPpBody());
        }

        [Fact]
        public void Agreed_app_version_matches_only_this_version()
        {
            // The key was just deleted, so with no stored version the check reports not agreed.
            Assert.False(GdprUtils.IsAgreedThisAppVersion());

            GdprUtils.RegistAgreedCurrentAppVersion();
            Assert.True(GdprUtils.IsAgreedThisAppVersion());

            // Any other stored version string fails the check.
            Registry.SetValue(Constants.PP_REG_PATH, Constants.PP_REG_KEY_AGREED_APP_VER, "9.9");
            Assert.False(GdprUtils.IsAgreedThisAppVersion());
        }

        [Fact]
        public void Optin_is_stored_and_read_back()
        {
            // An empty key still yields an OptinInfo with no flag true, rather than null.
            Assert.False(GdprUtils.GetAgreedOptinInfo().HasTrue());

            var optin = new OptinInfo() { Optin_service_improvement_customize = true };
            GdprUtils.RegistAgreedOptinInfo(optin);
            OptinInfo stored = GdprUtils.GetAgreedOptinInfo();

            Assert.True(stored.Equals(optin));
            Assert.True(stored.HasTrue());
            // Equals compares the flags by value: the stored info differs from a fresh one only in
            // the customize flag.
            Assert.False(stored.Equals(new OptinInfo()));
        }

        [Fact]
        public void First_signin_flag_is_cleared()
        {
            // With no stored value, the user counts as signing in for the first time.
            Assert.True(GdprUtils.IsFirstSignin());

            GdprUtils.RegistIsFirstSignin(false);

            Assert.False(GdprUtils.IsFirstSignin());
        }

        [Fact]
        public void News_check_counts_for_24_hours()
        {
            Assert.False(GdprUtils.Within24HourAfterNewsReceived());

            // Stored as DateTime.ToString text in the current culture. 23 hours ago is inside the
            // window and 25 hours ago is outside, so the bound lies between them.
            GdprUtils.RegistCheckPpTimeAtNotify(DateTime.Now.AddHours(-23).ToString());
            Assert.True(GdprUtils.Within24HourAfterNewsReceived());

            GdprUtils.RegistCheckPpTimeAtNotify(DateTime.Now.AddHours(-25).ToString());
            Assert.False(GdprUtils.Within24HourAfterNewsReceived());
        }
    }

    public class AuthSeedsUtilsTests
    {
        [Fact]
        public void Signin_url_carries_an_S256_challenge_and_a_kept_state()
        {
            var auth = new AuthSeedsUtils("QA_AUTH");

            var first = new Uri(auth.GenerateSignInUrl());
            var query = HttpUtility.ParseQueryString(first.Query);
            // The verifier is private, so it is read by reflection to recompute the challenge.
            string verifier = (string)typeof(AuthSeedsUtils).GetField("_codeVerifier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(auth);
            // The S256 challenge is base64url of the SHA-256 of the verifier, without padding. 32
            // bytes make 44 base64 characters ending in one "=", so 43 remain, the length the
            // pattern below requires.
            string expected = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(verifier)))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var second = HttpUtility.ParseQueryString(new Uri(auth.GenerateSignInUrl()).Query);

            Assert.Equal("auth-qa.vendor.example", first.Host);
            Assert.Equal("YOUR_QA_CLIENT_ID", query["client_id"]);
            Assert.Equal("S256", query["code_challenge_method"]);
            Assert.Equal(expected, query["code_challenge"]);
            Assert.Matches("^[A-Za-z0-9_-]{43}$", query["code_challenge"]);
            Assert.Equal(16, query["state"].Length);
            // One instance keeps its state across calls but makes a new verifier, and so a new
            // challenge, for each URL.
            Assert.Equal(query["state"], second["state"]);
            Assert.NotEqual(query["code_challenge"], second["code_challenge"]);
        }

        [Fact]
        public void Only_the_login_page_is_the_redirect()
        {
            var auth = new AuthSeedsUtils("AUTH");

            Assert.True(auth.IsRedirectUri("https://login.vendor.example/external/login_process.html?code=abc&state=xyz"));
            // The login page named only inside the query of the authorize URL does not count; the
            // URL itself must be that page.
            Assert.False(auth.IsRedirectUri("https://auth.vendor.example/user/authorize?redirect_uri=https://login.vendor.example/external/login_process.html"));
        }
    }

    public class SQLiteExtensionTests
    {
        [Fact]
        public void Only_the_flag_columns_can_be_updated()
        {
            using (var connection = new SQLiteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The table mirrors the announcement columns that Insert fills; an in-memory
                    // database vanishes when the connection closes.
                    command.CommandText = "CREATE TABLE AnnounceItem(GUID TEXT PRIMARY KEY, Category TEXT, Title TEXT, Description TEXT, ContentURL TEXT, ImageURL TEXT, IconPath TEXT, Date TEXT, Forcibly TEXT, ShowForce TEXT, ReadFlag INTEGER, DeleteFlag INTEGER)";
                    command.ExecuteNonQuery();
                }

                using (var command = connection.CreateCommand())
                {
                    Assert.Equal(1, command.Insert("g1", "news", "title", "desc", "url", "img", "icon", "2026-01-01", "false", "false", 0, 0));
                }
                using (var command = connection.CreateCommand())
                {
                    Assert.Equal(1, command.Update("g1", Constants.IED_DB_ITEM_FLAG_READ, 1));
                }
                using (var command = connection.CreateCommand())
                {
                    // A column outside the flags returns -1 and leaves the row as it was, which
                    // the query below confirms.
                    Assert.Equal(-1, command.Update("g1", "Title", 5));
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT ReadFlag, DeleteFlag, Title FROM AnnounceItem WHERE GUID='g1'";
                    using (var reader = command.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal(1L, reader.GetInt64(0));
                        Assert.Equal(0L, reader.GetInt64(1));
                        Assert.Equal("title", reader.GetString(2));
                    }
                }
            }
        }
    }

    public class ResourcesTests
    {
        [Fact]
        public void Every_string_of_the_designer_is_in_the_resources()
        {
            // Any type of the tool serves to reach its assembly.
            Assembly tool = typeof(MyDebugLogListener).Assembly;
            var strings = new Dictionary<string, string>();
            // Read directly: a ResourceManager would load the WPF assemblies that Mono lacks.
            using (var reader = new ResourceReader(tool.GetManifestResourceStream("CppExternalTool.Properties.Resources.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    strings[(string)entry.Key] = entry.Value as string;
                }
            }

            // The generated Resources class exposes its strings as internal static properties,
            // hence NonPublic with Static.
            foreach (PropertyInfo property in tool.GetType("CppExternalTool.Properties.Resources").GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (property.PropertyType == typeof(string))
                {
                    // The dictionary indexer throws for a name missing from the resources, which
                    // also fails the test.
                    Assert.False(string.IsNullOrEmpty(strings[property.Name]), property.Name);
                }
            }
        }
    }

    public class MyDebugLogListenerTests
    {
        [Fact]
        public void Lines_go_to_the_day_log_with_their_type()
        {
            // A fresh GUID keeps an older line in the same day's file from passing the check.
            string message = "log test " + Guid.NewGuid();
            MyDebugLogListener.Initialize();

            MyDebugLogListener.LOGOUT(LogType.WARNING, message);

            // The listener names the file with a backslash, as on Windows.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sony", "davinci_plugin", "CppExternalTool")
                + @"\" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            // FileShare.ReadWrite lets the file open while the listener may still hold it for
            // writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // A WARNING line is tagged "[WNG]".
                Assert.Contains(" [WNG] " + message, reader.ReadToEnd());
            }
        }
    }
}
