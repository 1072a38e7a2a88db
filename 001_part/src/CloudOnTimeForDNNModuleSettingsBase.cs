using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Urls;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Framework.Providers;
using DotNetNuke.UI.WebControls;
using System.Data.SqlClient;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common;
using DotNetNuke.Security.Roles;


namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	// base class for settings
	public class CloudOnTimeForDNNModuleSettingsBase : ModuleSettingsBase
	{
	}
}
