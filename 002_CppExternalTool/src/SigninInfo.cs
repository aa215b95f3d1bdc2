namespace CppExternalTool {
    /// <summary>
    /// Tokens of the sign-in service, filled by JavaScriptSerializer from its JSON or read from the
    /// registry. The TTLs hold milliseconds: a number from JSON or the registry, or a string.
    /// </summary>
    public class AccessToken {
        public string Access_token { get; set; }
        public object Access_token_ttl { get; set; }
        public string Refresh_token { get; set; }
        public object Refresh_token_ttl { get; set; }
    }

    /// <summary>
    /// Reply of the sign-out API.
    /// </summary>
    public class SignoutAck {
        public string Delete_session_url { get; set; }
    }

    /// <summary>
    /// Reply of the user profile API.
    /// </summary>
    public class UserProfile {
        public string User_id { get; set; }
        public string Email { get; set; }
    }
}
