<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.Pages.RBPrintReport" %>
<html>
<head runat="server"><title>Print</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body onload="window.print()"><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<table style="width:100%"><tr><td><asp:Label ID="lblManagerName" runat="server" Font-Bold="true" /><asp:Label ID="lblManagerAdd" runat="server" /></td>
<td style="text-align:right;vertical-align:top"><img src="../DependentFiles/IMAGES/CompLogo.gif" alt="" /></td></tr></table>
<h3><asp:Label ID="lblReportCaption" runat="server" /></h3>
<div><asp:Label ID="lblFilterCriteria" runat="server" /></div>
<rb:ReportViewer ID="rptViewer" runat="server" PrintMode="true" PageSize="0" />
</form></body></html>
