/*
 * Default host integration used by OAuthServer. It owns the app, grant and grant-request
 * controllers and supplies user identity, login redirects, error reporting and user info. The
 * defaults target a plain ASP.NET site with an Account/Login.aspx page and return fixed sample
 * user data. DotNetNukeProvider overrides these members for a DotNetNuke portal.
 */
using System.Collections.Generic;
using System.Web;
using Microsoft.AspNet.Identity;

namespace DotNetNukeOAuthServer.OAuth
{
    public class HostProvider
    {
        public virtual AppController Apps { get; set; }

        public virtual GrantController Grants { get; set; }

        public virtual GrantRequestController GrantRequests { get; set; }

        public HostProvider()
        {
            Apps = new AppController();
            Grants = new GrantController();
            GrantRequests = new GrantRequestController();
        }

        public virtual string GetUserID()
        {
            return "0";
        }

        public virtual string GetPortalID()
        {
            // Returns the ASP.NET Identity user id of the current principal.
            return HttpContext.Current.User.Identity.GetUserId();
        }

        public virtual bool UserIsAuthenticated()
        {
            return HttpContext.Current.Request.IsAuthenticated;
        }

        public virtual void RedirectToLoginUrl()
        {
            // Encodes the current path and query as returnUrl so the login page can send the user
            // back to resume the authorization request.
            string loginPage = "~/Account/Login.aspx?returnUrl=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Url.PathAndQuery);
            string userName = HttpContext.Current.Request.QueryString["username"];
            if (!string.IsNullOrEmpty(userName))
            {
                loginPage += "&username=" + userName;
            }
            HttpContext.Current.Response.Redirect(loginPage);
        }

        public virtual void ReportError(string error, int code = 400)
        {
            // Throws instead of writing a response. OAuthServer.HandleRequest catches the
            // HttpException and writes its message as plain text with this status code.
            throw new HttpException(code, error);
        }

        public virtual void ShowError(string error, int code = 400)
        {
            // Defaults to ReportError, so on a plain site both kinds of error end the request
            // through an HttpException.
            ReportError(error, code);
        }

        public virtual UserInfo GetUserInfo(Grant grant)
        {
            UserInfo user = new UserInfo();
            user.UserID = 1;
            user.UserName = "user1";
            user.UserEmail = "alex.sample@example.com";
            user.Roles = new string[] { "Host", "SuperUser" };
            user.Tokens = new Dictionary<string, string>
            {
                { "Portal:Description", "Here is my portal" },
                { "Portal:PortalName", "Portal1" },
                { "User:FirstName", "Alex" },
                { "User:Email", "alex.sample@example.com" },
            };
            return user;
        }

        public virtual void Logout()
        { }
    }
}
