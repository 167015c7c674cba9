<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.RBXLSExport" %>
<html>
<head runat="server"><title>Export to Excel</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<asp:CheckBox ID="cbShowReportHeader" runat="server" Text="Report header" Checked="true" /><br />
<asp:CheckBox ID="cbShowGroupedRowHeader" runat="server" Text="Grouped row headers" Checked="true" /><br />
<asp:CheckBox ID="cbShowReportFooter" runat="server" Text="Report footer" Checked="true" /><br />
<asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" />
<button type="button" onclick="window.close()">Close</button>
</form></body></html>
