namespace VelsaLia.Modules.CloudOnTimeForDNN
{
	public partial class View
	{
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl warning;
		protected global::System.Web.UI.HtmlControls.HtmlContainerControl contentFrame;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor contentLink;
		protected global::System.Web.UI.WebControls.Literal contentLinkText;
	}
}
