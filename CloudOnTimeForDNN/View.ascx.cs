/*
 * Renders one module instance according to its stored Mode setting. In AuthenticationEndpoint mode
 * it hands the current request to the OAuth server and then clears expired grants. In
 * DataPresentation mode it points the content frame at the parent app's URI, and in DataLink mode
 * it renders a link to that URI. GetApp finds the parent app by its tab module ID, and BuildUri
 * adds the start page and the navigation flag to the app's redirect URI. When configuration is
 * missing, a message is shown in the warning element instead.
 */
using System;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules.Actions;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common.Utilities;
using System.ComponentModel;
using System.Collections.Generic;

namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	/// <summary>
	/// The View class displays the content
	/// </summary>
	public partial class View : CloudOnTimeForDNNModuleBase, IActionable
	{
        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
			// A missing or non-string Mode yields null and falls to the default branch, which
			// shows setup instructions.
			string mode = this.Settings["Mode"] as string;
            var apps = POCO.ConnectorApp.GetApps();
			switch (mode)
			{
				case "AuthenticationEndpoint":
					if (this.Settings.Contains("ClientID") && !string.IsNullOrEmpty((string)this.Settings["ClientID"]))
					{
						new DotNetNukeOAuthServer.OAuth.OAuthServer(
							Context
							, new DotNetNukeOAuthServer.OAuth.DotNetNukeProvider(this)
						).HandleRequest();
                        // Expired grants and requests are cleared after every request this
                        // endpoint handles.
                        Data.DataProvider.Instance().ClearExpiredGrants();
					}
					else
						warning.InnerText = "Please define your app connection under the settings of this module.";
					break;
				case "DataPresentation":
                    // The parent app must exist among the connector apps and have a redirect URI;
                    // otherwise a message asks the user to select one.
                    var app = GetApp(apps);
                    if(app != null && !string.IsNullOrEmpty(app.RedirectUri))
					{
						this.contentFrame.Visible = true;
						this.contentFrame.Attributes["src"] = BuildUri(app);
						// The height comes from PageHeight, which defaults to 480px.
						this.contentFrame.Style[System.Web.UI.HtmlTextWriterStyle.Height] = this.PageHeight;
					}
					else
						warning.InnerText = "Please select an app under the settings of this module.";
					break;
				case "DataLink":
                    var linkedApp = GetApp(apps);
                    if (linkedApp != null && !string.IsNullOrEmpty(linkedApp.RedirectUri))
					{
						try
						{
							this.contentLink.Visible = true;
							this.contentLink.HRef = BuildUri(linkedApp);
							this.contentLinkText.Text = (string)this.Settings["LinkText"];
						}
						catch (NullReferenceException exc)
						{
							// A null reference while filling the link puts the exception message
							// and stack trace into the warning text.
							warning.InnerText = exc.Message + exc.StackTrace;
						}
					}
					else
						warning.InnerText = "Please select an app under the settings of this module.";
					break;
				default:
                    warning.InnerHtml = "<p>Please configure settings of <b>Cloud On Time for DotNetNuke</b> module by editing the page, hovering over the gear icon in the top right corner, and pressing \"Settings\".</p><p><a target=\"_blank\" href=\"https://videos.example/playlist\">Watch</a> tutorials explaining the configuration process and database application development for DotNetNuke.</p>";
					break;
			}
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }
		#endregion

        public POCO.ConnectorApp GetApp(List<POCO.ConnectorApp> apps)
        {
            if (this.Settings.Contains("ParentModule"))
            {
                string parentModuleSetting = (string)this.Settings["ParentModule"];
                if (!string.IsNullOrEmpty(parentModuleSetting))
                {
                    // Convert.ToInt32 throws on a non-numeric setting, and an ID that matches no
                    // app makes Find return null.
                    var parentModuleId = Convert.ToInt32(parentModuleSetting);
                    return apps.Find(a => a.TabModuleId == parentModuleId);
                }
             }
             return null;
        }

        public string BuildUri(POCO.ConnectorApp app)
        {
            // Example: redirect URI R with Page "home" and ShowNavigation "false" gives
            // R?start=home&showNavigation=false; with no Page it gives R?showNavigation=false.
            string uri = app.RedirectUri;
            string prefix = "?";
            if (this.Settings["Page"] is string)
            {
                uri += "?start=" + (string)this.Settings["Page"];
                prefix = "&";
            }
            string showNavigationString = this.Settings["ShowNavigation"] as string;
            // Only "false" adds the flag; "true" or a missing value leaves the URI unchanged.
            if (showNavigationString != null)
                if (showNavigationString == "false")
                    uri += prefix + "showNavigation=" + showNavigationString;
            return uri;
        }

        [
            Bindable(true)
        ]
        public string PageHeight
        {
            get
            {
                string height;
                // Example: "600" is numeric and becomes "600px", while "50%" is passed through as
                // is; with no setting the height is "480px".
                if ((height = Settings["Height"] as string) != null)
                {
                    int value;
                    if (Int32.TryParse(height, out value))
                        return height + "px";
                    else
                        return height;
                }
                else
                    return "480px";
            }
        }

		#region Optional Interfaces

        /// <summary>
        /// Returns a new, empty collection, so the module adds no actions to its menu.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                return new ModuleActionCollection();
            }
        }
		#endregion
    }
}
