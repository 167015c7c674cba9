<%@ Application Language="C#" %>
<script runat="server">
	// The report builder instances of an ending session are exited and logged out.
	void Session_End(object sender, EventArgs e)
	{
		MATCH.ReportBuilder.Web.UI.Pages.BasePage.UnloadReportBuilder(Session);
	}
</script>
