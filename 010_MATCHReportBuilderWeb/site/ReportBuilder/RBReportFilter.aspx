<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.ReportFilter" %>
<html>
<head runat="server"><title>Report Filter</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<h3>Filters of <asp:Label ID="lblReportCaption" runat="server" /></h3>
<asp:CheckBox ID="cbInternal" runat="server" Text="Group in the database (SQL grouping)" onclick="cbInternal_Checked(document.getElementById('cbInternal'))" />
<asp:Table ID="tbFilterHead" runat="server" CellSpacing="0">
<asp:TableHeaderRow>
<asp:TableHeaderCell ID="thBaseView" runat="server" Width="130px">Base view</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thColumn" runat="server" Width="130px">Column</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thFilter" runat="server" Width="50px">Filter</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thFilterValue" runat="server" Width="300px">Filter value</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thSave" runat="server" Width="50px">Save</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thShow" runat="server" Width="50px">Show</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thGrouped" runat="server" Width="60px">Group</asp:TableHeaderCell>
<asp:TableHeaderCell ID="thAggregate" runat="server" Width="80px">Aggregate</asp:TableHeaderCell>
</asp:TableHeaderRow>
</asp:Table>
<div id="divFiltersContainer" runat="server" style="overflow:auto">
<asp:Table ID="tbFilter" runat="server" CellSpacing="0" />
</div>
<asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
<asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" OnClientClick="window.close();return false;" />
</form></body></html>
