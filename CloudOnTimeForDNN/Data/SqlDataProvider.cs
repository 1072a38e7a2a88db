/*
 * SQL Server implementation of DataProvider that runs this module's stored procedures through
 * SqlHelper. The constructor reads the default "data" provider settings once. Every call then
 * builds the procedure name from the database owner, the object qualifier and the fixed module
 * prefix, each made to end with its separator.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using Microsoft.ApplicationBlocks.Data;

namespace VelsaLia.Modules.CloudOnTimeForDNN.Data
{
	public class SqlDataProvider : DataProvider
	{
		#region Private Members

		private const string ProviderType = "data";
		private const string ModuleQualifier = "CloudOnTimeForDNN_";

		private readonly string _connectionString;
		private readonly string _providerPath;
		private readonly string _objectQualifier;
		private readonly string _databaseOwner;
    private readonly ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);

		#endregion
		#region Constructors

		public SqlDataProvider()
		{
			// Read the configuration specific information for this provider
			var objProvider = (Provider)_providerConfiguration.Providers[_providerConfiguration.DefaultProvider];

			// Read the attributes for this provider
            //Get Connection string from web.config
            _connectionString = Config.GetConnectionString();

            // Falls back to the provider's connectionString attribute when
            // Config.GetConnectionString gives null or empty.
            if (String.IsNullOrEmpty(_connectionString))
            {
                // Use connection string specified in provider
                _connectionString = objProvider.Attributes["connectionString"];
            }
			

			_providerPath = objProvider.Attributes["providerPath"];
			_objectQualifier = objProvider.Attributes["objectQualifier"];

			// Appends the underscore only when it is missing, so "dnn" and "dnn_" both become
			// "dnn_"; an empty qualifier stays empty.
			if (!String.IsNullOrEmpty(_objectQualifier) && !_objectQualifier.EndsWith("_", StringComparison.Ordinal))
			{
				_objectQualifier += "_";
			}

			_databaseOwner = objProvider.Attributes["databaseOwner"];

			// Same rule with a dot, so "dbo" becomes "dbo." and an empty owner stays empty.
			if (!String.IsNullOrEmpty(_databaseOwner) && !_databaseOwner.EndsWith(".", StringComparison.Ordinal))
			{
				_databaseOwner += ".";
			}
		}
		#endregion
		#region Properties
		public string ConnectionString
		{
			get { return _connectionString; }
		}

		public string ProviderPath
		{
			get { return _providerPath; }
		}

		public string ObjectQualifier
		{
			get { return _objectQualifier; }
		}

		public string DatabaseOwner
		{
			get { return _databaseOwner; }
		}

		/// <summary>
		/// Example: owner "dbo." and qualifier "dnn_" give "dbo.dnn_CloudOnTimeForDNN_", so the
		/// settings query calls "dbo.dnn_CloudOnTimeForDNN_spGetAllModuleSettings".
		/// </summary>
		private string NamePrefix
		{
			get { return DatabaseOwner + ObjectQualifier + ModuleQualifier; }
		}
		#endregion

		#region Generic Helper Functions
		private static object GetNull(object field)
		{
			return Null.GetNull(field, DBNull.Value);
		}

		#endregion

		public override IDataReader GetAllModuleSettings()
		{
			// Passes the connector module name as the only procedure parameter; the caller must
			// dispose the returned reader.
			return SqlHelper.ExecuteReader(ConnectionString, NamePrefix + "spGetAllModuleSettings", CloudOnTimeForDNNModuleBase.ConnectorModuleName);
		}

		public override void ClearExpiredGrants()
		{
			// Runs the cleanup procedure with no parameters and discards the count of affected
			// rows.
			SqlHelper.ExecuteNonQuery(ConnectionString, NamePrefix + "spClearExpiredGrantsAndRequests");
		}
	}
}
