using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;

namespace NewProtector.Alerts
{
    /// <summary>
    /// Builds the alert mails and sends them through MailModule. Rows of an alert's result carry
    /// their recipients in the columns "Email ID", "Email IDCC" and "Email IDBCC"; each recipient
    /// gets one mail listing its rows. The HTML template, when given, receives the title, the
    /// client's name, the rows as a table and the disclaimer at the placeholders &lt;#Title#&gt;,
    /// &lt;#ClientName#&gt;, &lt;#Details#&gt; and &lt;#Disclaimer#&gt;.
    /// </summary>
    public class EmailAlerts
    {
        private static readonly string[] RecipientColumns = { "Email ID", "Email IDCC", "Email IDBCC" };
        private readonly int alertNo;

        public EmailAlerts(int alertNo)
        {
            this.alertNo = alertNo;
            HtmlTemplate = string.Empty;
            Disclaimer = string.Empty;
        }

        public string HtmlTemplate { get; set; }
        public bool SeparateBanScripTemplate { get; set; }
        public string Disclaimer { get; set; }

        /// <summary>Mails each recipient of the first result table its rows.</summary>
        public void EmailAlertsBody(DataSet alertData, string title)
        {
            SendByRecipient(alertData.Tables[0], string.IsNullOrEmpty(title) ? "Alert " + alertNo : title);
        }

        /// <summary>Mails every table of the RMS result that names recipients.</summary>
        public void AutoRMSEmailAlertsBody(DataSet rmsData)
        {
            foreach (DataTable table in rmsData.Tables)
                if (table.Columns.Contains(RecipientColumns[0]))
                    SendByRecipient(table, "Auto RMS Alert");
        }

        /// <summary>One mail to the client with the details of its breach.</summary>
        public void MarginBreachedAlertsEmailBody(DataSet breachData, string email, string clientName, int clientNo, int threadCount,
            int exchange, double lastExposure, char isReversal, int alertNo, double mtmMarginShort, string emailCc, string emailBcc)
        {
            string title = "Margin Breached Alert - " + clientName + " (" + clientNo + ")";
            new MailModule().SendMail(email, emailCc, emailBcc, title, Body(title, clientName, breachData.Tables[0].Rows.Cast<DataRow>()), true);
        }

        private void SendByRecipient(DataTable table, string title)
        {
            if (!table.Columns.Contains(RecipientColumns[0]))
                return;
            MailModule mail = new MailModule();
            foreach (var recipient in table.Rows.Cast<DataRow>().GroupBy(r => string.Join("|", RecipientColumns.Select(c => table.Columns.Contains(c) ? Convert.ToString(r[c]) : ""))))
            {
                string[] to = recipient.Key.Split('|');
                string name = table.Columns.Contains("ClientName") ? Convert.ToString(recipient.First()["ClientName"]) : string.Empty;
                mail.SendMail(to[0], to[1], to[2], title, Body(title, name, recipient), true);
            }
        }

        private string Body(string title, string clientName, IEnumerable<DataRow> rows)
        {
            List<DataRow> list = rows.ToList();
            StringBuilder details = new StringBuilder("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><tr>");
            List<DataColumn> columns = list.Count == 0 ? new List<DataColumn>()
                : list[0].Table.Columns.Cast<DataColumn>().Where(c => !RecipientColumns.Contains(c.ColumnName)).ToList();
            foreach (DataColumn column in columns)
                details.Append("<th>").Append(WebUtility.HtmlEncode(column.ColumnName)).Append("</th>");
            details.Append("</tr>");
            foreach (DataRow row in list)
            {
                details.Append("<tr>");
                foreach (DataColumn column in columns)
                    details.Append("<td>").Append(WebUtility.HtmlEncode(Convert.ToString(row[column]))).Append("</td>");
                details.Append("</tr>");
            }
            details.Append("</table>");
            string template = string.IsNullOrEmpty(HtmlTemplate)
                ? "<html><body><h3><#Title#></h3><p><#ClientName#></p><#Details#><p><#Disclaimer#></p></body></html>" : HtmlTemplate;
            return template.Replace("<#Title#>", WebUtility.HtmlEncode(title)).Replace("<#ClientName#>", WebUtility.HtmlEncode(clientName))
                .Replace("<#Details#>", details.ToString()).Replace("<#Disclaimer#>", Disclaimer);
        }
    }
}
