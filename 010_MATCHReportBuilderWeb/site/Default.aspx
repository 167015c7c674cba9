<%@ Page Language="C#" %>
<script runat="server">
	// The start: sets the session values the host's login sets (member, connection, entity,
	// user), then opens the report manager. Each can be given in the query string.
	protected void Page_Load(object sender, EventArgs e)
	{
		Session["MBC"] = Request.QueryString["MBC"] ?? "M1";
		Session["CStr"] = Request.QueryString["CStr"] ?? "MATCH";
		Session["n_EntityNo"] = int.Parse(Request.QueryString["EntityNo"] ?? "7");
		Session["s_UserId"] = Request.QueryString["UserId"] ?? "admin";
		Session["s_UserName"] = Request.QueryString["UserName"] ?? "Administrator";
		Response.Redirect("~/ReportBuilder/ReportManager.aspx");
	}
</script>
