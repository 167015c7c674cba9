<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBColumnGrouping" %>
<html>
<head runat="server"><title>Grouping</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<p>Grouping order</p>
<asp:Table ID="tbGroupColumns" runat="server" GridLines="Both" />
<asp:DropDownList ID="ddColumns" runat="server" />
<button type="button" onclick="addListRow('tbGroupColumns', false)">Add</button>
<button type="button" onclick="removeListRow('tbGroupColumns')">Remove last</button><br />
<button type="button" onclick="applyGrouping()">OK</button>
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
