/*
 * Abstract data-access base that hands out one lazily created SqlDataProvider and opens SQL
 * connections from the DNN "data" provider configuration. Instance loads the concrete type by name
 * on its first call and reuses it afterwards. GetConnection works out a connection string and
 * returns a connection that is already open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using Microsoft.ApplicationBlocks.Data;
using System.Configuration;

namespace VelsaLia.Modules.CloudOnTimeForDNN.Data
{
    public abstract class DataProvider
    {
        private static DataProvider provider;

        public abstract void ClearExpiredGrants();

        // return the provider
        public static DataProvider Instance()
        {
            // The provider is created only on the first call, and later calls return the same
            // static instance.
            if (provider == null)
            {
                // Both flags are true, so the type lookup ignores case and throws if the type
                // cannot be loaded.
                Type providerType = Type.GetType("VelsaLia.Modules.CloudOnTimeForDNN.Data.SqlDataProvider,CloudOnTimeForDNN", true, true);
                provider = (DataProvider)Activator.CreateInstance(providerType);

                DataCache.SetCache(providerType.FullName, provider);
            } //if
            return provider;
        }
        public static IDbConnection GetConnection()
        {
            var providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
            var provider = (Provider)providerConfiguration.Providers[providerConfiguration.DefaultProvider];
            string connStr;
            // An app setting named by connectionStringName wins only when both the attribute and
            // that setting are non-empty. Otherwise the provider's own connectionString attribute
            // is used.
            if (!String.IsNullOrEmpty(provider.Attributes["connectionStringName"]) && !String.IsNullOrEmpty(ConfigurationManager.AppSettings[provider.Attributes["connectionStringName"]]))
                connStr = ConfigurationManager.AppSettings[provider.Attributes["connectionStringName"]];
            else
                connStr = provider.Attributes["connectionString"];

            var sqlConnection = new SqlConnection();
            sqlConnection.ConnectionString = connStr;
            // The connection is returned open, so the caller owns it and must close or dispose it.
            sqlConnection.Open();
            return sqlConnection;
        }

        public abstract IDataReader GetAllModuleSettings();
    }
}
