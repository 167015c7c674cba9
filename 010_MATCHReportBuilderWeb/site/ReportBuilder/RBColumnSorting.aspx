<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBColumnSorting" %>
<html>
<head runat="server"><title>Sorting</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<p>Sort order (double-click a row to change its direction)</p>
<asp:Table ID="tbColumnSort" runat="server" GridLines="Both" />
<asp:DropDownList ID="ddColumns" runat="server" />
<asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" OnClientClick="addListRow('tbColumnSort', true);return false;" />
<button type="button" onclick="removeListRow('tbColumnSort')">Remove last</button><br />
<button type="button" onclick="applySorting()">OK</button>
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
