<%@ Control Language="C#" AutoEventWireup="true" Inherits="VelsaLia.Modules.CloudOnTimeForDNN.View" %>
<div id="warning" runat="server"></div>
<iframe id="contentFrame" runat="server" visible="false" width="100%"></iframe>
<a id="contentLink" runat="server" visible="false"><asp:Literal ID="contentLinkText" runat="server" /></a>
