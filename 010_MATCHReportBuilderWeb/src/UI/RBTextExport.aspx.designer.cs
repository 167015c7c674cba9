namespace MATCH.ReportBuilder.Web.UI
{
    public partial class RBTextExport
    {
        protected global::System.Web.UI.WebControls.Button btnExport;
    }
}
