<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.ReportManager" %>
<html>
<head runat="server"><title>Report Manager</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<div class="toolbar">
<button type="button" onclick="newReport()">New</button>
<button type="button" onclick="openReport()">Open</button>
<button type="button" onclick="renameReport()">Rename</button>
<button type="button" onclick="copyReport()">Copy</button>
<button type="button" onclick="deleteReport()">Delete</button>
<button type="button" onclick="reportProperties()">Properties</button>
<button type="button" onclick="saveOnDisk()">Save on disk</button>
<button type="button" onclick="baseViewRights('U')">User base view rights</button>
<button type="button" onclick="baseViewRights('G')">Group base view rights</button>
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" style="display:none" />
<asp:HiddenField ID="hdnReportId" runat="server" />
</div>
<table><tr><td id="tabCo" runat="server"></td></tr></table>
</form></body></html>
