<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBNewFillerColumn" %>
<html>
<head runat="server"><title>Filler Column</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<table><tr><td>Caption</td><td><asp:TextBox ID="txtFilterCaption" runat="server" /></td></tr>
<tr><td>Value</td><td><asp:TextBox ID="txtFilterValue" runat="server" /></td></tr></table>
<asp:Button ID="btnAddFiller" runat="server" Text="Add" OnClick="btnAddFiller_Click" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
