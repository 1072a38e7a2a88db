/*
 * Persisted access grant in OAuthGrants, holding which client and user it belongs to, the scopes
 * and token names granted, the access token with its expiry, and the refresh token. GrantID is
 * generated by the database on insert.
 */
using System;
using System.Web.Caching;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace DotNetNukeOAuthServer.OAuth
{
    [TableName("OAuthGrants")]
    [PrimaryKey("GrantID", AutoIncrement = true)]
    [Cacheable("OAuthGrants", CacheItemPriority.Normal, CacheTimeOut = 30)]
    public class Grant
    {
        public int GrantID { get; set; }

        public string ClientID { get; set; }

        public string UserID { get; set; }

        [ColumnName("Scopes")]
        public string ScopesCSV { get; set; }

        [IgnoreColumn]
        public string[] Scopes
        {
            get
            {
                // Splits the same way as App: commas and spaces are both separators and empty
                // entries are kept. Null or empty text gives an empty array.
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

        public string AccessToken { get; set; }

        /// <summary>
        /// OAuthServer compares this against DateTime.Now, so it holds local server time.
        /// </summary>
        public DateTime AccessTokenExpires { get; set; }

        public string RefreshToken { get; set; }
    }
}
