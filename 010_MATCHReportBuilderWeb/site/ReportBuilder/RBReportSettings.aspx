<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.RBReportSettings" %>
<html>
<head runat="server"><title>Report Settings</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<script type="text/javascript" src="Scripts/jscolor.js"></script>
<table><tr><td style="vertical-align:top"><asp:ListBox ID="ListBox1" runat="server" Rows="8" AutoPostBack="true" OnSelectedIndexChanged="ListBox1_SelectedIndexChanged" /></td>
<td style="vertical-align:top"><table>
<tr><td>Font</td><td><asp:TextBox ID="txtFontName" runat="server" /></td></tr>
<tr><td>Size</td><td><asp:TextBox ID="txtFontSize" runat="server" Width="50px" /></td></tr>
<tr><td></td><td><asp:CheckBox ID="cbBold" runat="server" Text="Bold" /> <asp:CheckBox ID="cbItalic" runat="server" Text="Italic" /> <asp:CheckBox ID="cbUnderline" runat="server" Text="Underline" /></td></tr>
<tr><td>Fore colour</td><td><input type="color" id="pickForeColor" onchange="hdnForeColor.value=this.value" /></td></tr>
<tr><td>Back colour</td><td><input type="color" id="pickBackColor" onchange="hdnBackColor.value=this.value" /></td></tr>
</table></td></tr></table>
<asp:HiddenField ID="lastSelectedStyle" runat="server" /><asp:HiddenField ID="hdnForeColor" runat="server" /><asp:HiddenField ID="hdnBackColor" runat="server" />
<asp:Button ID="btnDefault" runat="server" Text="Default" OnClick="btnDefault_Click" />
<asp:Button ID="btnClose" runat="server" Text="OK" OnClick="btnClose_Click" />
</form>
<script type="text/javascript">
var hdnForeColor = document.getElementById('hdnForeColor'), hdnBackColor = document.getElementById('hdnBackColor');
jscolor.bind();
</script>
</body></html>
