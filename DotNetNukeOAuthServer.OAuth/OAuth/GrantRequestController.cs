/*
 * Stores, finds and removes authorization code records through DotNetNuke's DataContext. Create
 * builds new records in memory only; OAuthServer calls Insert after it. The methods are virtual so
 * a host provider can substitute its own storage.
 */
using System;
using System.Linq;
using DotNetNuke.Data;

namespace DotNetNukeOAuthServer.OAuth
{
    public class GrantRequestController
    {
        /// <summary>
        /// Codes expire five minutes after Create, and HandleAccessTokenRequest rejects them after
        /// that.
        /// </summary>
        static readonly int ExpiresInMinutes = 5;

        public virtual GrantRequest Select(string clientID, string code)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<GrantRequest>();
                // A code is matched together with its client, so a code issued to one client
                // cannot be redeemed by another.
                return rep.Find("WHERE ClientID = @0 AND AuthorizationCode = @1", clientID, code).FirstOrDefault();
            }
        }

        public virtual void Insert(GrantRequest request)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<GrantRequest>();
                rep.Insert(request);
            }
        }

        public virtual void Delete(GrantRequest request)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<GrantRequest>();
                rep.Delete(request);
            }
        }

        public virtual GrantRequest Create(string clientID, string userID, string scopes, string tokens)
        {
            // The authorization code is a GUID without hyphens, 32 hexadecimal characters, and it
            // expires in local time five minutes from now.
            return new GrantRequest
            {
                ClientID = clientID,
                UserID = userID,
                ScopesCSV = scopes,
                TokensCSV = tokens,
                Expires = DateTime.Now.AddMinutes(ExpiresInMinutes),
                AuthorizationCode = Guid.NewGuid().ToString().Replace("-", "")
            };
        }
    }
}
