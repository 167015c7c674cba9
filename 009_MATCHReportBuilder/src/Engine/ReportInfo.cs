using System;
using System.Data;
using System.Data.SqlClient;

namespace MATCH.ReportBuilder.Engine
{
    /// <summary>
    /// Information about a saved report
    /// </summary>
    public class ReportInfo
    {
        private int id;          
        private string name;
        private string subscriptionLevel;
        internal string caption;
        private ReportCategory reportCategory;
        private User owner;
        private ReportTypes reportType;
        private float size;
        private string createdDate;
        private bool allowInMessenger;
        private DateTime creationDateTime;

        private Application app;

        /// <summary>
        /// Id of the Report
        /// </summary>
        public int Id { get { return id; } }

        /// <summary>
        /// Name of the Report
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Specifies the Group From which there is no subscription of Report Allowed 
        /// </summary>
        public string SubscriptionLevel { get { return subscriptionLevel; } }

        /// <summary>
        /// Caption/Display Name of the Report
        /// </summary>
        public string Caption { get { return caption; } }

        /// <summary>
        /// Category that this report belongs to
        /// </summary>
        public ReportCategory ReportCategory { get { return reportCategory; } }

        /// <summary>
        /// Specifies who created this report?
        /// </summary>
        public User Owner { get { return owner; } }

        /// <summary>
        /// Specifies how this report was created?
        /// </summary>
        public ReportTypes ReportType { get { return reportType; } }

        /// <summary>
        /// Size of the Report
        /// </summary>
        public float Size { get { return size; } }

        /// <summary>
        /// Date of Creation
        /// </summary>
        public string CreatedDate { get { return createdDate; } }

        /// <summary>
        /// Specifies whether the report should be visible in Messenger
        /// </summary>
        public bool AllowInMessenger { get { return allowInMessenger; } }

        /// <summary>
        /// Creation Timestamp
        /// </summary>
        public DateTime CreationDateTime { get { return creationDateTime; } }

        /// <summary>
        /// Every column read below must exist in the row. Id, OwnerUserId, Size, CreatedDate,
        /// CategoryId and AllowInMessenger go through Convert, which throws on DBNull.
        /// </summary>
        internal ReportInfo(DataRow drReportInfo,Application App) 
        {
            // The app is set first because the category lookup below and GetDependentReports both
            // read it.
            app = App;

            id = Convert.ToInt32(drReportInfo["Id"]);           
            caption = drReportInfo["Caption"].ToString();
            name = drReportInfo["Name"].ToString();

            // The owner is always built as a plain User, whatever kind of user created the report.
            owner = new User(Convert.ToInt32(drReportInfo["OwnerUserId"]),drReportInfo["OwnerUserCode"].ToString(),drReportInfo["OwnerUserName"].ToString(),BaseProductUserTypes.User);
            subscriptionLevel = drReportInfo["GroupingLevels"].ToString();
            // Size passes through decimal to float, so values beyond about seven significant
            // digits lose precision.
            size = (float)Convert.ToDecimal(drReportInfo["Size"]);
            creationDateTime = Convert.ToDateTime(drReportInfo["CreatedDate"]);
            // This is the raw value's ToString, so its text follows the current culture when the
            // column holds a datetime.
            createdDate = drReportInfo["CreatedDate"].ToString();

            reportCategory = ReportCategory.GetReportCategory(app.ReportCategories, Convert.ToInt32( drReportInfo["CategoryId"]));
            // Only exactly 1 counts as allowed. Any other number, such as 2 or -1, gives false.
            allowInMessenger = Convert.ToInt32(drReportInfo["AllowInMessenger"]) == 1;

            // UserReport is the default when TypeChar is empty or longer than one character.
            reportType = ReportTypes.UserReport;
            string type = drReportInfo["TypeChar"].ToString();

            if(!string.IsNullOrEmpty(type) && type.Length==1)
            {
                // The character's code becomes the enum value, so "U" gives (ReportTypes)85. It is
                // not checked against the defined members.
                reportType = (ReportTypes)type[0];
            }
 
        }

        /// <summary>
        /// Returns datatable containg dependent reports
        /// </summary>
        /// <returns>datatable reportids with reportname</returns>
        public DataTable GetDependentReports()
        {
            SqlCommand cmd = new SqlCommand( "");
            cmd.CommandTimeout = app.Connection.DbCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "sp_CRWorker";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@Ps_Cmd", "DEPENDENT_REPORTS");
            cmd.Parameters.AddWithValue("@Pn_ReportId",id);
            // The dependent-report list is requested for the current user, so results can differ
            // between users.
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", app.CurrentUser.Id);

            DataTable dtDependentReports = app.Connection.GetDataTable(cmd);
            cmd.Dispose(); cmd = null;

            return dtDependentReports;
        }
    }
}
