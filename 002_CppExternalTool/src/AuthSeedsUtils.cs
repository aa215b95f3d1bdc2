/*
 * Runs an OAuth authorization-code sign-in with PKCE against a QA or production auth server,
 * chosen at construction. GenerateSignInUrl keeps one state value per instance, makes a fresh code
 * verifier and builds the authorize URL with its S256 challenge. When a navigated URL passes
 * IsRedirectUri, it goes to HandleAuthorizationRedirect, which checks the state, trades the code
 * and stored verifier for tokens through PostForm, and registers them with absolute expiry times.
 * RevokeToken posts the stored refresh token and clears the stored tokens. The redirect must reach
 * the same instance that built the URL, after that call.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.IO;
using System.Collections.Generic;
using CppExternalTool;
using static CppExternalTool.MyDebugLogListener;

public class AuthSeedsUtils
{
    /// <summary>
    /// 66 characters, the unreserved set of RFC 3986, so generated strings need no URL escaping in
    /// query strings.
    /// </summary>
    private static char[] _charset = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~".ToCharArray();

    private static String kClientId = "YOUR_CLIENT_ID";
    private static String kClientIdQA = "YOUR_QA_CLIENT_ID";
    private static String kRedirectUri = "https://login.vendor.example/external/login_process.html";

    private string _codeVerifier;
    private string _state;
    private string _authBaseUri;
    private string _clientId;
    private RandomNumberGenerator _rng = RandomNumberGenerator.Create();

    /// <summary>
    /// Only the exact, case-sensitive string "QA_AUTH" selects QA; any other value selects
    /// production. Both base URIs end in a slash, so PostForm appends paths directly.
    /// </summary>
    public AuthSeedsUtils(string host)
    {
        if (host == "QA_AUTH")
        {
            _clientId = kClientIdQA;
            _authBaseUri = "https://auth-qa.vendor.example/";
        }
        else
        {
            _clientId = kClientId;

            _authBaseUri = "https://auth.vendor.example/";
        }
    }

    public bool IsRedirectUri(string uri)
    {
        // Prefix match, so a redirect carrying a query string after the fixed URI still matches.
        return uri.StartsWith(kRedirectUri);
    }

    private string GenerateRandomString(uint minLength, uint maxLength)
    {
        // Number of allowed lengths, which assumes maxLength >= minLength. For 43..128 this is 86,
        // so size = 43 + value % 86 falls in 43..128. For 16..16 it is 1, so size is always 16.
        uint length = maxLength - minLength + 1;
        byte[] data = new byte[1 * sizeof(uint)];
        _rng.GetBytes(data);
        uint value = BitConverter.ToUInt32(data, 0);
        uint size = minLength + (value % length);
        StringBuilder result = new StringBuilder();
        for (int i = 0; i < size; i++)
        {
            _rng.GetBytes(data);
            value = BitConverter.ToUInt32(data, 0);
            // Each character takes four fresh random bytes, reduced modulo the 66-character set.
            uint idx = value % ((uint)_charset.Length);
            result.Append(_charset[idx]);
        }
        return result.ToString();
    }

    public string GenerateSignInUrl()
    {
        LOGOUT(LogType.DEBUG, "Begin generate sign-in url");

        // State is made only on the first call and then kept, so every URL from this instance
        // shares it.
        if (_state == null)
            _state = GenerateRandomString(16, 16);

        // (From )RFC7636 PKCE
        // verifier = high-entropy cryptographic random STRING using the
        //      unreserved characters [A-Z] / [a-z] / [0-9] / "-" / "." / "_" / "~"
        //      from Section 2.3 of [RFC3986], with a minimum length of 43 characters
        //      and a maximum length of 128 characters.
        _codeVerifier = GenerateRandomString(43, 128);
        // challenge = base64url(SHA-256(verifier)). The 32-byte hash gives 44 base64 characters
        // ending in one '=', and removing that leaves the 43 characters that S256 expects.
        SHA256 sha256 = SHA256.Create();
        byte[] hashResult = sha256.ComputeHash(Encoding.UTF8.GetBytes(_codeVerifier));
        // NOTE(pkce) S256
        var codeChallenge = Convert.ToBase64String(hashResult);
        codeChallenge = codeChallenge.Replace('+', '-');
        codeChallenge = codeChallenge.Replace('/', '_');
        if (codeChallenge[codeChallenge.Length - 1] == '=')
            codeChallenge = codeChallenge.Remove(codeChallenge.Length - 1); // RCF7636 Section 4.2, S256 svariable_length_bytes ~43 character

        // An empty parsed collection is used because its ToString URL-encodes the pairs into a
        // query string; "email profile" becomes "email+profile".
        NameValueCollection args = HttpUtility.ParseQueryString(string.Empty);
        args.Add("client_id", _clientId);
        args.Add("redirect_uri", kRedirectUri);
        args.Add("scope", "email profile");
        args.Add("state", _state);
        args.Add("code_challenge", codeChallenge);
        args.Add("code_challenge_method", "S256");
        args.Add("response_type", "code");

        UriBuilder builder = new UriBuilder(_authBaseUri);
        builder.Path = "user/authorize";
        // Logged before Query is set, so the log shows only the host and path, not state or
        // challenge.
        LOGOUT(LogType.DEBUG, "End generate sign-in url: " + builder.ToString());
        builder.Query = args.ToString();

        return builder.ToString();
    }

    /// <summary>
    /// Matches the token endpoint's JSON. JavaScriptSerializer binds by property name, so the names
    /// stay snake_case like the JSON keys.
    /// </summary>
    private class TokenResponsePayload
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public int refresh_token_expires_in { get; set; }
        public string ldp_token_status { get; set; }
        public string scope { get; set; }
    }

    /// <summary>
    /// POSTs the arguments as a form to a path of the auth server and returns its response.
    /// </summary>
    private WebResponse PostForm(string path, NameValueCollection args)
    {
        WebRequest request = WebRequest.Create(_authBaseUri + path);
        LOGOUT(LogType.DEBUG, " url: " + request.RequestUri.ToString());
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        var postData = Encoding.UTF8.GetBytes(args.ToString());
        using (Stream requestStream = request.GetRequestStream())
        {
            requestStream.Write(postData, 0, postData.Length);
        }
        // The caller must dispose the response. A failing HTTP status makes GetResponse throw a
        // WebException, which the callers' catch blocks handle.
        return request.GetResponse();
    }

    public bool HandleAuthorizationRedirect(string url)
    {
        Uri redirectUri = new Uri(url);
        NameValueCollection args = HttpUtility.ParseQueryString(redirectUri.Query);

        // With no code, such as an error redirect, the method skips to false without checking
        // state.
        String authCode = args["code"];

        if (authCode != null)
        {
            String returnedState = args["state"];
            // A missing state on either side fails. Since _state is set only by GenerateSignInUrl,
            // passing this check also means a code verifier exists.
            if (_state == null || returnedState == null || !String.Equals(returnedState, _state, StringComparison.Ordinal))
            {
                LOGOUT(LogType.WARNING, "State in authorization response does not match the sign-in request");
                return false;
            }

            try
            {
                LOGOUT(LogType.DEBUG, "Begin token request for auth");
                // Client-side milliseconds since the Unix epoch, taken before the request. For
                // example, now 1,700,000,000,000 and expires_in 3600 give 1,700,003,600,000.
                var now = DateTimeOffset.Now.ToUnixTimeSeconds() * 1000;

                NameValueCollection tokenArgs = HttpUtility.ParseQueryString(String.Empty);
                tokenArgs.Add("code", authCode);
                tokenArgs.Add("client_id", _clientId);
                tokenArgs.Add("grant_type", "authorization_code");
                tokenArgs.Add("code_verifier", _codeVerifier);
                tokenArgs.Add("redirect_uri", kRedirectUri);

                using WebResponse response = PostForm("token", tokenArgs);
                LOGOUT(LogType.DEBUG, "End token request for auth");

                using StreamReader reader = new StreamReader(response.GetResponseStream());
                String payload = reader.ReadToEnd();

                var jss = new JavaScriptSerializer();
                var tokenResponsePayload = jss.Deserialize<TokenResponsePayload>(payload);
                // Ordinal comparison, so any token_type other than exactly "Bearer" is logged as
                // an error response.
                if (tokenResponsePayload.token_type != null && tokenResponsePayload.token_type == "Bearer")
                {
                    AccessToken accessToken = new AccessToken();

                    accessToken.Access_token = tokenResponsePayload.access_token;
                    accessToken.Refresh_token = tokenResponsePayload.refresh_token;

                    /* NOTE(pkce): Calculate the token TTL
                     *      1. get client_side_time
                     *      2. token ttl = client_side_time + token.expires_in (s)
                     *         refresh_token ttl = client_side_time + token.refresh_token_expires_in (s)
                     */
                    accessToken.Access_token_ttl = Convert.ToString(now + tokenResponsePayload.expires_in * 1000L);
                    // The 1000L multiplier makes the product long, so large expiry seconds do not
                    // overflow int.
                    accessToken.Refresh_token_ttl = Convert.ToString(now + tokenResponsePayload.refresh_token_expires_in * 1000L);

                    // The token-store result becomes this method's result.
                    return CommonFunction.RegistAccessTokenInfo(accessToken);
                }
                else
                {
                    LOGOUT(LogType.WARNING, "Error token response: " + payload);
                }
            }
            catch (Exception exception)
            {
                // Network errors, HTTP error statuses and JSON parse failures all end here and
                // yield false.
                LOGOUT(LogType.WARNING, "Unable to get token: " + exception.ToString());
            }
        }

        return false;
    }

    /// <summary>
    /// Revokes the stored refresh token at the auth server and clears the stored tokens; false
    /// when the server does not accept the request.
    /// </summary>
    public bool RevokeToken()
    {
        try
        {
            LOGOUT(LogType.DEBUG, "Begin token revoke");
            NameValueCollection revokeArgs = HttpUtility.ParseQueryString(String.Empty);
            // The refresh token is revoked, not the access token.
            revokeArgs.Add("token", CommonFunction.GetTokens().Refresh_token);
            revokeArgs.Add("client_id", _clientId);

            // The body is ignored and only a thrown exception marks failure. Stored tokens are
            // cleared only after the post succeeds and stay stored when it throws.
            PostForm("revoke", revokeArgs).Close();
            LOGOUT(LogType.DEBUG, "End token revoke");

            CommonFunction.ClearTokens();
            return true;
        }
        catch (Exception exception)
        {
            LOGOUT(LogType.WARNING, "Unable to revoke token: " + exception.ToString());
            return false;
        }
    }
}
