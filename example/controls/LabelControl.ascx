<%-- Stand-in for DNN's label control: the label of a settings field. --%>
<%@ Control Language="C#" %>
<script runat="server">public string Text { get; set; }</script>
<label><%= HttpUtility.HtmlEncode(Text) %></label>
