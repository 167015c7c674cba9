namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public partial class ReportFilter
    {
        protected global::System.Web.UI.WebControls.CheckBox cbInternal;

        protected global::System.Web.UI.WebControls.Label lblReportCaption;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Table tbFilter;

        protected global::System.Web.UI.WebControls.Table tbFilterHead;

        protected global::System.Web.UI.WebControls.TableHeaderCell thBaseView;

        protected global::System.Web.UI.WebControls.TableHeaderCell thColumn;

        protected global::System.Web.UI.WebControls.TableHeaderCell thShow;

        protected global::System.Web.UI.WebControls.TableHeaderCell thGrouped;

        protected global::System.Web.UI.WebControls.TableHeaderCell thAggregate;

        protected global::System.Web.UI.WebControls.TableHeaderCell thFilter;

        protected global::System.Web.UI.WebControls.TableHeaderCell thFilterValue;

        protected global::System.Web.UI.WebControls.TableHeaderCell thSave;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltersContainer;

        protected global::System.Web.UI.WebControls.Button btnBack;
    }
}
