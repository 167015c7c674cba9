/*
 * Sends pending client limit uploads to a remote Message Queuing queue and stores the replies.
 * Each Worker run reads rows from sp_ClientLimitUpdateMaster in mode AS, packs each into an
 * AdhocDepositUploadRequest, sends it through Send and marks it with mode AU when sending
 * succeeds. The first run with rows starts a ReceiveResponse thread, which begins an asynchronous
 * receive on the response queue. objMSMQInfo_ReceiveCompleted stores each reply with mode OR and
 * starts the next receive, so replies are handled as a chain of callbacks; blReceiveThreadRunning
 * is cleared when that chain ends on an error or in Stop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Messaging;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.DirectoryServices;

namespace NewProtector.Services
{
    public class ClientLimitUpdate : ProtectorService
    {

        #region private declarations


        /// <summary>
        /// A new connection is made at the start of each run and again for each row that is sent.
        /// </summary>
        private ProtectorConnection con;
        /// <summary>
        /// Used only by the receive callback, which runs on its own thread apart from Worker.
        /// </summary>
        private ProtectorConnection conResponse;
        private StoredProcedure spClientLimitUpdate;
        private DataTable dtClientLimitUpdate;
        private DataSet dsClientLimitUpdate;

        private AdhocDepositUploadRequest tagAdhocDepositUploadRequest;

        private DateTime startTime;
        private string connectionKeyName;
        /// <summary>
        /// Static and only waited on, never set here, so WaitOne in ReceiveResponse always returns
        /// after its timeout.
        /// </summary>
        private static ManualResetEvent signal = new ManualResetEvent(false);
        private Message ObjMessage;
        /// <summary>
        /// Created on the first Send and kept for later sends; set back to null when the queue is
        /// not writable, so the next Send tries again.
        /// </summary>
        private MessageQueue objMSMQInfo = null;
        private MessageQueue objMSMQResponseInfo = null;

        private string sMSMQIP = string.Empty;
        private string sMSMQName = string.Empty;
        private string sMSMQOutName = string.Empty;
        private string sMSMQLogPath = string.Empty;

        private bool blReceiveThreadRunning = false;
        #endregion

        /// <summary>
        /// Only stores settings; no connection or queue is opened until Worker runs.
        /// </summary>
        public ClientLimitUpdate(string connectionKeyName, System.Windows.Forms.Form owner, ILogger logger, int interval,
                            string sMSMQIP, string sMSMQName, string sMSMQOutName)
            : base("Client Limit Update", logger, owner)
        {
            this.interval = interval;
            this.connectionKeyName = connectionKeyName;
            serviceNo = MATCH.ELVALIX.Service.ClientLimitUpdate;
            currentState = CurrentStateEnum.Stopped;
            this.sMSMQIP = sMSMQIP;
            this.sMSMQName = sMSMQName;
            this.sMSMQOutName = sMSMQOutName;
        }

        protected override void Worker()
        {
            try
            {
                con = new ProtectorConnection(connectionKeyName, true, true, l);

                spClientLimitUpdate = new StoredProcedure("sp_ClientLimitUpdateMaster");
                // Mode AS returns the pending rows; each needs Message, MessageId and
                // s_MarketSegment columns.
                spClientLimitUpdate.AddParameter("@Ps_Query", SqlDbType.VarChar, "AS");
                dtClientLimitUpdate = con.GetDataTable(spClientLimitUpdate);
                con.Close();
                // Stays set while a receive chain is active, so a run starts a receive thread
                // only when no chain is running.
                if (dtClientLimitUpdate != null && dtClientLimitUpdate.Rows.Count > 0)
                {

                    for (int i = 0; i < dtClientLimitUpdate.Rows.Count; i++)
                    {
                        tagAdhocDepositUploadRequest = new AdhocDepositUploadRequest();
                        tagAdhocDepositUploadRequest.UploadData = dtClientLimitUpdate.Rows[i]["Message"].ToString();
                        // A non-numeric MessageId throws here and ends the run in the catch, so
                        // later rows are not sent this time.
                        tagAdhocDepositUploadRequest.MessageIdentifier = int.Parse(dtClientLimitUpdate.Rows[i]["MessageId"].ToString());
                        byte[] signOnPacket = Methods.StructToBytes(tagAdhocDepositUploadRequest);

                        // A row whose send fails is not marked with AU in this run.
                        if (Send(signOnPacket, tagAdhocDepositUploadRequest.UploadData))
                        {
                            con = new ProtectorConnection(connectionKeyName, true, true, l);
                            StoredProcedure spResponse = new StoredProcedure("sp_ClientLimitUpdateMaster");
                            spResponse.AddParameter("@Ps_Query", SqlDbType.VarChar, "AU");
                            spResponse.AddParameter("@Ps_MarketSegment", SqlDbType.VarChar, dtClientLimitUpdate.Rows[i]["s_MarketSegment"].ToString());
                            // The row's MessageId is passed as the collateral number of the AU
                            // update.
                            spResponse.AddParameter("@Pn_CollateralNo", SqlDbType.Int, dtClientLimitUpdate.Rows[i]["MessageId"].ToString());
                            con.ExecuteNonQuery(spResponse);
                            con.Close();

                            tagAdhocDepositUploadRequest = null;
                        }
                    }

                    if (!blReceiveThreadRunning)
                    {
                        ThreadStart job = new ThreadStart(ReceiveResponse);
                        Thread thread = new Thread(job);
                        thread.Name = "Odin Response";
                        // Not a background thread, so it keeps the process alive while it runs;
                        // ReceiveResponse returns after about a second in any case.
                        thread.IsBackground = false;
                        thread.Start();

                        // Set after the thread starts, so later runs skip this block until the
                        // receive chain clears the flag.
                        blReceiveThreadRunning = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                l.Write(ex);
            }
            finally
            {
                // If the connection fails inside the try, spClientLimitUpdate may still be null
                // here, so both are checked before they are disposed.
                if (spClientLimitUpdate != null)
                    spClientLimitUpdate.SPCmd.Dispose();
                // Only the connection held at this point is disposed; each per-row connection was
                // already closed after its update.
                if (con != null)
                    con.Dispose();
            }
        }

        private bool Send(byte[] bArray, string message)
        {
            // Returns true only after the message has been handed to the queue; every failure
            // returns false.
            bool IsSent = false;
            try
            {

                if (objMSMQInfo == null)
                {
                    objMSMQInfo = new MessageQueue();
                    // The direct TCP format name joins the configured IP and the queue name with a
                    // backslash.
                    objMSMQInfo.Path = @"FormatName:DIRECT=TCP:" + sMSMQIP + "\\" + sMSMQName;
                    objMSMQInfo.Formatter = new BinaryMessageFormatter();
                    // A queue that cannot be written is dropped and logged, so this call reports
                    // failure and the next call builds the queue again.
                    if (!objMSMQInfo.CanWrite)
                    {
                        objMSMQInfo = null;
                        ClientLimitUpdateLogWrite("Eiether MSMQ Service is not running Or Queue Name not found Or You do not have sufficient permission to perform this operation.");
                        IsSent = false;
                        return false;
                    }
                }

                ObjMessage = new Message();
                ObjMessage.Formatter = new BinaryMessageFormatter();
                // The packet bytes are set as the body stream itself, so the formatter does not
                // serialise them.
                ObjMessage.BodyStream = new MemoryStream(bArray);
                objMSMQInfo.Send(ObjMessage);
                ClientLimitUpdateLogWrite(message + "     Successfully Saved In MSMQ.");

                ObjMessage.Dispose();

                IsSent = true;
                return IsSent;
            }
            catch (System.Exception ex)
            {
                ClientLimitUpdateLogWrite("Eiether MSMQ Service is not running Or Queue Name not found Or You do not have sufficient permission to perform this operation.");
                l.Write(ex);
                return false;
            }


        }

        /// <summary>
        /// Appends one line per call to a daily file, named after the current date, inside
        /// ClientLimitUpdateLog, creating the folder when it is missing.
        /// </summary>
        private void ClientLimitUpdateLogWrite(string message)
        {
            sMSMQLogPath = System.Windows.Forms.Application.StartupPath + "\\ClientLimitUpdateLog\\Log" +
                       System.DateTime.Now.ToString("yyyyMMdd") + ".txt";

            if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\ClientLimitUpdateLog"))
            {
                System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\ClientLimitUpdateLog");
            }

            using (StreamWriter sw = new StreamWriter(sMSMQLogPath, true))
            {
                sw.WriteLine(string.Format("  Message : {0} , DateTime : {1}", message, DateTime.Now.ToString()));
                if (sw != null)
                {
                    sw.Close();
                }
            }


        }


        /// <summary>
        /// Builds the response queue and hooks the handler only once, because later calls find
        /// objMSMQResponseInfo already set. BeginReceive returns at once; the thread then waits
        /// about a second and ends, while replies are handled by the callback.
        /// </summary>
        private void ReceiveResponse()
        {
            try
            {
                if (objMSMQResponseInfo == null)
                {
                    objMSMQResponseInfo = new MessageQueue();
                    objMSMQResponseInfo.Path = @"FormatName:DIRECT=TCP:" + sMSMQIP + "\\" + sMSMQOutName;
                    objMSMQResponseInfo.Formatter = new BinaryMessageFormatter();
                    objMSMQResponseInfo.ReceiveCompleted +=
                       new ReceiveCompletedEventHandler(objMSMQInfo_ReceiveCompleted);
                }
                objMSMQResponseInfo.BeginReceive();

                signal.WaitOne(1000);
            }
            catch (Exception ex)
            {
                // A failure here clears the flag, so the next Worker run with rows starts a new
                // receive attempt.
                blReceiveThreadRunning = false;
                l.Write(ex);
            }

        }

        /// <summary>
        /// Each reply is read in full, turned into an AdhocDepositUploadResponse and stored with
        /// mode OR; BeginReceive at the end keeps the chain going, and any exception ends it.
        /// </summary>
        private void objMSMQInfo_ReceiveCompleted(Object source, ReceiveCompletedEventArgs e)
        {
            try
            {
                MessageQueue objMessageQueue = (MessageQueue)source;
                Message m = objMessageQueue.EndReceive(e.AsyncResult);
                byte[] buffer = new byte[m.BodyStream.Length];
                // The long length is parsed as an int; a body of 2080 bytes reads 2080 bytes, and
                // a length beyond the int range throws.
                m.BodyStream.Read(buffer, 0, (int.Parse(m.BodyStream.Length.ToString())));
                AdhocDepositUploadResponse receiveDataReply = (AdhocDepositUploadResponse)Methods.BytesToStruct(buffer, typeof(AdhocDepositUploadResponse));
                conResponse = new ProtectorConnection(connectionKeyName, true, true, l);
                StoredProcedure spResponse = new StoredProcedure("sp_ClientLimitUpdateMaster");
                spResponse.AddParameter("@Ps_Query", SqlDbType.VarChar, "OR");
                spResponse.AddParameter("@Pn_MessageId", SqlDbType.Int, receiveDataReply.MessageIdentifier);
                // The success flag is stored as S or F, next to the reply's response text.
                spResponse.AddParameter("@Ps_OdinFlag", SqlDbType.VarChar, receiveDataReply.SuccessOrFailure ? "S" : "F");
                spResponse.AddParameter("@Ps_ODINError", SqlDbType.VarChar, receiveDataReply.ResponseString);
                conResponse.ExecuteNonQuery(spResponse);
                conResponse.Close();
                objMessageQueue.BeginReceive();
            }
            catch (MessageQueueException)
            {
                // Queue errors, such as those raised after Stop disposes the queue, end the chain
                // without being logged.
                blReceiveThreadRunning = false;
                if (conResponse != null)
                    conResponse.Close();
            }
            catch (Exception ex)
            {
                // Any other error ends the chain as well, but is logged.
                blReceiveThreadRunning = false;
                if (conResponse != null)
                    conResponse.Close();
                l.Write(ex);
            }

        }

        public override void Start()
        {
            // The status text is cleared before the base class starts the service.
            statusMessage = "";

            l.Write(MessageType.Information, "Client Limit Update Service Started");

            base.Start();
        }

        public override void Stop()
        {
            // Both queues are disposed and the flag cleared, so the next Worker run with rows
            // starts a new receive thread.
            if (objMSMQInfo != null)
            {
                objMSMQInfo.Dispose();
            }

            if (objMSMQResponseInfo != null)
            {
                objMSMQResponseInfo.Dispose();
            }
            blReceiveThreadRunning = false;

            l.Write(MessageType.Information, "Client Limit Update Service Stopped");
            base.Stop();
        }
        public override System.Windows.Forms.DialogResult ShowSettingsDialog()
        {
            // Calling this always throws, because this service has no settings dialog.
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get
            {
                // The service exposes no setting text, so an empty string is returned.
                return string.Empty;
            }
        }

        public override bool ValidateSettings()
        {
            // Calling this always throws in the same way as ShowSettingsDialog.
            throw new System.Exception("The method or operation is not implemented.");
        }

    }
}
