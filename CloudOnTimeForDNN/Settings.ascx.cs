/*
 * Settings editor that reads and writes the tab-module settings of one module instance.
 * LoadSettings fills the form only on the first request: it picks a mode, lists the other
 * connector apps as possible parents, and loads the fields for the stored mode. It then fills in a
 * random client secret and an unused client ID wherever these are blank. UpdateSettings saves the
 * mode and then only the keys that belong to that mode, so values saved for other modes stay in
 * storage. Both methods pass any exception to the DNN module exception handler.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System;
using System.Web.UI.WebControls;

namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	/// <summary>
	/// The Settings class is used to manage the Content Editable by a 
	/// module administrator.
	/// </summary>
	/// -----------------------------------------------------------------------------
	public partial class Settings : CloudOnTimeForDNNModuleSettingsBase
	{

		#region Base Method Implementations

		/// -----------------------------------------------------------------------------
		/// <summary>
		/// LoadSettings loads the settings from the Database and displays them
		/// </summary>
		/// -----------------------------------------------------------------------------
		public override void LoadSettings()
		{
			try
			{
				// Fields are filled only on the first request; on postbacks the controls keep what
				// the user entered.
				if (!Page.IsPostBack)
				{
                    var apps = POCO.ConnectorApp.GetApps();
					// With no stored mode, the default is DataPresentation when at least one
					// connector app exists, and AuthenticationEndpoint otherwise.
					string mode = TabModuleSettings["Mode"] as string;
					if (!string.IsNullOrEmpty(mode))
						ddlMode.SelectedValue = mode;
					else if (apps.Count > 0)
						ddlMode.SelectedValue = CloudOnTimeForDNNModuleBase.ModuleMode.DataPresentation.ToString();
					else
						ddlMode.SelectedValue = CloudOnTimeForDNNModuleBase.ModuleMode.AuthenticationEndpoint.ToString();

					// Lists every app except this module's own. Each is labeled with its redirect
					// URI cut just before "/appservices", so a URI ending in
					// "/appservices/saas/dnn" is shown without that tail.
					foreach (POCO.ConnectorApp app in apps)
						if(app.TabModuleId != this.TabModuleId)
							this.ddlParentModule.Items.Add(new System.Web.UI.WebControls.ListItem(string.Format("{0} ({1})", app.Name, app.RedirectUri.Substring(0, app.RedirectUri.IndexOf("/appservices"))), app.TabModuleId.ToString()));

					// The switch uses the stored mode, not the default chosen above, so with no
					// stored mode no fields are loaded and only the generated values below apply.
					switch (mode)
					{
						case "AuthenticationEndpoint":
							txtClientID.Text = (string)TabModuleSettings["ClientID"];
							txtClientSecret.Text = (string)TabModuleSettings["ClientSecret"];
							string redirectUri = (string)TabModuleSettings["RedirectUri"];
							// Shows only the base part of the stored URI. UpdateSettings adds
							// "/appservices/saas/dnn" back when the entered value lacks
							// "/appservices".
							int suffix = redirectUri.IndexOf("/appservices");
							if (suffix != -1)
								redirectUri = redirectUri.Substring(0, suffix);
							txtRedirectUri.Text = redirectUri;
							txtAllowedScopes.Text = (string)TabModuleSettings["AllowedScopes"];
							txtAllowedTokens.Text = (string)TabModuleSettings["AllowedTokens"];
							break;
						case "DataPresentation":
							this.ddlParentModule.SelectedValue = (string)TabModuleSettings["ParentModule"];
							this.txtPage.Text = (string)TabModuleSettings["Page"];
							this.txtHeight.Text = (string)TabModuleSettings["Height"];
							// UpdateSettings stores the lowercase string "true" or "false", so any
							// other value leaves the box unchecked.
							this.chkShowNavigation.Checked = (string)TabModuleSettings["ShowNavigation"] == "true";
							break;
						case "DataLink":
							this.ddlParentModule.SelectedValue = (string)TabModuleSettings["ParentModule"];
							this.txtPage.Text = (string)TabModuleSettings["Page"];
							this.txtLinkIcon.Text = (string)TabModuleSettings["ImageUrl"];
							this.txtLinkText.Text = (string)TabModuleSettings["LinkText"];
							break;
						default:
							break;
					}

					// A blank secret gets a new GUID written as 32 hex digits without dashes. It
					// is stored only when settings are saved in AuthenticationEndpoint mode.
					if (string.IsNullOrEmpty(txtClientSecret.Text))
						txtClientSecret.Text = System.Guid.NewGuid().ToString().Replace("-", "");

					if (string.IsNullOrEmpty(txtClientID.Text))
					{
						string appName = "app";
						int number = 1;
						// Picks the first unused name of the form appN: with apps named app1 and
						// app2, the loop stops at 3 and proposes app3.
						while (apps.Exists(a=>a.Name == (appName + number)))
							number++;
						txtClientID.Text = appName + number;
					}
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// -----------------------------------------------------------------------------
		/// <summary>
		/// UpdateSettings saves the modified settings to the Database
		/// </summary>
		/// -----------------------------------------------------------------------------
		public override void UpdateSettings()
		{
			try
			{
				var moduleController = new ModuleController();
				var mode = ddlMode.SelectedValue;
				// The mode is saved first, so it is stored even when it matches none of the cases
				// below.
				moduleController.UpdateTabModuleSetting(TabModuleId, "Mode", mode);
				switch (mode)
				{
					case "AuthenticationEndpoint":
						moduleController.UpdateTabModuleSetting(TabModuleId, "ClientID", txtClientID.Text);
						moduleController.UpdateTabModuleSetting(TabModuleId, "ClientSecret", txtClientSecret.Text);
						var redirectUri = txtRedirectUri.Text;
						// A base such as ".../dnn" is stored as ".../dnn/appservices/saas/dnn"; a
						// value that already contains "/appservices" is kept as entered.
						if (redirectUri.IndexOf("/appservices") == -1)
							redirectUri = redirectUri + "/appservices/saas/dnn";
						moduleController.UpdateTabModuleSetting(TabModuleId, "RedirectUri", redirectUri);
						moduleController.UpdateTabModuleSetting(TabModuleId, "AllowedScopes", txtAllowedScopes.Text);
						moduleController.UpdateTabModuleSetting(TabModuleId, "AllowedTokens", txtAllowedTokens.Text);
						break;
					case "DataPresentation":
						moduleController.UpdateTabModuleSetting(TabModuleId, "ParentModule", this.ddlParentModule.SelectedValue);
						moduleController.UpdateTabModuleSetting(TabModuleId, "Page", this.txtPage.Text);
						moduleController.UpdateTabModuleSetting(TabModuleId, "Height", this.txtHeight.Text);
						// Boolean.ToString gives "True" or "False", and lowering it matches the
						// "true" check in LoadSettings and the "false" check in View.BuildUri.
						moduleController.UpdateTabModuleSetting(TabModuleId, "ShowNavigation", this.chkShowNavigation.Checked.ToString().ToLower());
						break;
					case "DataLink":
						moduleController.UpdateTabModuleSetting(TabModuleId, "ParentModule", this.ddlParentModule.SelectedValue);
						moduleController.UpdateTabModuleSetting(TabModuleId, "Page", this.txtPage.Text);
						moduleController.UpdateTabModuleSetting(TabModuleId, "ImageUrl", this.txtLinkIcon.Text);
						moduleController.UpdateTabModuleSetting(TabModuleId, "LinkText", this.txtLinkText.Text);
						break;
					default:
						break;
				}
			}
			catch (Exception exc)
			{
				// Save failures go through the same module load exception handler that
				// LoadSettings uses.
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}
		#endregion
	}
}
