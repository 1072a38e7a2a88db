/*
 * Maps one registered OAuth client to the OAuthApps table through the DotNetNuke data layer. The
 * row is keyed by a ClientID the caller supplies and is cached under "OAuthApps". Scopes and
 * tokens are stored as delimited text; the read-only array properties split that text on demand
 * and are not mapped as columns.
 */
using System;
using System.Web.Caching;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace DotNetNukeOAuthServer.OAuth
{
    [TableName("OAuthApps")]
    [PrimaryKey("ClientID", AutoIncrement = false)]
    [Cacheable("OAuthApps", CacheItemPriority.Normal, CacheTimeOut = 30)]
    public class App
    {
        public string ClientID { get; set; }

        public string ClientSecret { get; set; }

        public string RedirectUri { get; set; }

        [ColumnName("AllowedScopes")]
        public string AllowedScopesCSV { get; set; }

        [IgnoreColumn]
        public string[] AllowedScopes
        {
            get
            {
                // Commas and spaces are both separators and empty entries are kept, so "profile,
                // email" yields "profile", "" and "email". Null or empty text gives an empty
                // array, never null.
                if (!string.IsNullOrEmpty(AllowedScopesCSV))
                    return AllowedScopesCSV.Split(',', ' ');
                return new string[0];
            }
        }

        [ColumnName("AllowedTokens")]
        public string AllowedTokensCSV { get; set; }

        [IgnoreColumn]
        public string[] AllowedTokens
        {
            get
            {
                if (!string.IsNullOrEmpty(AllowedTokensCSV))
                    return AllowedTokensCSV.Split(',', ' ');
                return new string[0];
            }
        }
    }
}
