/*
 * Defines what a main window must offer: report menu items added, renamed or deleted, reports
 * opened by id, and status-bar feedback.
 */
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
	public interface IFrmMDIMain
    {
		void LoadReports(ReportInfo[] reports);

		void LoadReports();

        void OpenReport(int ReportId);

        /// <summary>
        /// Menu items come from either a report or its info.
        /// </summary>
        void AddReportMenuItem(Report rpt);

        void AddReportMenuItem(ReportInfo rptInfo);

        void DeleteReportMenuItem(ReportInfo rptInfo);

        void RenameReportMenuItem(ReportInfo rptInfo, string NewName);

        void SetStatusBarText(string message);

        void SetQueryTime(string message);

        void SetRowCount(int count);

    } // End of interface
}
