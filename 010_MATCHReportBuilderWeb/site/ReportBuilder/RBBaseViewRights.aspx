<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBBaseViewRights" %>
<html>
<head runat="server"><title>Base View Rights</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<asp:UpdatePanel ID="updPanel1" runat="server" OnInit="updPanel1_Init"><ContentTemplate>
<asp:Table ID="tbMain" runat="server">
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell><asp:TextBox ID="txtEntityName" runat="server" ReadOnly="true" /></asp:TableCell></asp:TableRow>
</asp:Table>
<asp:TreeView ID="tvBaseViewRights" runat="server" ShowCheckBoxes="None" OnTreeNodeCheckChanged="tvBaseViewRights_TreeNodeCheckChanged" />
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
<asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" OnClientClick="window.close();return false;" />
</ContentTemplate></asp:UpdatePanel>
</form></body></html>
