/*
 * Builds and sends margin and position alert e-mails, either through an SMTP server or through an
 * installed Outlook client, chosen once by a system parameter read in the constructor. Recipient
 * lists, client details and the disclaimer come from database queries made through clones of the
 * global connection, and MessageBody turns those result tables into an HTML body. Each public send
 * entry sets the shared htmlBody flag and then hands off to the SMTP or Outlook method that
 * matches mailingOption, so the flag is always set before dispatch. The SMTP path reuses one
 * MailMessage and takes its sender address, host and port from the registry, while the Outlook
 * path creates a new mail item for each send.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net.Mail;
using System.Data;

namespace NewProtector
{
    /// <summary>
    /// Summary description for MailModule.
    /// </summary>
    public class MailModule
    {
        /// <summary>
        /// Opened in the constructor only when the option is 'S'. Its subkey names are the
        /// candidate sender addresses, so SMTP sends need that option at construction time.
        /// </summary>
        RegistryKey emailKey;
        /// <summary>
        /// Reassigned on every SMTP send to the subkey named after the chosen sender address. It is
        /// then read for the server host and port.
        /// </summary>
        RegistryKey smtpServerKey;

        /// <summary>
        /// One message instance is shared by every send, which is why its To, CC and Bcc lists are
        /// cleared before each use. Its attachments are also released and cleared before each send.
        /// </summary>
        readonly MailMessage msg = new MailMessage();

        #region OUTLOOK EDIT

        /// <summary>
        /// Outlook session objects, created only by the constructor when the option is 'O'. Both
        /// addToOutBox overloads create their mail items through oApp.
        /// </summary>
        Microsoft.Office.Interop.Outlook.Application oApp;
        Microsoft.Office.Interop.Outlook._NameSpace oNameSpace;
        Microsoft.Office.Interop.Outlook.MAPIFolder oOutboxFolder;
        #endregion

        /// <summary>
        /// Created only when the option is 'S'. One client serves every SMTP send, and its host and
        /// port are reset from the registry before each one.
        /// </summary>
        SmtpClient smtpClnt;
        char mailingOption;
        /// <summary>
        /// Changing the option after construction only switches which send path runs. It does not
        /// create the Outlook objects or the SMTP client that the new path needs.
        /// </summary>
        public char MailingOption
        {
            get
            {
                return mailingOption;
            }
            set
            {
                mailingOption = value;
            }
        }

        /// <summary>
        /// Set by each public send entry just before dispatch and read by both transports to choose
        /// HTML or plain text, so the value from the most recent entry call applies.
        /// </summary>
        bool htmlBody;

        #region CONSTRUCTORS
        public MailModule()
        {
            // Any exception here is swallowed, leaving every transport field not yet assigned as
            // null, so a failed setup shows up only when a send reaches the missing objects.
            try
            {
                // Parameter 36 selects the transport: 'O' for Outlook, 'S' for SMTP. Any other
                // character sets up neither, and the dispatching send methods then send nothing.
                mailingOption = Convert.ToChar(GlobalVariables.SystemParam[36]);

                if (mailingOption == 'O')
                {
                    oApp = new Microsoft.Office.Interop.Outlook.Application();
                    oNameSpace = oApp.GetNamespace("MAPI");
                    oNameSpace.Logon(null, null, true, true);
                    oOutboxFolder = oNameSpace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox);
                }
                else if (mailingOption == 'S')
                {
                    smtpClnt = new SmtpClient();
                    // CreateSubKey opens Preferences\email if it exists and creates it otherwise,
                    // so the key is present after this line, though it may have no sender subkeys.
                    emailKey = GlobalVariables.RegKey.CreateSubKey(@"Preferences").CreateSubKey("email");
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
        /// <summary>
        /// Type picks the named inline query: C, T, D, ClientWise or FamilyWise, and Id is
        /// formatted into the exec text as that query's one parameter. The result packs both lists
        /// into one string, To first and then CC, joined by the #CC# marker that SendMail splits
        /// on.
        /// </summary>
        public string ClientEMail(int Id, string Type)
        {
            string strSQL = "";
            string CCStrSQL = "";
            string Mailto = "";
            string CCMail = "";
            ProtectorConnection cnn1 = GlobalVariables.Connection.Clone();
            if (Type == "C")
                strSQL = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetClientEmailTypeC', @Pn_Param1={0}", Id);

            else if (Type == "T")
                strSQL = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetTerminalEmailID', @Pn_Param1={0}", Id);

            else if (Type == "D")
                strSQL = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetClientEmailTypeD', @Pn_Param1={0}", Id);

            else if (Type == "ClientWise")
                strSQL = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetClientWiseConfirmationEmail', @Pn_Param1={0}", Id);

            else if (Type == "FamilyWise")
                strSQL = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetFamilyWiseConfirmationEmail', @Pn_Param1={0}", Id);

            // Only the first result table is read. Each row supplies one To address in s_EmailID
            // and one CC address in s_EmailIDCC.
            DataSet dsEMail = cnn1.GetDataSet(strSQL);
            Mailto = "";
            if (dsEMail.Tables[0].Rows.Count > 0)
            {
                // Each address is added with a leading semicolon unless the text so far already
                // ends in one. For example, rows a and b give ;a and then ;a;b, and the leading
                // separator is cut below to leave a;b. An empty first row leaves just ;, so the
                // next row is appended without a second separator.
                for (int K = 0; K < dsEMail.Tables[0].Rows.Count; K++)
                {
                    DataRow dr = dsEMail.Tables[0].Rows[K];
                    if (Mailto.EndsWith(";"))
                    {
                        Mailto += dr["s_EmailID"].ToString();
                    }
                    else
                    {
                        Mailto += ";" + dr["s_EmailID"].ToString();
                    }
                }
            }
            // Strips the separator added before the first address. A lone ; from a single empty
            // row becomes an empty string.
            if (Mailto.StartsWith(";"))
            {
                Mailto = Mailto.Substring(1);
            }

            // Built in the same way from s_EmailIDCC. An empty entry after a real one leaves a
            // trailing semicolon: rows x and empty give x;, which the SMTP split later drops.
            if (dsEMail.Tables[0].Rows.Count > 0)
            {
                for (int K = 0; K < dsEMail.Tables[0].Rows.Count; K++)
                {
                    DataRow dr = dsEMail.Tables[0].Rows[K];
                    if (CCMail.EndsWith(";"))
                    {
                        CCMail += dr["s_EmailIDCC"].ToString();
                    }
                    else
                    {
                        CCMail += ";" + dr["s_EmailIDCC"].ToString();
                    }
                }
            }
            if (CCMail.StartsWith(";"))
            {
                CCMail = CCMail.Substring(1);
            }

            // With no rows both lists are empty and the result is just #CC#, which SendMail treats
            // as having no recipients.
            Mailto = Mailto + "#CC#" + CCMail;
            return Mailto;
        }

        /// <summary>
        /// Only C gives the Client prefix; T, D and any other type give Terminal. D then replaces
        /// the whole subject with the all-exchanges wording, which begins with a space. For
        /// example, type T gives Terminal Margin/Position Alert From followed by the manager value.
        /// </summary>
        public string MsgSubject(string Type)
        {
            string Subject = Type == "C" ? "Client " : "Terminal ";
            Subject += "Margin/Position Alert From " + GlobalVariables.Gs_Manager;

            if (Type == "D")
            {
                Subject = " Client Margin/Position Alert From " + GlobalVariables.Gs_Manager + " For All Exchanges";
            }

            return Subject;
        }

        /// <summary>
        /// Builds an HTML body from sp_GetClientDetails for the entity Id and Type. Tables[0] holds
        /// the entity details. Tables[1] and Tables[2] hold the scrip-wise margin and position rows
        /// and are read only when SendDetail is true, so the procedure must return all three tables
        /// in that case. Throws when the procedure returns no tables.
        /// </summary>
        public string MessageBody(int Id, string Type, bool SendDetail, string Exchange, string Details)
        {
            string MailBody = "";
            // The timestamp uses the local clock and the current culture's formatting, and it is
            // shown in bold in the header line.
            string CurrentDate = System.DateTime.Now.ToString();
            ProtectorConnection cnn1 = GlobalVariables.Connection.Clone();

            StoredProcedure spGetClientDetails = new StoredProcedure("sp_GetClientDetails");
            spGetClientDetails["@Pn_EntityNo"] = Id;
            spGetClientDetails["@Ps_Type"] = Type;
            DataSet dsGetClientDetails = cnn1.GetDataSet(spGetClientDetails);
            // Closed right after the procedure call; the disclaimer lookup at the end works
            // through its own cloned connection.
            cnn1.Close();
            if (dsGetClientDetails.Tables.Count > 0)
            {
                DataTable dtGetClientDetails = dsGetClientDetails.Tables[0];
                //Add Header In Mailbody
                MailBody = "Dear Sir/Madam,<BR><BR> \r\n";

                MailBody += "Please Find Below your Margin Details for " + Exchange + " as on <B>" + CurrentDate + "</B><BR><BR>\r\n";

                // An empty Details string means no ready-made HTML was supplied, as happens from
                // SendAlertwiseMail, so the entity table is generated here. Otherwise Details is
                // inserted as-is in its place.
                if (Details == "")
                {
                    //Add Entity Details in Mailbody
                    MailBody += "<TABLE cellpadding=0 cellSpacing=0 border=2>\r\n";

                    // Each column becomes its own two-cell row of Caption and value, so the table
                    // reads vertically. With two entity rows, the caption rows repeat once for
                    // each entity.
                    foreach (DataRow dr in dtGetClientDetails.Rows)
                    {
                        for (int j = 0; j < dtGetClientDetails.Columns.Count; j++)
                        {
                            MailBody += "<TR><TD>&nbsp;" + dtGetClientDetails.Columns[j].Caption + "</TD><TD>&nbsp;&nbsp;" + dr[j].ToString() + "</TD></TR>\r\n";
                        }
                    }
                    MailBody += "</TABLE>";
                }
                else
                {
                    //Add Entity Details in Mailbody
                    MailBody += Details;
                }

                // When false, the mail carries only the header, the entity details, the footer and
                // the disclaimer.
                if (SendDetail)
                {

                    //Add MarginValsue And PositionValue Details in Mailbody
                    DataTable dtGetMarginValuesAndPositionValues = dsGetClientDetails.Tables[1];
                    //"Scrip Wise Margin and Position Limit Details
                    if (dtGetMarginValuesAndPositionValues.Rows.Count > 0)
                    {
                        // The heading and header row are written only when the table has rows, so
                        // an empty result adds nothing to the body.
                        MailBody += "<BR><BR><B>Scrip Wise Margin and Position Limit Details -</B>";
                        MailBody += "<TABLE cellpadding=0 cellSpacing=0 border=2>";
                        MailBody += "<TR>";
                        for (int j = 0; j <= dtGetMarginValuesAndPositionValues.Columns.Count - 1; j++)
                        {
                            // Header cells use ColumnName, not Caption as the entity table above
                            // does.
                            MailBody += "<TD Width = 500><B>&nbsp;" + dtGetMarginValuesAndPositionValues.Columns[j].ColumnName.ToString() + "</B></TD>";
                        }
                        MailBody += "</TR>";

                        for (int i = 0; i <= dtGetMarginValuesAndPositionValues.Rows.Count - 1; i++)
                        {
                            MailBody += "<TR>";
                            for (int j = 0; j <= dtGetMarginValuesAndPositionValues.Rows[i].ItemArray.Length - 1; j++)
                            {
                                // String values are left-aligned, and every other value, such as
                                // numbers, dates or DBNull, is right-aligned. The test uses the
                                // runtime type of the boxed cell value, not the column's declared
                                // type.
                                if (dtGetMarginValuesAndPositionValues.Rows[i].ItemArray[j].GetType() == System.Type.GetType("System.String"))
                                {
                                    MailBody += "<TD  Width = 500>&nbsp;" + dtGetMarginValuesAndPositionValues.Rows[i].ItemArray[j].ToString() + "</TD>";
                                }
                                else
                                {
                                    MailBody += "<TD  Width = 500 align = right>&nbsp;" + dtGetMarginValuesAndPositionValues.Rows[i].ItemArray[j].ToString() + "</TD>";
                                }
                            }
                            MailBody += "</TR>";
                        }
                        MailBody += "</TABLE>";
                    }
                    //Add PositionDetails in MailBody
                    DataTable dtGetPositionDetails = dsGetClientDetails.Tables[2];
                    // Built like the scrip-wise table and likewise skipped entirely, heading
                    // included, when it has no rows.
                    if (dtGetPositionDetails.Rows.Count > 0)
                    {
                        MailBody += "<BR><BR><B>Position Details -</B>";
                        MailBody += "<TABLE cellpadding=0 cellSpacing=0 border=2>";
                        MailBody += "<TR>";
                        for (int j = 0; j < dtGetPositionDetails.Columns.Count; j++)
                        {
                            MailBody += "<TD Width = 500><B>&nbsp;" + dtGetPositionDetails.Columns[j].ColumnName.ToString() + "</B></TD>";
                        }
                        MailBody += "</TR>";

                        for (int i = 0; i <= dtGetPositionDetails.Rows.Count - 1; i++)
                        {
                            MailBody += "<TR>";
                            for (int j = 0; j <= dtGetPositionDetails.Rows[i].ItemArray.Length - 1; j++)
                            {
                                if (dtGetPositionDetails.Rows[i].ItemArray[j].GetType() == System.Type.GetType("System.String"))
                                {
                                    MailBody += "<TD  Width = 500>&nbsp;" + dtGetPositionDetails.Rows[i].ItemArray[j].ToString() + "</TD>";
                                }
                                else
                                {
                                    MailBody += "<TD  Width = 500 align = right>&nbsp;" + dtGetPositionDetails.Rows[i].ItemArray[j].ToString() + "</TD>";
                                }
                            }
                            MailBody += "</TR>";
                        }
                        MailBody += "</TABLE>";
                    }
                }

                MailBody += "<BR><BR>* This mail is Automaticaly Generated From <B><I>Protector</B></I>";
                MailBody += "<BR><BR><PRE>";
                // The disclaimer sits inside PRE so its line breaks and spacing are kept.
                // GetMailDiscalimer throws when no preferences row exists, which makes this whole
                // method throw.
                MailBody += GetMailDiscalimer();
                MailBody += "</PRE>";

                MailBody += "</Font> </BODY>";
                MailBody += "</HTML>";
                return MailBody;
            }
            else
            {
                throw new Exception("Data not found");
            }
        }
        /// <summary>
        /// Full alert path for one entity. It builds the subject and recipients, stops with an
        /// information box when there is no To address, then builds the body and sends it through
        /// the configured transport. Exceptions from the body queries are not caught here and reach
        /// the caller, and GridDetails is passed to MessageBody as ready-made details HTML.
        /// </summary>
        public void SendMail(int Id, string Type, bool SendDetail, string Exchange, bool ShowResult, string GridDetails)
        {
            string MailSubject = MsgSubject(Type);
            string MailTo = ClientEMail(Id, Type);

            string[] splitedMail = MailTo.Split(new string[] { "#CC#" }, StringSplitOptions.None);
            MailTo = splitedMail[0];

            // ClientEMail always includes the #CC# marker, so the split yields at least two parts
            // and index 1 exists.
            string MailCC = splitedMail[1];
            string MailBCC = string.Empty;

            // Only an empty To list stops the send here, so a set of CC-only recipients is not
            // sent on this path, although the transport methods would accept it.
            if (MailTo == "")
            {
                MessageBox.Show("Email not set.", "NewProtector", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Set before the body is built and dispatched, so both transports treat the generated
            // body as HTML.
            htmlBody = true;

            string Body = MessageBody(Id, Type, SendDetail, Exchange, GridDetails);

            // Any option other than S or O sends nothing, and the user is not told.
            if (mailingOption == 'S')
            {
                SendMarginEmailSMTP(MailTo, MailCC, MailBCC, MailSubject, Body, ShowResult);

            }
            else if (mailingOption == 'O')
            {
                SendMarginEmailMAPI(MailTo, MailCC, MailBCC, MailSubject, Body, ShowResult);
            }
        }

        /// <summary>
        /// Sends caller-supplied addresses, subject and body with no database lookup. HTMLBody
        /// decides the format, and no success dialog is shown.
        /// </summary>
        public void SendMail(string toValue, string ccValue, string bccValue, string subjectValue, String bodyValue, bool HTMLBody)
        {
            string MailSubject = subjectValue;
            string MailTo = toValue;
            string MailCC = ccValue;
            string MailBCC = bccValue;
            string Body = bodyValue;
            htmlBody = HTMLBody;

            if (mailingOption == 'S')
            {
                SendMarginEmailSMTP(MailTo, MailCC, MailBCC, MailSubject, Body, false);

            }
            else if (mailingOption == 'O')
            {
                SendMarginEmailMAPI(MailTo, MailCC, MailBCC, MailSubject, Body, false);
            }
        }

        /// <summary>
        /// Same as the overload above, plus a file path. The file is attached only if it exists at
        /// send time; otherwise the mail goes without it.
        /// </summary>
        public void SendMail(string toValue, string ccValue, string bccValue, string subjectValue, String bodyValue, bool HTMLBody, string fileAttachment)
        {
            string MailSubject = subjectValue;
            string MailTo = toValue;
            string MailCC = ccValue;
            string MailBCC = bccValue;
            string Body = bodyValue;
            htmlBody = HTMLBody;

            if (mailingOption == 'S')
            {
                SendMarginEmailSMTP(MailTo, MailCC, MailBCC, MailSubject, Body, false, fileAttachment);

            }
            else if (mailingOption == 'O')
            {
                SendMarginEmailMAPI(MailTo, MailCC, MailBCC, MailSubject, Body, false, fileAttachment);
            }
        }

        /// <summary>
        /// Looks up every entity in the given alert zone and sends each one the alert mail, with
        /// generated details and no success dialog. It then returns the procedure's second table
        /// for display. Each entity with no address raises its own Email not set box inside
        /// SendMail.
        /// </summary>
        public DataTable SendAlertwiseMail(string Type, string Exchange, string AlertText)
        {
            string MailSubject = MsgSubject(Type);
            string CurrentDate = System.DateTime.Now.ToString();

            DataTable gridData = new DataTable();
            ProtectorConnection cnn1 = GlobalVariables.Connection.Clone();

            StoredProcedure spGetAlertZoneEntities = new StoredProcedure("sp_GetAlertZoneEntities");
            spGetAlertZoneEntities["@Ps_Type"] = Type;
            spGetAlertZoneEntities["@Ps_AlertText"] = AlertText;
            spGetAlertZoneEntities["@Ps_Exchange"] = Exchange;
            DataSet dsGetAlertZoneEntities = cnn1.GetDataSet(spGetAlertZoneEntities);
            cnn1.Close();
            if (dsGetAlertZoneEntities.Tables.Count > 0)
            {
                gridData = dsGetAlertZoneEntities.Tables[0];
                foreach (DataRow dr in gridData.Rows)
                {
                    // Each row's Entity No column must convert to an int. The mails are sent one
                    // after another on the calling thread.
                    SendMail(Convert.ToInt32(dr["Entity No"]), Type, false, Exchange, false, "");
                }
                // When any table is returned, the procedure must return at least two, because
                // Tables[1] replaces the entity list as the return value.
                gridData = dsGetAlertZoneEntities.Tables[1];
                return gridData;
            }
            else
            {
                // When no tables come back, the caller gets an empty DataTable with no columns.
                MessageBox.Show("No Records Found in Selected Alert Zone", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return gridData;
            }
        }

        /// <summary>
        /// Always sends as HTML and never shows the success dialog.
        /// </summary>
        public void SendEmail(string toAddress, string ccAddress, string bccAddress, string subject, string body)
        {
            htmlBody = true;
            if (mailingOption == 'S')
            {
                SendMarginEmailSMTP(toAddress, ccAddress, bccAddress, subject, body, false);

            }
            else if (mailingOption == 'O')
            {
                SendMarginEmailMAPI(toAddress, ccAddress, bccAddress, subject, body, false);
            }
        }
        /// <summary>
        /// Sends through the shared SmtpClient and MailMessage, and it relies on the constructor
        /// having run with option 'S', since emailKey and smtpClnt are only set then. Nothing
        /// happens, with no message, unless there is at least one To or CC string and both subject
        /// and body are non-empty. All address arguments must be non-null, since each one is
        /// measured or split.
        /// </summary>
        public void SendMarginEmailSMTP(string MailTo, string MailCC, string MailBCC, string Subject, string Body, bool ShowResult)
        {
            string emailId = "";
            if (MailTo.Length > 0 || MailCC.Length > 0)
            {
                if (Subject.Length > 0 && Body.Length > 0)
                {
                    // Addresses may be separated by semicolons or commas, and empty entries are
                    // dropped, so a;;b, gives two addresses.
                    string[] to = MailTo.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] cc = MailCC.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

                    string[] bcc = MailBCC.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // The sender is the first subkey under Preferences\email with a non-empty
                    // name. That subkey name is used as the From address, and the subkey holds the
                    // server settings.
                    foreach (string email in emailKey.GetSubKeyNames())
                    {
                        emailId = email;
                        if (emailId.Length > 0)
                        {
                            break;
                        }
                    }
                    // CreateSubKey creates the subkey when it is missing, so the defaults of
                    // localhost and port 25 apply when no values are stored.
                    smtpServerKey = emailKey.CreateSubKey(emailId);
                    try
                    {
                        // The address lists are cleared before being refilled because the same
                        // MailMessage still holds the recipients of the previous send.
                        msg.From = new MailAddress(emailId);
                        msg.To.Clear();
                        for (int i = 0; i <= to.Length - 1; i++)
                        {
                            msg.To.Add(to[i].ToString());
                        }
                        msg.CC.Clear();
                        for (int i = 0; i <= cc.Length - 1; i++)
                        {
                            msg.CC.Add(cc[i].ToString());
                        }

                        msg.Bcc.Clear();
                        for (int i = 0; i <= bcc.Length - 1; i++)
                        {
                            msg.Bcc.Add(bcc[i].ToString());
                        }

                        // Old attachments are disposed before the list is cleared so their file
                        // streams are released. This overload then sends with no attachment.
                        foreach (Attachment oldAttachment in msg.Attachments) oldAttachment.Dispose();
                        msg.Attachments.Clear();
                        msg.Subject = Subject;
                        msg.IsBodyHtml = htmlBody;

                        msg.Body = Body;

                        // Host and port are read fresh on every send, so registry edits take
                        // effect on the next mail. The port must be stored as a DWORD, because
                        // unboxing a string value to int throws, and the catch below then reports
                        // that as an error.
                        smtpClnt.Host = (string)smtpServerKey.GetValue("SMTPServer", "localhost");
                        smtpClnt.SendCompleted += new SendCompletedEventHandler(smtpClnt_SendCompleted);
                        smtpClnt.Port = Convert.ToInt32((int)smtpServerKey.GetValue("SMTPServerPort", 25));
                        // Send is synchronous, so the success box below appears only after the
                        // server has accepted the message. Any failure lands in the catch as an
                        // error box.
                        smtpClnt.Send(msg);
                        if (ShowResult == true)
                        {
                            MessageBox.Show("Email sent successfully.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

        }

        /// <summary>
        /// Attachment variant of the SMTP send. The same guards and sender lookup apply, and
        /// failures are written to the global logger before the error box is shown.
        /// </summary>
        public void SendMarginEmailSMTP(string MailTo, string MailCC, string MailBCC, string Subject, string Body, bool ShowResult, string fileAttachment)
        {
            string emailId = "";
            if (MailTo.Length > 0 || MailCC.Length > 0)
            {
                if (Subject.Length > 0 && Body.Length > 0)
                {
                    string[] to = MailTo.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] cc = MailCC.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] bcc = MailBCC.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string email in emailKey.GetSubKeyNames())
                    {
                        emailId = email;
                        if (emailId.Length > 0)
                        {
                            break;
                        }
                    }
                    smtpServerKey = emailKey.CreateSubKey(emailId);
                    try
                    {
                        msg.From = new MailAddress(emailId);
                        msg.To.Clear();
                        for (int i = 0; i <= to.Length - 1; i++)
                        {
                            msg.To.Add(to[i].ToString());
                        }
                        msg.CC.Clear();
                        for (int i = 0; i <= cc.Length - 1; i++)
                        {
                            msg.CC.Add(cc[i].ToString());
                        }
                        msg.Bcc.Clear();
                        for (int i = 0; i <= bcc.Length - 1; i++)
                        {
                            msg.Bcc.Add(bcc[i].ToString());
                        }
                        msg.Subject = Subject;
                        msg.IsBodyHtml = htmlBody;
                        msg.Body = Body;
                        // The previous send's attachments are disposed and cleared before the
                        // optional new one is added, so at most one file goes with each mail.
                        foreach (Attachment oldAttachment in msg.Attachments) oldAttachment.Dispose();
                        msg.Attachments.Clear();
                        // A missing or empty path is skipped with no message, and the mail is sent
                        // without an attachment.
                        if (System.IO.File.Exists(fileAttachment))
                        {
                            Attachment attachment = new Attachment(fileAttachment);
                            msg.Attachments.Add(attachment);
                        }

                        smtpClnt.Host = (string)smtpServerKey.GetValue("SMTPServer", "localhost");
                        smtpClnt.SendCompleted += new SendCompletedEventHandler(smtpClnt_SendCompleted);
                        smtpClnt.Port = Convert.ToInt32((int)smtpServerKey.GetValue("SMTPServerPort", 25));
                        smtpClnt.Send(msg);
                        if (ShowResult == true)
                        {
                            MessageBox.Show("Email sent successfully.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalVariables.logger.Write(e);
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the client's SendCompleted event. It disposes the shared message, then
        /// reports either success or the error text.
        /// </summary>
        void smtpClnt_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            msg.Dispose();
            if (e.Error == null)
                MessageBox.Show("Email sent successfully.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Error sending mail" + "\r\n" + "Message: " + e.Error.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Outlook variant with the same guards as the SMTP path. A false result from addToOutBox
        /// is reported as an unresolved address, and exceptions are shown in an error box.
        /// </summary>
        private void SendMarginEmailMAPI(string MailTo, string MailCC, string MailBcc, string Subject, string Body, bool ShowResult)
        {
            if (MailTo.Length > 0 || MailCC.Length > 0)
            {
                if (Subject.Length > 0 && Body.Length > 0)
                {
                    try
                    {
                        if (!addToOutBox(MailTo, MailCC, MailBcc, Subject, Body))
                        {
                            MessageBox.Show("Mailing Address Not Resolved", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            if (ShowResult == true)
                            {
                                MessageBox.Show("Email sent successfully.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// strError starts out as the unresolved-address text. addToOutBox replaces it when its
        /// catch checks whether Outlook is running, and the box shows whichever text is left.
        /// </summary>
        private void SendMarginEmailMAPI(string MailTo, string MailCC, string MailBCC, string Subject, string Body, bool ShowResult, string File)
        {
            if (MailTo.Length > 0 || MailCC.Length > 0)
            {
                if (Subject.Length > 0 && Body.Length > 0)
                {
                    try
                    {
                        string strError = "Mailing Address Not Resolved";
                        if (!addToOutBox(MailTo, MailCC, MailBCC, Subject, Body, File, ref strError))
                        {
                            MessageBox.Show(strError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            if (ShowResult == true)
                            {
                                MessageBox.Show("Email sent successfully.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new Outlook mail item through oApp, so it needs construction with option 'O'.
        /// Only the To addresses are added as recipients, and all of them must resolve; CC and BCC
        /// are assigned as raw strings. Returns false both when resolution fails and when any
        /// exception occurs, so the caller cannot tell these cases apart.
        /// </summary>
        public bool addToOutBox(String toValue, string ccValue, string bccValue, string subjectValue, string bodyValue)
        {
            try
            {
                Microsoft.Office.Interop.Outlook._MailItem oMsg = (Microsoft.Office.Interop.Outlook._MailItem)(oApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem));
                // Split on semicolons and commas with empty entries dropped, the same way as on
                // the SMTP path.
                string[] recipients = toValue.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i <= recipients.Length - 1; i++)
                {
                    oMsg.Recipients.Add(recipients[i]);
                }
                // ResolveAll checks every To recipient against Outlook's address books. A single
                // unresolved name means nothing is sent and false is returned.
                if (oMsg.Recipients.ResolveAll())
                {
                    oMsg.CC = ccValue;
                    oMsg.BCC = bccValue;
                    oMsg.Subject = subjectValue;
                    // Either HTMLBody or Body is set, never both, chosen by the shared flag that
                    // the entry method set.
                    if (htmlBody == true)
                    {
                        oMsg.HTMLBody = bodyValue;
                    }
                    else
                    {
                        oMsg.Body = bodyValue;
                    }

                    // Each mail requests a read receipt and a delivery report.
                    oMsg.ReadReceiptRequested = true;
                    oMsg.OriginatorDeliveryReportRequested = true;
                    // A true result means the item was handed to Outlook, not that it was
                    // delivered.
                    oMsg.Send();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Attachment variant of addToOutBox. When an exception escapes, strError is set from a
        /// check of the running processes before false is returned.
        /// </summary>
        public bool addToOutBox(string toValue, string ccValue, string bccValue, string subjectValue, string bodyValue, string fileAttached, ref string strError)
        {
            try
            {
                Microsoft.Office.Interop.Outlook._MailItem oMsg = (Microsoft.Office.Interop.Outlook._MailItem)(oApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem));
                string[] recipients = toValue.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    for (int i = 0; i <= recipients.Length - 1; i++)
                    {
                        oMsg.Recipients.Add(recipients[i]);
                    }
                }
                catch (Exception)
                {
                    return true;
                }
                if (oMsg.Recipients.ResolveAll())
                {
                    oMsg.CC = ccValue;
                    oMsg.BCC = bccValue;
                    oMsg.Subject = subjectValue;
                    if (htmlBody == true)
                    {
                        oMsg.HTMLBody = bodyValue;
                    }
                    else
                    {
                        oMsg.Body = bodyValue;
                    }
                    if (System.IO.File.Exists(fileAttached))
                    {
                        string source = fileAttached;
                        // Position is one past the body length: for example, a 200-character body
                        // gives 201, which places the attachment after the body text.
                        int position = bodyValue.Length + 1;
                        int type = 1;
                        // The display name is the file name without its folder.
                        string name = new System.IO.FileInfo(fileAttached).Name;
                        oMsg.Attachments.Add(source, type, position, name);
                    }

                    oMsg.ReadReceiptRequested = true;
                    oMsg.OriginatorDeliveryReportRequested = true;
                    oMsg.Send();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                bool flag = false;
                // Scans every process for one named outlook, compared in lower case, to choose
                // between the start-Outlook message and a generic send error.
                foreach (System.Diagnostics.Process cProcess in System.Diagnostics.Process.GetProcesses())
                {
                    if (cProcess.ProcessName.ToLower().Equals("outlook"))
                    {
                        flag = true;
                    }
                }
                if (flag == false)
                {
                    strError = "Pls Start Outlook!";
                }
                else
                {
                    strError = "Error while sending Email!";
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the disclaimer text from the first row of sp_Preferences in mode R, and throws
        /// when that result has no rows. It is static, so it can be called without a MailModule
        /// instance or any Outlook or SMTP setup.
        /// </summary>
        public static string GetMailDiscalimer()
        {
            ProtectorConnection cnn1 = GlobalVariables.Connection.Clone();
            StoredProcedure spGetDisclaimer = new StoredProcedure("sp_Preferences");
            spGetDisclaimer["@Ps_Query"] = "R";
            var retData = cnn1.GetDataSet(spGetDisclaimer);
            if (retData.Tables[0].Rows.Count > 0)
            {
                return retData.Tables[0].Rows[0]["Disclaimer"].ToString();
            }
            else
                throw new Exception("No Preferences Set.");

        }
    }
}
