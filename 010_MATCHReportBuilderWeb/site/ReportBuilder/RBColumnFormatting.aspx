<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBColumnFormatting" %>
<html>
<head runat="server"><title>Column Formatting</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>Caption</td><td><asp:TextBox ID="txtColCaption" runat="server" ReadOnly="true" /></td></tr>
<tr><td>Width</td><td><asp:TextBox ID="txtColWidth" runat="server" /></td></tr>
<tr><td>Position</td><td><asp:ListBox ID="lbColPositionIndex" runat="server" Rows="4" /></td></tr>
<tr><td>Alignment</td><td><asp:DropDownList ID="cbColAlign" runat="server"><asp:ListItem>Near</asp:ListItem><asp:ListItem>Center</asp:ListItem><asp:ListItem>Far</asp:ListItem><asp:ListItem>General</asp:ListItem></asp:DropDownList></td></tr>
<tr><td>Format</td><td><asp:TextBox ID="txtColFormat" runat="server" /></td></tr>
<tr><td>Grouping interval</td><td><asp:DropDownList ID="cbColGroupingInterval" runat="server" /></td></tr>
<tr><td>Rounding</td><td><asp:DropDownList ID="cbColRoundingType" runat="server" Enabled="false"><asp:ListItem>Round</asp:ListItem><asp:ListItem>Truncate</asp:ListItem><asp:ListItem>None</asp:ListItem></asp:DropDownList>
up to <asp:ListBox ID="lbRoundingUpto" runat="server" Rows="1" Enabled="false"><asp:ListItem>0</asp:ListItem><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem></asp:ListBox></td></tr>
</table>
<asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOk_Click1" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
