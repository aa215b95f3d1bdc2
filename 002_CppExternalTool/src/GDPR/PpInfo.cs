/*
 * Holds the privacy-policy state that the window code reads after a server check. PpInfo carries
 * the policy URL, the server's version and the last agreed version, region and opt-in flags.
 * GetPpResult pairs a PpInfo with a GetPpError, and its three shared instances are compared by
 * reference, so callers test the error with == against GetPpError.Network or GetPpError.Other
 * rather than by IsError. OptinInfo bundles the three consent flags and can compare, test and
 * serialize them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Web;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

using CppExternalTool;
using System.Net.NetworkInformation;
using System.Text.Json;


namespace CppExternalTool.GDPR
{
    public class PpInfo
    {
        /// <summary>
        /// PPのURL
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// geoipで判断した国等のグループ
        /// </summary>
        public string Region_group { get; set; }
        /// <summary>
        /// サーバー側で参照したPPバージョン
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// サーバーの現在日時（参照したPP最新バージョンの時刻）
        /// </summary>
        public string Server_date { get; set; }
        /// <summary>
        /// サーバー側の利用開始時に設定したPPバージョンと最新バージョンとの比較結果
        /// </summary>
        public bool Is_update_needed { get; set; }
        /// <summary>
        /// 「同意」したときの時刻の文字列
        /// </summary>
        public string Agreed_date { get; set; }
        /// <summary>
        /// 最後に「同意」したPPバージョン
        /// </summary>
        public int? Agreed_version { get; set; }
        /// <summary>
        /// 最後に「同意」したoptin情報
        /// </summary>
        public OptinInfo Agreed_optin { get; set; }
        /// <summary>
        /// 最後に「同意」したGeoipによるグループ
        /// </summary>
        public string Last_agreed_region_group { get; set; }

        /// <summary>
        /// An account counts as new only when no region group from an earlier agreement is
        /// recorded; an empty string still counts as an existing account.
        /// </summary>
        public bool IsNewAccount()
        {
            return this.Last_agreed_region_group == null;
        }

        public override string ToString()
        {
            return "Region_group: " + Region_group
                + ", Version: " + Version + ", Server_date: " + Server_date
                + ", Is_update_needed: " + Is_update_needed
                + ", Agree_date: " + Agreed_date;
        }
    }

    public class OptinInfo
    {
        public bool Optin_service_improvement_develop { get; set; }
        public bool Optin_service_improvement_customize { get; set; }
        public bool Optin_notification_delivery { get; set; }

        /// <summary>
        /// True when at least one of the three consent flags is set; all false gives false.
        /// </summary>
        public bool HasTrue()
        {
            return this.Optin_service_improvement_develop
                || this.Optin_service_improvement_customize
                || this.Optin_notification_delivery;
        }

        /// <summary>
        /// Serializes through GetDictionaly with System.Text.Json, so develop true and the rest
        /// false yields
        /// {"optin_service_improvement_develop":true,"optin_service_improvement_customize":false,"optin_notification_delivery":false}.
        /// </summary>
        public override string ToString()
        {
            var dict = this.GetDictionaly();
            return JsonSerializer.Serialize(dict);
        }

        public Dictionary<string, bool> GetDictionaly()
        {
            return new Dictionary<string, bool>()
            {
                { "optin_service_improvement_develop", Optin_service_improvement_develop},
                { "optin_service_improvement_customize", Optin_service_improvement_customize},
                { "optin_notification_delivery", Optin_notification_delivery},
            };
        }

        /// <summary>
        /// Value equality over the three flags. Any argument that is not an OptinInfo, null
        /// included, fails the is check and returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OptinInfo)) return false;

            var src = (OptinInfo)obj;

            var flag_develop = src.Optin_service_improvement_develop == this.Optin_service_improvement_develop;
            var flag_customize = src.Optin_service_improvement_customize == this.Optin_service_improvement_customize;
            var flag_notification = src.Optin_notification_delivery == this.Optin_notification_delivery;
            return flag_develop && flag_customize && flag_notification;
        }
    }

    public class GetPpResult
    {
        /// <summary>
        /// Starts as None, so a result whose error is never set reads as success.
        /// </summary>
        public GetPpError Error { get; set; } = GetPpError.None;
        public PpInfo PpInfo { get; set; }

        public override string ToString()
        {
            return "GetPpResult Error: " + Error
                + ", PpInfo: " + (this.PpInfo != null ? this.PpInfo.ToString() : "null");
        }
    }

    public class GetPpError
    {
        /// <summary>
        /// Network and Other both have IsError true, so only reference identity tells them apart.
        /// The private constructor limits the type to these three instances.
        /// </summary>
        public static readonly GetPpError None = new GetPpError(false);
        public static readonly GetPpError Network = new GetPpError(true);
        public static readonly GetPpError Other = new GetPpError(true);

        public bool IsError { get; set; }

        private GetPpError(bool _is_error)
        {
            IsError = _is_error;
        }

        public override string ToString()
        {
            // Compares by reference, since Equals is not overridden; each shared instance maps to
            // its own name.
            if (this == None) return "None";
            if (this == Network) return "Network";
            if (this == Other) return "Other";
            return "NotDefine";
        }
    }
}
