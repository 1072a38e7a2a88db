<%@ Control Language="C#" AutoEventWireup="true" Inherits="VelsaLia.Modules.CloudOnTimeForDNN.Settings" %>
<%@ Register TagPrefix="dnn" TagName="Label" Src="~/controls/LabelControl.ascx" %>
<div><dnn:Label ID="lblMode" runat="server" Text="Mode" />
  <asp:DropDownList ID="ddlMode" runat="server">
    <asp:ListItem>AuthenticationEndpoint</asp:ListItem>
    <asp:ListItem>DataPresentation</asp:ListItem>
    <asp:ListItem>DataLink</asp:ListItem>
  </asp:DropDownList></div>
<div><dnn:Label ID="lblClientID" runat="server" Text="Client ID" /><asp:TextBox ID="txtClientID" runat="server" /></div>
<div><dnn:Label ID="lblRedirectUri" runat="server" Text="Redirect URI" /><asp:TextBox ID="txtRedirectUri" runat="server" /></div>
<div><dnn:Label ID="lblParentModule" runat="server" Text="Parent App" /><asp:DropDownList ID="ddlParentModule" runat="server" /></div>
<div><dnn:Label ID="lblPage" runat="server" Text="Page" /><asp:TextBox ID="txtPage" runat="server" /></div>
<div><dnn:Label ID="lblClientSecret" runat="server" Text="Client Secret" /><asp:TextBox ID="txtClientSecret" runat="server" /></div>
<div><dnn:Label ID="lblAllowedScopes" runat="server" Text="Allowed Scopes" /><asp:TextBox ID="txtAllowedScopes" runat="server" /></div>
<div><dnn:Label ID="lblAllowedTokens" runat="server" Text="Allowed Tokens" /><asp:TextBox ID="txtAllowedTokens" runat="server" /></div>
<div><dnn:Label ID="lblHeight" runat="server" Text="Height" /><asp:TextBox ID="txtHeight" runat="server" /></div>
<div><dnn:Label ID="lblShowNavigation" runat="server" Text="Show Navigation" /><asp:CheckBox ID="chkShowNavigation" runat="server" /></div>
<div><dnn:Label ID="lblLinkIcon" runat="server" Text="Link Icon" /><asp:TextBox ID="txtLinkIcon" runat="server" /></div>
<div><dnn:Label ID="lblLinkText" runat="server" Text="Link Text" /><asp:TextBox ID="txtLinkText" runat="server" /></div>
