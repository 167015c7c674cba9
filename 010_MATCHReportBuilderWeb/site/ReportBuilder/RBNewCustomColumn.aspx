<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBNewCustomColumn" %>
<html>
<head runat="server"><title>Custom Column</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>Caption</td><td colspan="2"><asp:TextBox ID="txtColumnCaption" runat="server" Width="250px" /></td></tr>
<tr><td style="vertical-align:top">Columns<br /><asp:ListBox ID="lbColumns" runat="server" Rows="8" Width="180px" ondblclick="__doPostBack('lbColumns','ItemDblClicked')" /></td>
<td style="vertical-align:top">
<asp:Button ID="btnOpPlus" runat="server" Text="+" OnClick="btnOp_Click" /><asp:Button ID="btnOpMinus" runat="server" Text="-" OnClick="btnOp_Click" />
<asp:Button ID="btnOpMulitply" runat="server" Text="*" OnClick="btnOp_Click" /><asp:Button ID="btnOpDivide" runat="server" Text="/" OnClick="btnOp_Click" /><br />
<asp:Button ID="btnOpBrOpen" runat="server" Text="(" OnClick="btnOpBrOpen_Click" /><asp:Button ID="btnOpBrClose" runat="server" Text=")" OnClick="btnOpBrClose_Click" /><br />
<asp:Button ID="btnLOpEq" runat="server" Text="=" OnClick="btnLOp_Click" /><asp:Button ID="btnLOpGt" runat="server" Text="&gt;" OnClick="btnLOp_Click" />
<asp:Button ID="btnLOpLt" runat="server" Text="&lt;" OnClick="btnLOp_Click" /><asp:Button ID="btnLOpGtEq" runat="server" Text="&gt;=" OnClick="btnLOp_Click" />
<asp:Button ID="btnLOpLtEq" runat="server" Text="&lt;=" OnClick="btnLOp_Click" /><br />
<asp:Button ID="btnIf" runat="server" Text="IF" OnClick="btnIf_Click" /><br />
Constant <asp:TextBox ID="txtConstant" runat="server" Width="90px" /><asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" /><br />
<asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" /><asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" />
</td></tr>
<tr><td>Expression</td><td><asp:TextBox ID="txtColumnExpression" runat="server" TextMode="MultiLine" Rows="3" Width="300px" ReadOnly="true" /></td></tr>
</table>
<asp:TextBox ID="txtRealExpression" runat="server" style="display:none" />
<asp:Button ID="btnOk" runat="server" Text="Add Column" OnClick="btnOk_Click" />
<button type="button" onclick="window.close()">Cancel</button>
</form></body></html>
