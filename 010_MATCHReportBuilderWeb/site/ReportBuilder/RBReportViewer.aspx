<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.Pages.RBReportViewer" %>
<html>
<head runat="server"><title>Report Viewer</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<% ClientScript.GetPostBackEventReference(rptViewer, ""); /* __doPostBack for the viewer's commands */ %>
<div class="toolbar">
<button type="button" onclick="saveReport()">Save</button>
<button type="button" onclick="closeReport()">Close</button>
<button type="button" onclick="reportDialog('RBPrintReport.aspx')">Print</button>
Export:
<button type="button" onclick="exportReport('RBCSVExport.aspx')">CSV</button>
<button type="button" onclick="exportReport('RBHTMLExport.aspx')">HTML</button>
<button type="button" onclick="exportReport('RBPDFExport.aspx')">PDF</button>
<button type="button" onclick="exportReport('RBTextExport.aspx')">Text</button>
<button type="button" onclick="exportReport('RBXLSExport.aspx')">Excel</button>
| <button type="button" onclick="reportDialog('RBReportSettings.aspx')">Report settings</button>
<button type="button" onclick="commandDialog('RBColumnSorting.aspx')">Sorting</button>
<button type="button" onclick="commandDialog('RBColumnGrouping.aspx')">Grouping</button>
<button type="button" onclick="reportDialog('RBNewCustomColumn.aspx')">Custom column</button>
<button type="button" onclick="reportDialog('RBNewFillerColumn.aspx')">Filler column</button>
Borders: <select onchange="setBorders(this)"><option value="A">All</option><option value="H">Horizontal</option><option value="V">Vertical</option><option value="N">None</option></select>
<br />Column:
<button type="button" onclick="groupColumn()">Group</button>
<button type="button" onclick="ungroupColumn()">Ungroup</button>
<button type="button" onclick="sortColumn('A')">Sort up</button>
<button type="button" onclick="sortColumn('D')">Sort down</button>
<button type="button" onclick="moveColumn(-1)">Move left</button>
<button type="button" onclick="moveColumn(1)">Move right</button>
<button type="button" onclick="removeColumn()">Remove</button>
<button type="button" onclick="columnDialog('RBColumnFormatting.aspx')">Format</button>
<button type="button" onclick="columnDialog('RBChangeColumnCaption.aspx')">Caption</button>
<button type="button" onclick="columnDialog('RBNewCustomColumn.aspx', '&edit=true')">Edit custom</button>
Group aggregate: <select onchange="setAggregate(this)"><option>None</option><option>Sum</option><option>Count</option><option>Average</option><option>Maximum</option><option>Minimum</option></select>
Footer: <select onchange="setFooterAggregate(this)"><option>None</option><option>Sum</option><option>Count</option><option>Average</option><option>Maximum</option><option>Minimum</option></select>
</div>
<h3><asp:Label ID="lblReportCaption" runat="server" /></h3>
<div><asp:Label ID="lblFilterCriteria" runat="server" /></div>
<div id="waitDiv">Please wait...</div>
<rb:ReportViewer ID="rptViewer" runat="server" ShowFilterBar="true" PageSize="20" />
<div class="toolbar">Records: <asp:Label ID="lblRecordsCount" runat="server" />
| <button type="button" onclick="gotoPage(1)">|&lt;</button><button type="button" onclick="gotoPage('prev')">&lt;</button>
Page <asp:Label ID="lblFrom" runat="server" /> of <asp:Label ID="lblTo" runat="server" />
<button type="button" onclick="gotoPage('next')">&gt;</button><button type="button" onclick="gotoPage('last')">&gt;|</button>
Rows a page: <input id="txtPageSize" type="text" value="20" size="3" /></div>
</form></body></html>
