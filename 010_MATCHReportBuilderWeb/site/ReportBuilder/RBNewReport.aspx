<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBNewReport" %>
<html>
<head runat="server"><title>New Report</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<h3>New report</h3>
<table>
<tr><td>Caption</td><td><asp:TextBox ID="txtReportCaption" runat="server" Width="250px" /></td></tr>
<tr><td>Type</td><td><asp:RadioButton ID="radBtnReport" runat="server" GroupName="ReportType" Text="Report" />
<asp:RadioButton ID="radBtnBaseView" runat="server" GroupName="ReportType" Text="Base view" /></td></tr>
<tr><td>Category</td><td><asp:DropDownList ID="ddlReportCategory" runat="server" /></td></tr>
</table>
<asp:HiddenField ID="hdnBaseViewName" runat="server" /><asp:HiddenField ID="hdnBaseViewId" runat="server" />
<asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
