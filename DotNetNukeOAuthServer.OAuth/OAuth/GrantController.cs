/*
 * Static data access for Grant rows through DotNetNuke's DataContext, plus GrantFromRequest, which
 * turns an approved GrantRequest into a new grant with fresh tokens. Each call opens and disposes
 * its own context. OAuthServer deletes any existing grant for the client and user before it
 * inserts the new one.
 */
using System;
using System.Linq;
using DotNetNuke.Data;

namespace DotNetNukeOAuthServer.OAuth
{
    public class GrantController
    {
        /// <summary>
        /// Lifetime of an access token. OAuthServer also reports it to clients as expires_in in
        /// seconds: 24 * 3600 = 86400.
        /// </summary>
        public static readonly int AccessTokenExpiresInHours = 24;

        public static Grant Select(string accessToken)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Grant>();
                // Returns null when no grant holds the bearer token; OAuthServer then answers 403.
                return rep.Find("WHERE AccessToken = @0", accessToken).FirstOrDefault();
            }
        }

        public static void Insert(Grant grant)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Grant>();
                rep.Insert(grant);
            }
        }

        public static Grant Find(string clientID, string userID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Grant>();
                return rep.Find("WHERE ClientID = @0 AND UserID = @1", clientID, userID).FirstOrDefault();
            }
        }

        public static Grant FindByRefreshToken(string clientID, string refreshToken)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Grant>();
                // The lookup uses the client as well as the token, so a refresh token only works
                // for the client it was issued to.
                return rep.Find("WHERE ClientID = @0 AND RefreshToken = @1", clientID, refreshToken).FirstOrDefault();
            }
        }

        public static void Delete(Grant grant)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Grant>();
                rep.Delete(grant);
            }
        }

        public static Grant GrantFromRequest(GrantRequest request)
        {
            // Copies client, user, scopes and tokens from the request. Both tokens are new GUIDs
            // with the hyphens removed, giving 32 hexadecimal characters each. The expiry is local
            // time now plus 24 hours.
            return new Grant
            {
                ClientID = request.ClientID,
                UserID = request.UserID,
                ScopesCSV = request.ScopesCSV,
                TokensCSV = request.TokensCSV,
                AccessToken = Guid.NewGuid().ToString().Replace("-", ""),
                AccessTokenExpires = DateTime.Now.AddHours(AccessTokenExpiresInHours),
                RefreshToken = Guid.NewGuid().ToString().Replace("-", "")
            };
        }
    }
}
