<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBViewSelect" %>
<html>
<head runat="server"><title>Select Base Views</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<h3>Base views of <asp:Label ID="lblReportCaption" runat="server" /></h3>
<table><tr>
<td style="vertical-align:top"><asp:TreeView ID="tvViews" runat="server" OnSelectedNodeChanged="tvViews_SelectedNodeChanged" ExpandDepth="1" /></td>
<td style="vertical-align:middle"><asp:Button ID="btnadd" runat="server" Text="Add &gt;" OnClick="btnadd_Click" Enabled="false" /><br />
<asp:Button ID="btnRemove" runat="server" Text="&lt; Remove" OnClick="btnRemove_Click" Enabled="false" /></td>
<td style="vertical-align:top"><asp:ListBox ID="lstSelectedViews" runat="server" Width="220px" Rows="12" /></td>
</tr></table>
<asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
