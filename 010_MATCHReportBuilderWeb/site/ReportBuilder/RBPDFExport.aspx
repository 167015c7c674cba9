<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.RBPDFExport" %>
<html>
<head runat="server"><title>Export to PDF</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<p>Export the report to PDF.</p>
<asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" />
<button type="button" onclick="window.close()">Close</button>
</form></body></html>
