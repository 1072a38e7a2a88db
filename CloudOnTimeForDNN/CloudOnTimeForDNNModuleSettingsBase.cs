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
using DotNetNuke.Common.Utilities;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Framework.Providers;
using System.Data.SqlClient;
using DotNetNuke.Common;


namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	// base class for settings
	public class CloudOnTimeForDNNModuleSettingsBase : ModuleSettingsBase
	{
	}
}
