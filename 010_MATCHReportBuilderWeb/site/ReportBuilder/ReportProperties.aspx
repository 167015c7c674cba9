<%@ Page Language="C#" AutoEventWireup="true" Inherits="MATCH.ReportBuilder.Web.UI.Pages.ReportProperties" %>
<html>
<head runat="server"><title>Report Properties</title>
<link href="CSS/ReportBuilder.css" rel="stylesheet" type="text/css" />
<script type="text/javascript" src="Scripts/ReportBuilder.js"></script>
</head>
<body><form id="form1" runat="server">
<asp:ScriptManager ID="sm" runat="server" EnablePartialRendering="false" />
<script type="text/javascript">function resetScrollPosition() { } function showDropDown() { document.getElementById('ddlReportCaption').style.display = 'inline'; }</script>
<table>
<tr><td>Report</td><td><asp:Label ID="lblReportCaption" runat="server" /> (<asp:Label ID="lblReportType" runat="server" />)</td></tr>
<tr><td>Created</td><td><asp:Label ID="lblCreated" runat="server" /></td></tr>
<tr><td>Size</td><td><asp:Label ID="lblSize" runat="server" /></td></tr>
<tr><td>Owner</td><td><asp:DropDownList ID="ddlOwner" runat="server" /></td></tr>
<tr><td>Category</td><td><asp:DropDownList ID="ddlReportCategory" runat="server" /></td></tr>
</table>
<p>Rights of <asp:DropDownList ID="ddEntityType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddEntityType_SelectedIndexChanged"><asp:ListItem>Users</asp:ListItem><asp:ListItem>Groups</asp:ListItem></asp:DropDownList></p>
<asp:GridView ID="dgvRights" runat="server" AutoGenerateColumns="false" DataKeyNames="EntityId,EntityType"
 OnRowEditing="dgvRights_RowEditing" OnRowUpdating="dgvRights_RowUpdating" OnRowCancelingEdit="dgvRights_RowCancelingEdit">
<Columns>
<asp:BoundField DataField="EntityCode" HeaderText="Code" ReadOnly="true" />
<asp:BoundField DataField="EntityName" HeaderText="Name" ReadOnly="true" />
<asp:TemplateField HeaderText="View"><ItemTemplate><asp:CheckBox ID="chkAllowView" runat="server" Enabled="false" Checked='<%# Convert.ToBoolean(Eval("n_AllowView")) %>' /></ItemTemplate>
<EditItemTemplate><asp:CheckBox ID="chkAllowView" runat="server" Checked='<%# Convert.ToBoolean(Eval("n_AllowView")) %>' /></EditItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Modify"><ItemTemplate><asp:CheckBox ID="chkAllowModify" runat="server" Enabled="false" Checked='<%# Convert.ToBoolean(Eval("n_AllowModify")) %>' /></ItemTemplate>
<EditItemTemplate><asp:CheckBox ID="chkAllowModify" runat="server" Checked='<%# Convert.ToBoolean(Eval("n_AllowModify")) %>' /></EditItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Delete"><ItemTemplate><asp:CheckBox ID="chkAllowDelete" runat="server" Enabled="false" Checked='<%# Convert.ToBoolean(Eval("n_AllowDelete")) %>' /></ItemTemplate>
<EditItemTemplate><asp:CheckBox ID="chkAllowDelete" runat="server" Checked='<%# Convert.ToBoolean(Eval("n_AllowDelete")) %>' /></EditItemTemplate></asp:TemplateField>
<asp:CommandField ShowEditButton="true" />
</Columns></asp:GridView>
<asp:GridView ID="dgDependentReports" runat="server" Caption="Dependent reports" />
<button id="btnMessengerSetting" runat="server" type="button" onclick="document.getElementById('divMessengerSetting').style.display='block'">Messenger settings</button>
<div id="divMessengerSetting" runat="server" style="display:none">
<table><tr><td id="td1" runat="server"></td></tr></table>
<asp:DropDownList ID="ddlReportCaption" runat="server" style="display:none" />
</div>
<asp:Button ID="btnAdd" runat="server" Text="OK" OnClick="btnAdd_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" OnClientClick="window.close();return false;" />
</form></body></html>
