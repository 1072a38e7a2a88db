/*
 * User data returned by the "me" API call and serialized to JSON by OAuthServer. Tokens maps each
 * granted token name to its resolved value.
 */
using System.Collections.Generic;
using DotNetNuke.Entities.Users;

namespace DotNetNukeOAuthServer.OAuth
{
    public class UserInfo
    {
        public int UserID { get; set; }

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public int PortalID { get; set; }

        public Dictionary<string, string> Tokens { get; set; }

        public string[] Roles { get; set; }
    }
}
