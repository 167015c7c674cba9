<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBChangeColumnCaption" %>
<html>
<head runat="server"><title>Column Caption</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
Caption <asp:TextBox ID="txtColumnCaption" runat="server" Width="220px" />
<asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOk_Click" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
