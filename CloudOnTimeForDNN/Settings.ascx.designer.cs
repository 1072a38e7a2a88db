namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	public partial class Settings
	{
		protected global::System.Web.UI.UserControl lblMode;
		protected global::System.Web.UI.WebControls.DropDownList ddlMode;
		protected global::System.Web.UI.UserControl lblClientID;
		protected global::System.Web.UI.WebControls.TextBox txtClientID;
		protected global::System.Web.UI.UserControl lblRedirectUri;
		protected global::System.Web.UI.WebControls.TextBox txtRedirectUri;
		protected global::System.Web.UI.UserControl lblParentModule;
		protected global::System.Web.UI.WebControls.DropDownList ddlParentModule;
		protected global::System.Web.UI.UserControl lblPage;
		protected global::System.Web.UI.WebControls.TextBox txtPage;
		protected global::System.Web.UI.UserControl lblClientSecret;
		protected global::System.Web.UI.WebControls.TextBox txtClientSecret;
		protected global::System.Web.UI.UserControl lblAllowedScopes;
		protected global::System.Web.UI.WebControls.TextBox txtAllowedScopes;
		protected global::System.Web.UI.UserControl lblAllowedTokens;
		protected global::System.Web.UI.WebControls.TextBox txtAllowedTokens;
		protected global::System.Web.UI.UserControl lblHeight;
		protected global::System.Web.UI.WebControls.TextBox txtHeight;
		protected global::System.Web.UI.UserControl lblShowNavigation;
		protected global::System.Web.UI.WebControls.CheckBox chkShowNavigation;
		protected global::System.Web.UI.UserControl lblLinkIcon;
		protected global::System.Web.UI.WebControls.TextBox txtLinkIcon;
		protected global::System.Web.UI.UserControl lblLinkText;
		protected global::System.Web.UI.WebControls.TextBox txtLinkText;
	}
}
