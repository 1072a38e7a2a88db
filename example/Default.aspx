<%-- Stand-in for DNN's page, Default.aspx?tabid=N: the module on page N, View.ascx, or with ctl=Settings its
     Settings.ascx, loaded on first load and saved by the Update button. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="DotNetNuke.Common" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Tabs" %>
<%@ Import Namespace="Npgsql" %>
<script runat="server">
    PortalModuleBase module;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        update.Visible = Request.QueryString["ctl"] == "Settings";
        module = (PortalModuleBase)LoadControl("~/DesktopModules/CloudOnTimeForDNN/" + (update.Visible ? "Settings.ascx" : "View.ascx"));
        module.ID = "module";
        using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["SiteSqlServer"].ConnectionString))
        {
            connection.Open();
            var command = new NpgsqlCommand("SELECT TabModuleID FROM TabModules WHERE TabID = @tab", connection);
            command.Parameters.AddWithValue("tab", TabController.CurrentPage.TabID);
            module.TabModuleId = (int)command.ExecuteScalar();
        }
        pane.Controls.Add(module);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (update.Visible && !IsPostBack)
            ((ModuleSettingsBase)module).LoadSettings();
    }

    protected void Update_Click(object sender, EventArgs e)
    {
        ((ModuleSettingsBase)module).UpdateSettings();
        Response.Redirect(Globals.NavigateURL(TabController.CurrentPage.TabID, string.Empty));
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Security Demo</title></head>
<body>
<form runat="server">
<asp:PlaceHolder ID="pane" runat="server" />
<asp:Button ID="update" runat="server" Text="Update" OnClick="Update_Click" />
</form>
</body>
</html>
