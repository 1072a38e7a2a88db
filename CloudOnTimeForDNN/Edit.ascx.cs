/*
 * Edit control of the module, built on the shared module base; its Page_Load handler is empty, so
 * it adds no behavior beyond that base.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DotNetNuke;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;

namespace VelsaLia.Modules.CloudOnTimeForDNN
{ 
	public class Edit : CloudOnTimeForDNNModuleBase
	{
		#region Event Handlers

		protected void Page_Load(object sender, EventArgs e)
		{
        }
		#endregion

    }
}
