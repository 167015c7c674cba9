using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MATCH.ReportBuilder.Web.UI.Pages;
using MATCH.ReportBuilder.Engine;   
                                         
/// <summary>
/// Summary description for RBContainer. Main UI container for Report Builder
/// </summary>
public partial class ReportBuilder_RBContainer : BasePage
{
    /// <summary>
    /// Nothing runs on load; the page only hosts the report builder UI.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
	{
    }
}
