using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Exceptions;
using Microsoft.ApplicationBlocks.Data;


namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	// base class for views and controls
	public class CloudOnTimeForDNNModuleBase : PortalModuleBase
	{
        public static readonly string ConnectorModuleName = "CloudOnTimeForDNN";

        /// <summary>
        /// Member names are saved as the "Mode" setting through ToString() and matched as literal
        /// strings in Settings and View. Renaming a member changes the stored value and breaks
        /// those switch cases.
        /// </summary>
        public enum ModuleMode { AuthenticationEndpoint, DataPresentation, DataLink }
	}
}

namespace VelsaLia.Modules.CloudOnTimeForDNN.POCO
{
    public class ConnectorApp
    {
        public int TabModuleId { get; set; }

        public string Name { get; set; }

        public string RedirectUri { get; set; }

        public SortedDictionary<string, string> Settings { get; internal set; }

        /// <summary>
        /// Returns only tab modules whose Mode is AuthenticationEndpoint and that have both a
        /// ClientID and a RedirectUri setting. Name holds the ClientID. Modules missing either
        /// setting are skipped without notice.
        /// </summary>
        public static List<ConnectorApp> GetApps()
        {
            var apps = new List<ConnectorApp>();
            var connectors = ConnectorInfo.GetConnectors();
            foreach (var connector in connectors)
            {
                string value;
                if(connector.Settings.TryGetValue("Mode", out value))
                    if (value == CloudOnTimeForDNNModuleBase.ModuleMode.AuthenticationEndpoint.ToString())
                    {
                        string name;
                        string redirectUri;
                        if(
                            connector.Settings.TryGetValue("ClientID", out name)
                            && connector.Settings.TryGetValue("RedirectUri", out redirectUri)
                        )
                            apps.Add(
                                new ConnectorApp()
                                {
                                    TabModuleId = connector.TabModuleId
                                    , Name = name
                                    , RedirectUri = redirectUri
                                    , Settings = connector.Settings
                                }
                            );
                    }
            }
            return apps;
        }
    }

    public class ConnectorInfo
    {
        public ConnectorInfo(int id)
        {
            TabModuleId = id;
            Settings = new SortedDictionary<string, string>();
        }

        public int TabModuleId;
        public SortedDictionary<string, string> Settings;

        /// <summary>
        /// Builds one entry per TabModuleId by starting a new one whenever the id differs from the
        /// previous row. Rows must therefore arrive grouped by TabModuleId, or one module yields
        /// several entries.
        /// </summary>
        public static List<ConnectorInfo> GetConnectors()
        {
            var modules = new List<ConnectorInfo>();
            ConnectorInfo current = null;
            using (var reader = Data.DataProvider.Instance().GetAllModuleSettings())
            {
                while (reader.Read())
                {
                    var id = (int)reader["TabModuleId"];
                    if(current == null || current.TabModuleId != id)
                    {
                        current = new ConnectorInfo(id);
                        modules.Add(current);
                    }

                    // Both columns must hold strings, because the casts throw on DBNull. A
                    // repeated setting name keeps the last value read.
                    current.Settings[(string)reader["SettingName"]] = (string)reader["SettingValue"];
                } //while
            }
            return modules;
        }
    }
}
