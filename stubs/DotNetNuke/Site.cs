// Stand-in for DNN's portal, pages, addresses, tokens and culture (DotNetNuke.Entities.Portals, .Entities.Tabs,
// .Common, .Services.Tokens, .Services.Localization) on the host's site: pages are Default.aspx?tabid=N,
// sign-in is Login.aspx?returnurl=...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public int PortalId { get; private set; }
        public string PortalName { get; private set; }

        // The site has one portal.
        public static PortalSettings Current
        {
            get
            {
                // This is always the lowest-numbered portal, queried again on every access; DNN
                // resolves the portal from the request's alias.
                var row = Database.Query("SELECT PortalID, PortalName FROM Portals ORDER BY PortalID LIMIT 1").First();
                return new PortalSettings { PortalId = (int)row[0], PortalName = (string)row[1] };
            }
        }
    }
}

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }
    }

    public class TabController
    {
        // The page asked for; a query that repeats tabid keeps the first.
        public static TabInfo CurrentPage
        {
            get { return new TabInfo { TabID = int.Parse(HttpContext.Current.Request.QueryString.GetValues("tabid")[0]) }; }
        }
    }
}

namespace DotNetNuke.Common
{
    public class Globals
    {
        public static string LoginURL(string returnUrl, bool overrideSetting)
        {
            // overrideSetting is ignored and the page is always Login.aspx; DNN can send users to
            // a login page set for the portal.
            return VirtualPathUtility.ToAbsolute("~/Login.aspx") + "?returnurl=" + HttpUtility.UrlEncode(returnUrl);
        }

        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            var url = VirtualPathUtility.ToAbsolute("~/Default.aspx") + "?tabid=" + tabID;
            if (!string.IsNullOrEmpty(controlKey))
                url += "&ctl=" + controlKey;
            foreach (var parameter in additionalParameters)
                url += "&" + parameter;
            return url;
        }
    }
}

namespace DotNetNuke.Services.Tokens
{
    public enum Scope { DefaultSettings = 2 }

    public class TokenReplace
    {
        readonly Dictionary<string, object> sources;

        public TokenReplace(Scope accessLevel, string language, PortalSettings portalSettings, UserInfo user)
        {
            // accessLevel and language are ignored, so any public property of either object
            // resolves; DNN filters tokens by access level.
            sources = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "Portal", portalSettings }, { "User", user } };
        }

        // [Object:Property] becomes that property's value; a property the object lacks becomes empty, an unknown object stays.
        public string ReplaceEnvironmentTokens(string sourceText)
        {
            return Regex.Replace(sourceText, @"\[(\w+):(\w+)\]", m =>
            {
                if (!sources.TryGetValue(m.Groups[1].Value, out var source))
                    return m.Value;
                var property = source.GetType().GetProperty(m.Groups[2].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                return property == null ? string.Empty : Convert.ToString(property.GetValue(source));
            });
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        public string CurrentCulture { get { return Thread.CurrentThread.CurrentCulture.Name; } }
    }
}
