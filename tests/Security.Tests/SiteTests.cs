/*
 * Exercises the module's sign-in, authorization code, token, API, logout, cleanup, settings and
 * display modes over real HTTP, and checks some outcomes directly in the PostgreSQL tables. xUnit
 * builds a new instance for each test, so each test gets a fresh client whose cookie container
 * keeps the session from SignIn for later Authorize calls, while redirects stay unfollowed so each
 * 302 Location can be asserted. Code pulls an authorization code out of the redirect, Token trades
 * it for a grant on a separate client, and Get with a bearer token calls the API. Sql reaches the
 * database to backdate expiries or rewrite tab 4's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace Security.Tests
{
    // The module's jobs over HTTP, on the site that `./run test` starts at SITE_URL with example/Data.sql:
    // tab 1 the endpoint of app1, tab 2 a frame and tab 3 a link to it, tab 4 not configured (and so again after each test).
    public class SiteTests : IDisposable
    {
        const string RedirectUri = "http://localhost:5000/appservices/saas/dnn";
        /// <summary>
        /// Space-separated scope; the token:Group:Name entries come back under Tokens in the me
        /// response, as Me_ReturnsUserWithGrantedTokens reads them.
        /// </summary>
        const string Scope = "profile token:User:FirstName token:Portal:PortalName";
        /// <summary>
        /// With auto-redirect off, a 302 arrives as is, with its Location header, and the cookie
        /// container carries the sign-in cookie across this test's requests.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL") + "/")
        };

        public void Dispose()
        {
            // With no pairs this only deletes tab 4's settings, so the tab is unconfigured again
            // even after a test that failed midway.
            ConfigureTab4();
        }

        [Fact]
        public void Authorize_SignsInThenRedirectsWithCode()
        {
            // Without a session the authorize request is first sent to login, carrying itself as
            // returnurl.
            var login = Get(Authorize(1, "app1", RedirectUri, Scope)).Headers.Location.ToString();
            Assert.StartsWith("/Login.aspx?returnurl=", login);
            // Posting credentials to that login address redirects back to the original authorize
            // request.
            var back = Post(login, "username", "alex").Headers.Location.ToString();
            // Now signed in, the same request redirects with a 32-character code and the state
            // value xyz that Authorize always sends.
            Assert.Matches("^" + Regex.Escape(RedirectUri) + @"\?code=\w{32}&state=xyz$", Get(back).Headers.Location.ToString());
        }

        [Theory]
        [InlineData("app9", RedirectUri, "profile", "App with Client ID \"app9\" not found.")]
        [InlineData("app1", "http://localhost:5001/appservices/saas/dnn", "profile", "Redirect URI \"http://localhost:5001/appservices/saas/dnn\" is not found for Client app1")]
        [InlineData("app1", RedirectUri, "profile admin", "Scope \"admin\" not permitted.")]
        [InlineData("app1", RedirectUri, "token:User:Password", "Scope \"token:User:Password\" not permitted.")]
        public void Authorize_ShowsErrorInWarning(string clientId, string redirectUri, string scope, string message)
        {
            // Signing in first means the failure comes from checking the request, not from the
            // login redirect.
            SignIn();
            Assert.Equal(message, Warning(Authorize(1, clientId, redirectUri, scope)));
        }

        [Fact]
        public void Token_ExchangesCodeForGrant()
        {
            SignIn();
            var code = Code();
            var token = Token(code);
            Assert.Matches(@"^\w{32}$", (string)token["access_token"]);
            Assert.Equal("Bearer", (string)token["token_type"]);
            Assert.Matches(@"^\w{32}$", (string)token["refresh_token"]);
            // 86400 seconds is one day.
            Assert.Equal(86400, (int)token["expires_in"]);
            Assert.Equal("profile", (string)token["scope"]);
            // Exchanging the same code again fails, so a code is good for one exchange only.
            Assert.Equal("Authorization code specified does not match any on record.", (string)Token(code, status: HttpStatusCode.BadRequest)["error"]);
        }

        [Fact]
        public void Token_RefreshOrNewCodeReplacesGrant()
        {
            SignIn();
            var first = Token(Code());
            var refreshed = Token((string)first["refresh_token"], grantType: "refresh_token");
            Assert.Equal("profile", (string)refreshed["scope"]);
            // After a refresh the old access token no longer finds a grant.
            Assert.Equal("403 Grant not found.", ApiError((string)first["access_token"]));
            // A new code for the same user and client issues another grant, which also invalidates
            // the refreshed one, checked next.
            Assert.Equal("Alex", (string)JObject.Parse(Text(Get("Default.aspx?tabid=1&method=me", (string)Token(Code())["access_token"])))["Tokens"]["User:FirstName"]);
            Assert.Equal("403 Grant not found.", ApiError((string)refreshed["access_token"]));
        }

        [Fact]
        public void Token_ReportsErrors()
        {
            SignIn();
            var code = Code();
            // Failed exchanges here leave the code usable; otherwise the expiry check below would
            // report an unknown code instead.
            Assert.Equal("Redirect URI \"http://localhost:5001\" is not found for Client app1", (string)Token(code, redirectUri: "http://localhost:5001", status: HttpStatusCode.BadRequest)["error"]);
            Assert.Equal("Client Secret for Client \"app1\" is not matched.", (string)Token(code, "secret2", status: HttpStatusCode.BadRequest)["error"]);
            Assert.Equal("Authorization code specified does not match any on record.", (string)Token("unknown", status: HttpStatusCode.BadRequest)["error"]);
            // The code's expiry is set one minute into the past, so the next exchange reports it
            // expired rather than unknown.
            Sql("UPDATE OAuthGrantRequests SET Expires = LOCALTIMESTAMP - interval '1 minute' WHERE AuthorizationCode = '" + code + "'");
            Assert.StartsWith("Authorization code has expired on ", (string)Token(code, status: HttpStatusCode.BadRequest)["error"]);
        }

        [Fact]
        public void Me_ReturnsUserWithGrantedTokens()
        {
            SignIn();
            var me = JObject.Parse(Text(Get("Default.aspx?tabid=1&method=me", (string)Token(Code())["access_token"])));
            Assert.Equal("alex", (string)me["UserName"]);
            Assert.Equal("alex@example.com", (string)me["UserEmail"]);
            // The roles are compared as an ordered array, so order matters.
            Assert.Equal(new[] { "Registered Users", "Subscribers" }, me["Roles"].ToObject<string[]>());
            Assert.Equal("Alex", (string)me["Tokens"]["User:FirstName"]);
            Assert.Equal("Security Demo", (string)me["Tokens"]["Portal:PortalName"]);
        }

        [Fact]
        public void Api_ReportsErrors()
        {
            SignIn();
            var accessToken = (string)Token(Code())["access_token"];
            Assert.Equal("API not supported.", (string)JObject.Parse(Text(Get("Default.aspx?tabid=1&method=other", accessToken)))["error"]);
            // Null sends no Authorization header at all.
            Assert.Equal("403 Authorization header not found.", ApiError(null));
            Assert.Equal("403 Grant not found.", ApiError("unknown"));
            // Backdating the access token's expiry makes the same token fail with an expiry error
            // instead of not found.
            Sql("UPDATE OAuthGrants SET AccessTokenExpires = LOCALTIMESTAMP - interval '1 minute' WHERE AccessToken = '" + accessToken + "'");
            Assert.Equal("403 Grant has expired.", ApiError(accessToken));
        }

        [Fact]
        public void Logout_SignsOutAndRedirects()
        {
            SignIn();
            // Getting a code confirms the session is live before logging out.
            Code();
            var logout = Get("Default.aspx?tabid=1&client_id=app1&_logout=true&redirect_uri=" + Uri.EscapeDataString(RedirectUri));
            Assert.Equal(RedirectUri, logout.Headers.Location.ToString());
            // Authorize sends to login again, so the logout ended the session.
            Assert.StartsWith("/Login.aspx?", Get(Authorize(1, "app1", RedirectUri, Scope)).Headers.Location.ToString());
        }

        [Fact]
        public void CleanUp_DeletesOnlyExpiredGrantsAndRequests()
        {
            var expired = Guid.NewGuid().ToString("N");
            var live = Guid.NewGuid().ToString("N");
            // Each table gets one row expired a minute ago and one live for an hour, keyed by
            // fresh 32-hex values.
            var rows = string.Format("('app1', '0', '{0}', LOCALTIMESTAMP - interval '1 minute'), ('app1', '0', '{1}', LOCALTIMESTAMP + interval '1 hour')", expired, live);
            Sql("INSERT INTO OAuthGrantRequests (ClientID, UserID, AuthorizationCode, Expires) VALUES " + rows);
            Sql("INSERT INTO OAuthGrants (ClientID, UserID, AccessToken, AccessTokenExpires) VALUES " + rows);
            // A plain view of tab 1 is enough to trigger the cleanup.
            Get("Default.aspx?tabid=1");
            var kept = string.Format(" IN ('{0}', '{1}')", expired, live);
            // The IN filter ignores other tests' rows; string_agg over both keys returns only the
            // live one, so the expired row is gone and the live one kept.
            Assert.Equal(live, Sql("SELECT string_agg(AuthorizationCode, ',') FROM OAuthGrantRequests WHERE AuthorizationCode" + kept));
            Assert.Equal(live, Sql("SELECT string_agg(AccessToken, ',') FROM OAuthGrants WHERE AccessToken" + kept));
        }

        [Fact]
        public void Settings_OfferNewAppThenSaveIt()
        {
            var page = Text(Get("Default.aspx?tabid=4&ctl=Settings"));
            // An unconfigured tab's settings default to DataPresentation, list app1, and prefill a
            // 32-hex secret and the client ID app2.
            Assert.Contains("<option selected=\"selected\" value=\"DataPresentation\">", page);
            Assert.Contains("<option value=\"1\">app1 (http://localhost:5000)</option>", page);
            Assert.Matches("value=\"[0-9a-f]{32}\" name=\"module\\$txtClientSecret\"", page);
            Assert.Contains("value=\"app2\" name=\"module$txtClientID\"", page);

            // Hidden inputs such as form state are copied from the page as name/value pairs, then
            // mode, redirect URI, scopes, tokens and the Update button are appended.
            var fields = Regex.Matches(page, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).Concat(new[] { "module$ddlMode", "AuthenticationEndpoint",
                    "module$txtRedirectUri", "http://localhost:6000", "module$txtAllowedScopes", "profile", "module$txtAllowedTokens", "*", "update", "Update" });
            // A successful save redirects back to the tab's view.
            Assert.Equal("/Default.aspx?tabid=4", Post("Default.aspx?tabid=4&ctl=Settings", fields.ToArray()).Headers.Location.ToString());

            SignIn();
            // Code asserts the redirect carries a code, so app2 now exists with this redirect URI;
            // the token:User:LastName scope is accepted under allowed tokens "*".
            Code(4, "app2", "http://localhost:6000/appservices/saas/dnn", "profile token:User:LastName");
            Assert.Contains("<option value=\"4\">app2 (http://localhost:6000)</option>", Text(Get("Default.aspx?tabid=2&ctl=Settings")));
        }

        [Theory]
        [InlineData(1, "value=\"http://localhost:5000\" name=\"module$txtRedirectUri\"")]
        [InlineData(2, "value=\"600\" name=\"module$txtHeight\"")]
        [InlineData(3, "value=\"Orders\" name=\"module$txtLinkText\"")]
        public void Settings_ShowSavedFieldsOfEachMode(int tab, string field)
        {
            // Each tab's settings page shows the field its own mode saved.
            Assert.Contains(field, Text(Get("Default.aspx?ctl=Settings&tabid=" + tab)));
        }

        [Fact]
        public void DataPresentation_ShowsAppInFrame()
        {
            // The & between query parameters appears HTML-encoded as &amp; in the attribute.
            Assert.Contains("<iframe id=\"module_contentFrame\" width=\"100%\" src=\"" + RedirectUri +
                "?start=Customers&amp;showNavigation=false\" style=\"height:600px;\"></iframe>", Text(Get("Default.aspx?tabid=2")));
        }

        [Fact]
        public void DataPresentation_FrameAddressAndHeightRules()
        {
            // With no Page setting there is no start parameter, and with no Height the frame is
            // 480px high.
            ConfigureTab4("Mode", "DataPresentation", "ParentModule", "1", "ShowNavigation", "false");
            Assert.Contains("src=\"" + RedirectUri + "?showNavigation=false\" style=\"height:480px;\"", Text(Get("Default.aspx?tabid=4")));
            // ShowNavigation true drops that parameter, and a percentage height is used as given.
            ConfigureTab4("Mode", "DataPresentation", "ParentModule", "1", "ShowNavigation", "true", "Page", "Home", "Height", "50%");
            Assert.Contains("src=\"" + RedirectUri + "?start=Home\" style=\"height:50%;\"", Text(Get("Default.aspx?tabid=4")));
        }

        [Fact]
        public void DataLink_ShowsLinkToApp()
        {
            Assert.Contains("<a id=\"module_contentLink\" href=\"" + RedirectUri + "?start=Orders\">Orders</a>", Text(Get("Default.aspx?tabid=3")));
        }

        [Fact]
        public void NotConfigured_ShowsInstructionsOrWarning()
        {
            // Without any settings the module shows its setup instructions.
            Assert.StartsWith("<p>Please configure settings of <b>Cloud On Time for DotNetNuke</b> module", Warning("Default.aspx?tabid=4"));
            ConfigureTab4("Mode", "AuthenticationEndpoint", "ClientID", "");
            // AuthenticationEndpoint mode with an empty client ID asks for an app connection.
            Assert.Equal("Please define your app connection under the settings of this module.", Warning("Default.aspx?tabid=4"));
            ConfigureTab4("Mode", "DataLink", "ParentModule", "3");
            // DataLink pointing at module 3 asks for an app to be selected.
            Assert.Equal("Please select an app under the settings of this module.", Warning("Default.aspx?tabid=4"));
        }

        static string Authorize(int tab, string clientId, string redirectUri, string scope)
        {
            // Redirect URI and scope are escaped, the client ID is not; state is always xyz.
            return string.Format("Default.aspx?tabid={0}&client_id={1}&response_type=code&redirect_uri={2}&scope={3}&state=xyz",
                tab, clientId, Uri.EscapeDataString(redirectUri), Uri.EscapeDataString(scope));
        }

        void SignIn()
        {
            // A successful login answers with 302 Found.
            Assert.Equal(HttpStatusCode.Found, Post("Login.aspx", "username", "alex").StatusCode);
        }

        string Code(int tab = 1, string clientId = "app1", string redirectUri = RedirectUri, string scope = Scope)
        {
            var location = Get(Authorize(tab, clientId, redirectUri, scope)).Headers.Location.ToString();
            Assert.StartsWith(redirectUri + "?code=", location);
            // Takes the word characters after code=, stopping at the & before state.
            return Regex.Match(location, @"code=(\w+)").Groups[1].Value;
        }

        // Server to server, without the browser's cookies.
        JObject Token(string code, string secret = "secret1", string redirectUri = RedirectUri, HttpStatusCode status = HttpStatusCode.OK, string grantType = "authorization_code")
        {
            // The last field is named refresh_token or code depending on the grant type, so one
            // method covers both exchanges.
            var response = new HttpClient { BaseAddress = client.BaseAddress }.PostAsync("Default.aspx?tabid=1", new FormUrlEncodedContent(Pairs(new[] { "grant_type", grantType, "client_id", "app1",
                "client_secret", secret, "redirect_uri", redirectUri, grantType == "refresh_token" ? "refresh_token" : "code", code }))).Result;
            // The status is checked before parsing, so error replies are read as JSON too.
            Assert.Equal(status, response.StatusCode);
            return JObject.Parse(Text(response));
        }

        string ApiError(string accessToken)
        {
            var response = Get("Default.aspx?tabid=1&method=me", accessToken);
            // Gives a status number and plain-text body, for example "403 Grant not found.".
            return (int)response.StatusCode + " " + Text(response);
        }

        string Warning(string path)
        {
            // Singleline lets the match span lines, the lazy match stops at the first </div>, and
            // decoding turns entities such as &quot; back into quotes; with no warning div the
            // result is empty.
            return WebUtility.HtmlDecode(Regex.Match(Text(Get(path)), "<div id=\"module_warning\"[^>]*>(.*?)</div>", RegexOptions.Singleline).Groups[1].Value);
        }

        HttpResponseMessage Get(string path, string accessToken = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (accessToken != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Blocks on the result, as every request helper here does.
            return client.SendAsync(request).Result;
        }

        HttpResponseMessage Post(string path, params string[] namesAndValues)
        {
            return client.PostAsync(path, new FormUrlEncodedContent(Pairs(namesAndValues))).Result;
        }

        static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        static IEnumerable<KeyValuePair<string, string>> Pairs(string[] namesAndValues)
        {
            // Consecutive items pair up as name then value; with an odd count the last name is
            // dropped, so 5 items give 2 pairs.
            return Enumerable.Range(0, namesAndValues.Length / 2).Select(i => new KeyValuePair<string, string>(namesAndValues[2 * i], namesAndValues[2 * i + 1]));
        }

        // Tab 4's module settings, which only the database holds.
        static void ConfigureTab4(params string[] namesAndValues)
        {
            // Deleting first means settings from an earlier call never linger.
            Sql("DELETE FROM TabModuleSettings WHERE TabModuleID = 4");
            foreach (var setting in Pairs(namesAndValues))
                Sql(string.Format("INSERT INTO TabModuleSettings VALUES (4, '{0}', '{1}')", setting.Key, setting.Value));
        }

        static object Sql(string sql)
        {
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=security;Username=security;Password=security"))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, used for the string_agg
                // checks, and null when there is no row, as with DELETE or INSERT.
                return new NpgsqlCommand(sql, connection).ExecuteScalar();
            }
        }
    }
}
