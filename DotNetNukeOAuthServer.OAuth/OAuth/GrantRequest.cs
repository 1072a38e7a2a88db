/*
 * Short-lived authorization code record in OAuthGrantRequests. It is created when a signed-in user
 * approves a client and consumed when the client exchanges the code for a grant. It carries the
 * same client, user, scope and token fields as Grant, with a code and its expiry in place of
 * tokens.
 */
using System;
using System.Web.Caching;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace DotNetNukeOAuthServer.OAuth
{
    [TableName("OAuthGrantRequests")]
    [PrimaryKey("GrantRequestID", AutoIncrement = true)]
    [Cacheable("OAuthGrantRequests", CacheItemPriority.Normal, CacheTimeOut = 5)]
    public class GrantRequest
    {
        public int GrantRequestID { get; set; }

        public string ClientID { get; set; }

        public string UserID { get; set; }

        [ColumnName("Scopes")]
        public string ScopesCSV { get; set; }

        [IgnoreColumn]
        public string[] Scopes
        {
            get
            {
                // Splits on commas and spaces and keeps empty entries. Null or empty text gives an
                // empty array.
                if (!string.IsNullOrEmpty(ScopesCSV))
                    return ScopesCSV.Split(',', ' ');
                return new string[0];
            }
        }

        [ColumnName("Tokens")]
        public string TokensCSV { get; set; }

        [IgnoreColumn]
        public string[] Tokens
        {
            get
            {
                if (!string.IsNullOrEmpty(TokensCSV))
                    return TokensCSV.Split(',', ' ');
                return new string[0];
            }
        }

        public string AuthorizationCode { get; set; }

        public DateTime Expires { get; set; }

        public string GetKey()
        {
            return GrantRequest.GetKey(ClientID, AuthorizationCode);
        }

        /// <summary>
        /// Concatenates with no separator, so client "app1" and code "abc" give "grantapp1abc".
        /// </summary>
        public static string GetKey(string clientID, string code)
        {
            return String.Format("grant{0}{1}", clientID, code);
        }
    }
}
