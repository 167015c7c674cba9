<%@ Page Language="C#" AutoEventWireup="true" Inherits="ReportBuilder_RBContainer" %>
<html>
<head runat="server"><title>Report Builder</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<iframe src="ReportManager.aspx" style="width:100%;height:95vh;border:0"></iframe>
</form></body></html>
