/*
 * Implements the OAuth authorization code flow and a small bearer-token API over one HttpContext.
 * With a client_id, HandleRequest either issues an authorization code after sign-in, exchanges a
 * code or refresh token for an access token, or logs out. Without one, it treats the request as an
 * API call authenticated by a Bearer header. Storage, identity and error display all go through
 * the HostProvider. Parameters come from the query string, the URL path, or, after a login round
 * trip, the query string saved in the session before the redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace DotNetNukeOAuthServer.OAuth
{
    public class OAuthServer
    {
        public HttpContext Context;
        HostProvider Provider;
        /// <summary>
        /// Holds the query string saved before the login redirect. ReadCache loads it and
        /// CheckCache consults it as the last fallback in GetParameter.
        /// </summary>
        NameValueCollection _previousQueryString;

        public OAuthServer(HttpContext context, HostProvider provider)
        {
            this.Context = context;
            this.Provider = provider;
        }

        public void HandleRequest()
        {
            try
            {
                string clientId = Context.Request["client_id"];
                if (!string.IsNullOrEmpty(clientId))
                {
                    App app = Provider.Apps.Select(clientId);
                    if (app == null)
                    {
                        Provider.ShowError(string.Format("App with Client ID \"{0}\" not found.", clientId), 400);
                    }
                    else
                    {
                        // response_type is read through GetParameter, so it can be recovered from
                        // the saved query string after login. grant_type is read through
                        // Context.Request, which also covers form values.
                        if (GetParameter("response_type") == "code")
                        {
                            HandleAuthorizationCodeRequest(app);
                        }
                        else if (Context.Request["grant_type"] == "authorization_code" || Context.Request["grant_type"] == "refresh_token")
                        {
                            HandleAccessTokenRequest(app);
                        }
                        else if (GetParameter("_logout") == "true")
                        {
                            HandleLogoutRequest(app);
                        }
                    }
                }
                else
                {
                    //API Request
                    string method = GetParameter("method");
                    // Without a client_id, only requests with a method parameter are handled;
                    // nothing is written for any other request.
                    if (!string.IsNullOrEmpty(method))
                    {
                        string auth = Context.Request.Headers["Authorization"];
                        // The token follows the seven-character "Bearer " prefix, which
                        // Substring(7) removes.
                        if (string.IsNullOrEmpty(auth) || !auth.StartsWith("Bearer "))
                        {
                            throw new HttpException(403, "Authorization header not found.");
                        }

                        Grant grant = GrantController.Select(auth.Substring(7));
                        if (grant == null)
                        {
                            throw new HttpException(403, "Grant not found.");
                        }

                        // Expiry is checked against local time, matching how GrantFromRequest sets
                        // it.
                        if (grant.AccessTokenExpires < DateTime.Now)
                        {
                            throw new HttpException(403, "Grant has expired.");
                        }

                        HandleApiRequest(grant, method);
                    }
                }
            }
            catch (ThreadAbortException)
            { throw; }
            catch (Exception ex)
            {
                // Response.End and Response.Redirect end the request with a ThreadAbortException,
                // which is rethrown above so it never becomes an error body. Any other exception
                // is written as plain text with the HttpException status code, or 500.
                WriteResponse(ex.Message, (ex as HttpException)?.GetHttpCode() ?? 500);
            }
        }

        void HandleAuthorizationCodeRequest(App app)
        {
            // On the first visit, the query string is saved in the session under "COT_Query"
            // before the login redirect, so the parameters survive when the login page returns to
            // this URL.
            if (!Provider.UserIsAuthenticated())
            {
                WriteCache(Context.Request.QueryString);
                Provider.RedirectToLoginUrl();
                return;
            }

            // Loads and then removes the saved query string, so it serves only the first
            // authenticated request after login.
            ReadCache();

            string redirectUri = GetParameter("redirect_uri");
            // Compares trimmed values against the single registered redirect URI. An empty or
            // different value stops the request with an error.
            if (string.IsNullOrEmpty(redirectUri) || app.RedirectUri.Trim() != redirectUri.Trim())
            {
                Provider.ShowError(string.Format("Redirect URI \"{0}\" is not found for Client {1}", redirectUri, app.ClientID), 400);
                return;
            }
            string scopes = GetParameter("scope");

            List<string> grantedScopes = new List<string>();
            List<string> grantedTokens = new List<string>();

            if (!string.IsNullOrEmpty(scopes))
            {
                // Scopes are space-separated. Example: with AllowedScopes "profile,email" and
                // AllowedTokens "User:Email", the request "profile token:User:Email" grants scope
                // "profile" and token "User:Email". "token:User:Phone" would fall through to the
                // scope check and stop the request as not permitted.
                string[] requestedScopes = scopes.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                //check scopes
                bool anyTokenAllowed = app.AllowedTokens != null && app.AllowedTokens.FirstOrDefault() == "*";
                // If the first allowed token is "*", any "token:" scope is permitted.
                foreach (string scope in requestedScopes)
                {
                    if (scope.StartsWith("token:") && app.AllowedTokens != null)
                    {
                        // Substring(6) strips the "token:" prefix.
                        if (anyTokenAllowed || app.AllowedTokens.Contains(scope.Substring(6)))
                        {
                            grantedTokens.Add(scope.Substring(6));
                            continue;
                        }
                    }
                    if (app.AllowedScopes != null && app.AllowedScopes.Contains(scope))
                    {
                        grantedScopes.Add(scope);
                    }
                    else
                    {
                        Provider.ShowError(string.Format("Scope \"{0}\" not permitted.", scope), 400);
                        return;
                    }
                }
            }

            // The code record binds the app, the signed-in user and only the granted scopes and
            // tokens, each list joined with commas.
            GrantRequest request = Provider.GrantRequests.Create(
                app.ClientID,
                Provider.GetUserID(),
                string.Join(",", grantedScopes),
                string.Join(",", grantedTokens));

            Provider.GrantRequests.Insert(request);

            //response
            string state = GetParameter("state");
            // Returns the code and the client's state to the redirect URI; Response.Redirect then
            // ends the request.
            Context.Response.Redirect(
                string.Format("{0}?code={1}&state={2}", redirectUri, request.AuthorizationCode, state));
        }

        void HandleAccessTokenRequest(App app)
        {
            string redirectUri = Context.Request["redirect_uri"];
            // Here the redirect URI must match exactly, without trimming. The client secret must
            // also match before any code is looked up.
            if (app.RedirectUri != redirectUri)
            {
                Provider.ReportError(string.Format("Redirect URI \"{0}\" is not found for Client {1}", redirectUri, app.ClientID), 400);
                return;
            }
            string clientSecret = Context.Request["client_secret"];
            if (app.ClientSecret != clientSecret)
            {
                Provider.ReportError(string.Format("Client Secret for Client \"{0}\" is not matched.", app.ClientID), 400);
                return;
            }

            string code = Context.Request["code"];
            GrantRequest request;
            // Without a code, the request is treated as a refresh. A new, unsaved grant request is
            // built from the grant found by refresh token and gets a fresh five-minute expiry, so
            // the checks below pass and the old grant is replaced.
            if (string.IsNullOrEmpty(code))
            {
                Grant refreshed = GrantController.FindByRefreshToken(app.ClientID, Context.Request["refresh_token"]);
                request = refreshed == null ? null : Provider.GrantRequests.Create(refreshed.ClientID, refreshed.UserID, refreshed.ScopesCSV, refreshed.TokensCSV);
            }
            else
            {
                request = Provider.GrantRequests.Select(app.ClientID, code);
            }
            if (request == null)
            {
                Provider.ReportError("Authorization code specified does not match any on record.", 400);
                return;
            }

            if (request.Expires < DateTime.Now)
            {
                Provider.ReportError(string.Concat("Authorization code has expired on ", request.Expires, "."), 400);
                return;
            }

            // Only one grant is kept per client and user. The old grant, with its access and
            // refresh tokens, is deleted before the new one is inserted.
            Grant grant = GrantController.Find(app.ClientID, request.UserID);
            if (grant != null)
            {
                //remove old grant
                GrantController.Delete(grant);
            }

            grant = GrantController.GrantFromRequest(request);
            GrantController.Insert(grant);
            // Deleting the code record means each authorization code can be used only once.
            Provider.GrantRequests.Delete(request);

            //response
            JObject data = new JObject();
            data["access_token"] = grant.AccessToken;
            data["token_type"] = "Bearer";
            data["refresh_token"] = grant.RefreshToken;
            // Converts hours to seconds: 24 * 3600 = 86400.
            data["expires_in"] = GrantController.AccessTokenExpiresInHours * 3600;
            data["scope"] = string.Join(" ", grant.Scopes);
            WriteResponse(data);
        }

        void HandleLogoutRequest(App app)
        {
            string redirectUri = GetParameter("redirect_uri");
            Provider.Logout();
            // After the provider signs the user out, redirects to the redirect_uri taken from the
            // parameters.
            Context.Response.Redirect(redirectUri);
        }

        void HandleApiRequest(Grant grant, string method)
        {
            JObject data = null;

            // "me" is the only supported method and returns the provider's UserInfo serialized to
            // JSON. Any other method gets a JSON error body with status 200.
            if (method == "me")
            {
                data = JObject.FromObject(Provider.GetUserInfo(grant));
            }
            else
            {
                data = new JObject();
                data["error"] = "API not supported.";
            }

            WriteResponse(data);
        }

        /// <summary>
        /// Clears anything already buffered, writes the body, and ends the request with
        /// Response.End.
        /// </summary>
        void WriteResponse(string content, string type, int statusCode = 200)
        {
            Context.Response.Clear();
            Context.Response.StatusCode = statusCode;
            Context.Response.ContentType = type;
            Context.Response.Write(content);
            Context.Response.End();
        }

        void WriteResponse(JObject json)
        {
            WriteResponse(json.ToString(), "application/json");
        }

        void WriteResponse(string text, int statusCode)
        {
            WriteResponse(text, "text/plain", statusCode);
        }

        string GetParameter(string name)
        {
            string result = Context.Request.QueryString[name];
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            bool nameFound = false;
            // Falls back to the URL path, where the segment after one equal to name is its value.
            // Uri.Segments entries keep their trailing "/", and the comparison is exact.
            foreach (string seg in Context.Request.Url.Segments)
            {
                if (nameFound)
                {
                    return seg;
                }
                if (seg == name)
                {
                    nameFound = true;
                }
            }
            // The last fallback is the query string saved before a login redirect; it returns null
            // when none was loaded.
            return CheckCache(name);
        }

        void WriteCache(NameValueCollection queryString)
        {
            Context.Session["COT_Query"] = queryString;
        }

        void ReadCache()
        {
            _previousQueryString = Context.Session["COT_Query"] as NameValueCollection;
            Context.Session.Remove("COT_Query");
        }

        string CheckCache(string name)
        {
            if (_previousQueryString != null)
            {
                return _previousQueryString[name];
            }
            return null;
        }
    }
}
