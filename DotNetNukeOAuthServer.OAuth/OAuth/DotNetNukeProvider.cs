/*
 * Adapts the OAuth server to a DotNetNuke module. The current DNN user supplies identity and the
 * DNN login page handles sign-in. Errors go either into the module's "warning" control or straight
 * out as JSON, and the single client app comes from the module's settings. GetUserInfo signs in
 * the granted user and resolves the granted token names through DNN token replacement for the "me"
 * API.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Services.Tokens;
using Newtonsoft.Json.Linq;
using System.Web.UI.HtmlControls;

namespace DotNetNukeOAuthServer.OAuth
{
    public class DotNetNukeProvider : HostProvider
    {
        public PortalModuleBase Module { get; set; }

        public DotNetNukeProvider(PortalModuleBase module)
        {
            Module = module;
            // Replaces the base AppController so app lookups read this module's settings instead
            // of the OAuthApps table.
            Apps = new DnnAppController { Module = Module };
        }

        public override string GetUserID()
        {
            DotNetNuke.Entities.Users.UserInfo userInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
            // Anonymous visitors carry a negative UserID, so null is returned for them. This value
            // becomes the UserID stored on the grant request.
            if (userInfo != null && userInfo.UserID >= 0)
            {
                return userInfo.UserID.ToString();
            }
            return null;
        }

        public override string GetPortalID()
        {
            DotNetNuke.Entities.Users.UserInfo userInfo = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
            if (userInfo != null && userInfo.UserID >= 0)
            {
                return userInfo.PortalID.ToString();
            }
            return null;
        }

        public override OAuth.UserInfo GetUserInfo(Grant grant)
        {
            // grant.UserID holds the numeric DNN user id stored when the grant request was
            // created, so int.Parse expects that form.
            DotNetNuke.Entities.Users.UserInfo userInfo = ServiceLocator<IUserController, UserController>.Instance.GetUserById(
                PortalSettings.Current.PortalId, int.Parse(grant.UserID));

            if (userInfo.UserID == -1)
            {
                ShowError("User not signed in.", 403);
            }

            // Signs the grant's user into the current portal, not persistently, before token
            // values are resolved against that user.
            UserController.UserLogin(PortalSettings.Current.PortalId, userInfo, PortalSettings.Current.PortalName,
                DotNetNuke.Services.Authentication.AuthenticationLoginBase.GetIPAddress(), false);
            
            return new OAuth.UserInfo
            {
                UserID = userInfo.UserID,
                UserName = userInfo.Username,
                UserEmail = userInfo.Email,
                PortalID = userInfo.PortalID,
                Roles = userInfo.Roles,
                Tokens = EnumerateTokens(userInfo, grant.Tokens)
            };
        }

        public override void RedirectToLoginUrl()
        {
            // Sends the user to the DNN login page with a return URL back to the current tab.
            // Substring(1) drops the leading "?" so the OAuth parameters are carried back.
            HttpContext.Current.Response.Redirect(Globals.LoginURL(
                Globals.NavigateURL(TabController.CurrentPage.TabID, string.Empty, HttpContext.Current.Request.Url.Query.Substring(1)),
                true));
        }

        public override bool UserIsAuthenticated()
        {
            return HttpContext.Current.Request.IsAuthenticated;
        }

        /// <summary>
        /// Writes {"error": ...} as the body with the given status. Response.End stops the request
        /// with a ThreadAbortException, which OAuthServer.HandleRequest rethrows rather than
        /// handling.
        /// </summary>
        public override void ReportError(string error, int code = 400)
        {
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.StatusCode = code;
            JObject data = new JObject();
            data["error"] = error;
            HttpContext.Current.Response.Write(data);
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// Only sets the text and CSS class of the module's "warning" control and then returns, so
        /// callers must return on their own after calling it.
        /// </summary>
        public override void ShowError(string error, int code = 400)
        {
            HtmlGenericControl warning = (HtmlGenericControl)Module.FindControl("warning");
            warning.InnerText = error;
            warning.Attributes["class"] = "cot-error";
        }

        /// <summary>
        /// Resolves all token names through DNN TokenReplace in one pass. Each token is written as
        /// a line "name|[name]", the whole text is replaced, and each line is split at its first
        /// "|" back into key and value. For example, "User:Email" becomes "User:Email|[User:Email]"
        /// and then "User:Email|" followed by the user's email. Reading stops at the first empty
        /// line or the end of the text, and a repeated key throws.
        /// </summary>
        static Dictionary<string, string> EnumerateTokens(DotNetNuke.Entities.Users.UserInfo user, IEnumerable<string> tokens)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            var tr = new TokenReplace(Scope.DefaultSettings, new DotNetNuke.Services.Localization.Localization().CurrentCulture,
                PortalSettings.Current, user);

            StringBuilder sb = new StringBuilder();

            foreach (string token in tokens)
            {
                sb.AppendFormat("{0}|[{0}]", token).AppendLine();
            }
            using (StringReader reader = new StringReader(tr.ReplaceEnvironmentTokens(sb.ToString())))
            {
                string line = reader.ReadLine();

                while (! String.IsNullOrEmpty(line))
                {
                    var pos = line.IndexOf('|');
                    string key = line.Substring(0, pos);
                    if (result.ContainsKey(key))
                    {
                        throw new Exception("Token Values already contains " + key);
                    }
                    result.Add(key, line.Substring(pos + 1, line.Length - pos - 1));
                    line = reader.ReadLine();
                }
            }
            return result;
        }

        public override void Logout()
        {
            PortalSecurity portalSecurity = new PortalSecurity();
            portalSecurity.SignOut();
        }

        public class DnnAppController : AppController
        {
            public PortalModuleBase Module { get; set; }

            public override App Select(string clientId)
            {
                // Only the one client configured on this module is known; any other client id gets
                // null.
                if (clientId != Module.Settings["ClientID"] as string)
                {
                    return null;
                }
                // A new App is built on each call from the module's current settings.
                return new App
                    {
                        ClientID = Module.Settings["ClientID"] as string,
                        ClientSecret = Module.Settings["ClientSecret"] as string,
                        RedirectUri = Module.Settings["RedirectUri"] as string,
                        AllowedScopesCSV = Module.Settings["AllowedScopes"] as string,
                        AllowedTokensCSV = Module.Settings["AllowedTokens"] as string
                    };
            }
        }
    }
}
