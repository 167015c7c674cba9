<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBColumnSelect" %>
<html>
<head runat="server"><title>Select Columns</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<h3>Columns</h3>
<table><tr>
<td style="vertical-align:top"><div id="divColumnsTreeViewContainer" style="height:300px;width:250px;overflow:auto">
<asp:TreeView ID="tvColumns" runat="server" OnSelectedNodeChanged="tvColumns_SelectedNodeChanged" ExpandDepth="1" /></div></td>
<td style="vertical-align:middle"><asp:Button ID="btnadd" runat="server" Text="Add &gt;" OnClick="btnadd_Click" Enabled="false" /><br />
<asp:Button ID="btnAddAll" runat="server" Text="Add all &gt;&gt;" OnClick="btnAddAll_Click" /><br />
<asp:Button ID="btnRemove" runat="server" Text="&lt; Remove" OnClick="btnRemove_Click" Enabled="false" /><br />
<asp:Button ID="btnRemoveAll" runat="server" Text="&lt;&lt; Remove all" OnClick="btnRemoveAll_Click" Enabled="false" /></td>
<td style="vertical-align:top"><asp:ListBox ID="lstSelectedColumns" runat="server" Width="220px" Rows="16" /></td>
</tr></table>
<asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
<asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
