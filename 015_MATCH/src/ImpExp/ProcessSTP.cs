/*
 * Converts one raw trade record, an object array whose layout depends on the skeleton id given to
 * the constructor, into a fixed 39-field trade layout. It decides from the trade status and two
 * settings whether to publish the record, and if so wraps the fields in a <trade> XML message,
 * sends it to an MSMQ queue and appends a comma-separated copy to a daily file. Write is the entry
 * point. It calls SetColumnIndices, which fills the field array and sets the shared n_ExNo, and
 * then branches on n_ExNo. Accepted records go through ConvertToXML, which pairs each field with
 * the tag at the same position in InitXMLtag, and then through Send and Writetofile. The
 * constructor and Write catch exceptions and write them to the file logger instead of passing them
 * on.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Messaging;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;
using MATCH.Logger;
using System.Windows.Forms;

#endregion

namespace MATCH.ImpExp
{
    /// <summary>
    /// One instance serves one skeleton id. SetColumnIndices leaves its routing result in the
    /// n_ExNo field and Write reads it straight afterwards, so two Write calls on the same instance
    /// must not overlap.
    /// </summary>
    public class ProcessSTP
    {
        /// <summary>
        /// Destination queue, built once in the constructor and shared by every Send; Send closes
        /// it after each message.
        /// </summary>
        MessageQueue objMSMQInfo = null;
        MessageQueueTransaction msgTx;
        System.Messaging.Message ObjMessage;
        static int nMessageCode = 0;
        /// <summary>
        /// The col fields are assigned only in the BSE branch of SetColumnIndices. Each holds a
        /// BSETradeParam position, and -1 marks a field with no source column.
        /// </summary>
        private int colMessageCode = 0;
        private int colOrderNumber = 0;
        private int colTradeNumber = 0;
        private int colSymbol = 0;
        private int colSeries = 0;
        private int colDealerId = 0;
        private int colBuyOrSell = 0;
        private int colTradedQty = 0;
        private int colTradedPrice = 0;
        private int colBrokerageType = 0;
        private int colBrokerage = 0;
        private int colDelOrSqroff = 0;
        private int colMarketType = 0;
        private int colClientId = 0;
        private int colParticipantCode = 0;
        private int colTradedTime = 0;
        private int colOrderTime = 0;
        private int colRemarks = 0;
        private int colExchangeCode = 0;
        private int colInstrumentType = 0;
        private int colExpiryDate = 0;
        private int colStrikePrice = 0;
        private int colOptionType = 0;
        private int colUserId = 0;
        private int colOpenClose = 0;
        private int colCoverUncover = 0;
        private int colProClient = 0;
        private int colScripCode = 0;
        private int colOMSId = 0;
        private int colOrderEntryTime = 0;
        private int colEOMSID = 0;
        private int colBookingRef = 0;
        private int colUniqueId = 0;
        private int colAliasId = 0;
        private int colBasketId = 0;
        private int colLocationId = 0;
        private int colProductType = 0;
        private int colMktSegId = 0;
        private int colHandlingInst = 0;
        /// <summary>
        /// Chooses the column mapping in SetColumnIndices and, cast to TradeType, the tag list in
        /// ConvertToXML, so the same integer is read as both a TradeParam and a TradeType value.
        /// </summary>
        private int iSkeletonId = 0;

        /// <summary>
        /// Set to true only when both MSMQIPTrade and MSMQNameTrade are non-empty. Callers can read
        /// it through QueueDefinedInConfig before they send anything.
        /// </summary>
        private bool blQueueDefinedInConfig = false;
        public bool QueueDefinedInConfig { get { return blQueueDefinedInConfig; } }
        /// <summary>
        /// Opening and closing element that ConvertToXML wraps around the 39 field elements of each
        /// message.
        /// </summary>
        private string XMLRootNode = "<trade>";
        private string XMLEndNode = "</trade>";
        private string ConnStr = string.Empty;
        MATCH.Logger.FileLogger fileLogger;
        /// <summary>
        /// Routing key handed from SetColumnIndices to Write. It starts at -3, and SetColumnIndices
        /// sets it back to -3 when mapping a record throws.
        /// </summary>
        int n_ExNo = -3;
        string File_MemberCode = string.Empty;
        /// <summary>
        /// Fixed when the object is built, so every log line from this instance goes to the file
        /// dated on the day of construction, however long the process runs.
        /// </summary>
        string sMSMQLogPath = string.Empty;

        /// <summary>
        /// Reads the queue address from app settings, stores the skeleton id and connection string,
        /// and opens a file logger under the MSMQLog folder next to the executable, creating the
        /// folder first if it is missing.
        /// </summary>
        public ProcessSTP(int SkeletonId, string Conn)
        {
            try
            {
                objMSMQInfo = new MessageQueue();
                objMSMQInfo.Formatter = new TradeSimulator.FormatterMain();

                string MSMQIP = string.Empty;
                string MSMQName = string.Empty;

                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MSMQIPTrade"]))
                {
                    MSMQIP = ConfigurationManager.AppSettings["MSMQIPTrade"];
                }
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MSMQNameTrade"]))
                {
                    MSMQName = ConfigurationManager.AppSettings["MSMQNameTrade"];
                }

                // The path is built even when a setting is missing. A host "host" and queue name
                // "trades" give "FormatName:DIRECT=TCP:host\trades"; with both settings empty the
                // path is just "FormatName:DIRECT=TCP:\".
                objMSMQInfo.Path = "FormatName:DIRECT=TCP:" + MSMQIP + @"\" + MSMQName;

                // Only this check records whether the queue is really configured; the path above
                // is assigned in either case.
                if (MSMQIP.Length > 0 && MSMQName.Length > 0)
                {
                    blQueueDefinedInConfig = true;
                }



                ConnStr = Conn;
                iSkeletonId = SkeletonId;
                // For a start on 5 March 2024 this gives <startup folder>\MSMQLog\Log20240305.txt.
                sMSMQLogPath = Application.StartupPath + "\\MSMQLog\\Log" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                if (!Directory.Exists(Application.StartupPath + "\\MSMQLog"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\MSMQLog");
                }
                // Created last, after its folder exists, because FileLogger receives the full file
                // path.
                fileLogger = new FileLogger(sMSMQLogPath);
            }
            catch (Exception ex)
            {
                fileLogger.Write(ex.Message.ToString());
            }
        }//ProcessSTP()

        /// <summary>
        /// Returns a 39-entry array whose positions match the tag names from InitXMLtag, and sets
        /// n_ExNo to the route that Write will follow. Which objData index feeds which position
        /// depends on iSkeletonId. A short record, a null entry or a value that will not convert
        /// throws; the catch logs it and the array comes back with only the positions filled before
        /// the failure.
        /// </summary>
        public string[] SetColumnIndices(object[] objData)
        {
            string[] STPFileFormatCol = new string[39];
            try
            {
                // Times are sent as seconds since this moment, computed by plain subtraction with
                // no time-zone adjustment. A value of 1970-01-02 00:01:30 gives 86490, and
                // fractions of a second appear as decimals.
                DateTime Start01011970 = new DateTime(1970, 1, 1, 0, 0, 0);

                switch (iSkeletonId)
                {
                    case (int)TradeParam.NSEDERIVATIVES:
						case (int)TradeParam.NSEDERIVATIVES_AMD:

						// Formatting to "dd MMM yyyy" and parsing back drops the time of day. 23
						// Jul 2015 15:30 becomes 23 Jul 2015 00:00 before it is turned into
						// seconds. Both steps use the current culture.
						DateTime ExpiryDate = Convert.ToDateTime(Convert.ToDateTime(objData[6]).ToString("dd MMM yyyy"));
						// An "A" in objData[11] maps to 17 and anything else to -1. Write computes
						// the same value again and passes it to Comp_MemberCode as the trade
						// status.
						Int16 nOpenClose = Convert.ToInt16((objData[11].ToString() == "A") ? "17" : "-1");

						n_ExNo = (int)TradeParam.NSE_FO;

						// Position 0 becomes the nMessageCode element, so every NSE and CDX
						// message carries 2222 as its message code.
						STPFileFormatCol[0] = Convert.ToString(2222); //type	//2222, 
						STPFileFormatCol[1] = objData[14].ToString(); //userid	//40874, 
						STPFileFormatCol[2] = objData[0].ToString(); //OrderLog Record ID	//2, 
						STPFileFormatCol[3] = objData[5].ToString(); //Order Number	//6239180120, 
						STPFileFormatCol[4] = string.Empty; //transaction id - not used
						STPFileFormatCol[5] = objData[3].ToString(); //price	//48.7, 
						STPFileFormatCol[6] = objData[1].ToString(); //Buy Sell Indicator	//32, 
						STPFileFormatCol[7] = objData[9].ToString(); //Trade Quantity	//250, 
						STPFileFormatCol[8] = objData[10].ToString(); //volume	//200, 
						STPFileFormatCol[9] = "GI"; //NEAT user id/ Dealer ID/ Trader ID - not used
						STPFileFormatCol[10] = 0.ToString(); //BSE Brokerage - not used
						STPFileFormatCol[11] = string.Empty; //sqoff - not used
						STPFileFormatCol[12] = "N"; //market type - no fixed value to assign yet
						STPFileFormatCol[13] = string.Empty; //Client Id
						STPFileFormatCol[14] = objData[14].ToString(); //partcipant code - (BUY TM ID) //40874
						// Positions 15 and 16 both come from objData[15]. An empty source gives an
						// empty element instead of a conversion error.
						STPFileFormatCol[15] = (objData[15].ToString() != "" ? (Convert.ToDateTime(objData[15]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396, 
						STPFileFormatCol[16] = (objData[15].ToString() != "" ? (Convert.ToDateTime(objData[15]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396,
						STPFileFormatCol[17] = string.Empty; //custom field in the trade file - not used
						STPFileFormatCol[18] = "NSE"; //exchange name
						STPFileFormatCol[19] = objData[4].ToString(); //instrument id	//68459, 
						STPFileFormatCol[20] = (ExpiryDate - Start01011970).TotalSeconds.ToString(); //1437587400, 
						STPFileFormatCol[21] = objData[7].ToString(); //strike Price	//0, 
						STPFileFormatCol[22] = objData[8].ToString(); //optin type-CE/PE - not used

						STPFileFormatCol[23] = string.Empty; //segment
						STPFileFormatCol[24] = objData[12].ToString(); //open close	//0, 
						STPFileFormatCol[25] = objData[13].ToString(); //cover uncover	//2, 
						STPFileFormatCol[26] = "2"; //Buy TM = 2	//2, 
						STPFileFormatCol[27] = 0.ToString(); //order id- NEAT ORDER NO
						STPFileFormatCol[28] = string.Empty; //total trade quantity
						STPFileFormatCol[29] = string.Empty; //reserved filed 1
						STPFileFormatCol[30] = Convert.ToString(nOpenClose);
						STPFileFormatCol[31] = Convert.ToString(2222); //PCA ActiveClient = 2222
						// Only a 21-entry record supplies position 32 from objData[17]; records of
						// any other length get "NSE".
						STPFileFormatCol[32] = objData.Length == 21 ? objData[17].ToString() : "NSE";

						STPFileFormatCol[33] = objData[2].ToString(); //USER REMARKS
                        STPFileFormatCol[34] = string.Empty;
                        STPFileFormatCol[35] = string.Empty;
                        STPFileFormatCol[36] = string.Empty;
						STPFileFormatCol[37] = string.Empty; //98000023
						STPFileFormatCol[38] = string.Empty; //nnf address

						break; //NSE DERIVATIVES


                    // Uses the same column layout as the NEAT derivatives case above. It differs
                    // only in keeping the time of day in the expiry value and in routing to
                    // NSE_CASH.
                    case (int)TradeParam.NSECASH:
					case (int)TradeParam.NSECASH_AMD:

						// No date-only round trip here, so an expiry of 23 Jul 2015 15:30 keeps
						// its 15:30 in the seconds value.
						ExpiryDate = Convert.ToDateTime(objData[6]);
						nOpenClose = Convert.ToInt16((objData[11].ToString() == "A") ? "17" : "-1");

						n_ExNo = (int)TradeParam.NSE_CASH;

						STPFileFormatCol[0] = Convert.ToString(2222);//type	//2222
						STPFileFormatCol[1] = objData[14].ToString(); //userid	//40874, 
						STPFileFormatCol[2] = objData[0].ToString(); //OrderLog Record ID	//2, 
						STPFileFormatCol[3] = objData[5].ToString(); //Order Number	//6239180120, 
						STPFileFormatCol[4] = string.Empty; //transaction id - not used
						STPFileFormatCol[5] = objData[3].ToString(); //price	//48.7, 
						STPFileFormatCol[6] = objData[1].ToString(); //Buy Sell Indicator	//32, 
						STPFileFormatCol[7] = objData[9].ToString(); //Trade Quantity	//250, 
						STPFileFormatCol[8] = objData[10].ToString(); //volume	//200, 
						STPFileFormatCol[9] = "GI"; //NEAT user id/ Dealer ID/ Trader ID - not used
						STPFileFormatCol[10] = 0.ToString(); //BSE Brokerage - not used
						STPFileFormatCol[11] = string.Empty; //sqoff - not used
						STPFileFormatCol[12] = "N"; //market type - no fixed value to assign yet
						STPFileFormatCol[13] = string.Empty; //Client Id
						STPFileFormatCol[14] = objData[14].ToString(); //partcipant code - (BUY TM ID) //40874
						STPFileFormatCol[15] = (objData[15].ToString() != "" ? (Convert.ToDateTime(objData[15]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396, 
						STPFileFormatCol[16] = (objData[15].ToString() != "" ? (Convert.ToDateTime(objData[15]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396,
						STPFileFormatCol[17] = string.Empty; //custom field in the trade file - not used
						STPFileFormatCol[18] = "NSE"; //exchange name
						STPFileFormatCol[19] = objData[4].ToString(); //instrument id	//68459, 
						STPFileFormatCol[20] = (ExpiryDate - Start01011970).TotalSeconds.ToString(); //1437587400, 
						STPFileFormatCol[21] = objData[7].ToString(); //strike Price	//0, 
						STPFileFormatCol[22] = objData[8].ToString(); //optin type-CE/PE - not used

						STPFileFormatCol[23] = string.Empty; //segment - not used;
						STPFileFormatCol[24] = objData[12].ToString(); //open close	//0, 
						STPFileFormatCol[25] = objData[13].ToString(); //cover uncover	//2, 
						STPFileFormatCol[26] = "2"; //BUY TM = 2	//2, 
						STPFileFormatCol[27] = 0.ToString(); //order id- NEAT ORDER NO - not used;
						STPFileFormatCol[28] = string.Empty; //total trade quantity; - not used;
						STPFileFormatCol[29] = string.Empty; //reserved filed 1; - not used;
						STPFileFormatCol[30] = Convert.ToString(nOpenClose);
						STPFileFormatCol[31] = Convert.ToString(2222); //Pro client = 2222
						STPFileFormatCol[32] = objData.Length == 21 ? objData[17].ToString() : "NSE";
						STPFileFormatCol[33] = objData[2].ToString(); //USER REMARKS //2, 
                        STPFileFormatCol[34] = string.Empty;
                        STPFileFormatCol[35] = string.Empty;
                        STPFileFormatCol[36] = string.Empty;
						STPFileFormatCol[37] = string.Empty; //98000023
						STPFileFormatCol[38] = string.Empty; //nnf address
						break; //NSE_CASH

                    // CTCL layout: user id at index 23, order number at 3, instrument at 2, expiry
                    // at 4, side at 13, quantities at 14 and 15, participant at 18. Routed as
                    // NSE_FO, but not as a NEAT skeleton, so Write takes its NOTIS path.
                    case (int)TradeParam.NSEDERIVATIVES_WITH_CTCL:

                        n_ExNo = (int)TradeParam.NSE_FO;
                        STPFileFormatCol[0] = Convert.ToString(2222);//type	//2222
                        STPFileFormatCol[1] = objData[23].ToString(); //userid	//40874
                        STPFileFormatCol[2] = objData[0].ToString(); //OrderLog Record ID	//2
                        STPFileFormatCol[3] = objData[3].ToString(); //Order Number	//6239180120
                        STPFileFormatCol[4] = string.Empty; //transaction id - not used
                        STPFileFormatCol[5] = string.Empty;
                        // Side code "1" becomes "B"; every other value, including an empty one,
                        // becomes "S".
                        STPFileFormatCol[6] = ((objData[13].ToString() == "1") ? "B" : "S");
                        STPFileFormatCol[7] = objData[14].ToString();
                        STPFileFormatCol[8] = objData[15].ToString();
                        STPFileFormatCol[9] = string.Empty;
                        STPFileFormatCol[10] = 0.ToString();
                        STPFileFormatCol[11] = string.Empty;
                        // Both outcomes write "N". The Convert.ToInt32 call still runs, so a
                        // non-numeric objData[10] sends the whole record to the catch.
                        STPFileFormatCol[12] = ((Convert.ToInt32(objData[10].ToString()) == (int)MarketTypes.NORMAL) ? "N" : "N");
                        STPFileFormatCol[13] = string.Empty;
                        STPFileFormatCol[14] = objData[18].ToString();
                        STPFileFormatCol[15] = (objData[22].ToString() != "" ? (Convert.ToDateTime(objData[21]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396, 
                        STPFileFormatCol[16] = string.Empty;
                        STPFileFormatCol[17] = string.Empty;
                        STPFileFormatCol[18] = "NSE";
                        STPFileFormatCol[19] = objData[2].ToString();
                        STPFileFormatCol[20] = (Convert.ToDateTime(objData[4]) - Start01011970).TotalSeconds.ToString();
                        STPFileFormatCol[21] = objData[5].ToString();
                        STPFileFormatCol[22] = objData[6].ToString();
                        STPFileFormatCol[23] = objData[11].ToString();
                        STPFileFormatCol[24] = objData[19].ToString();
                        STPFileFormatCol[25] = objData[20].ToString();
                        STPFileFormatCol[26] = objData[16].ToString();
                        STPFileFormatCol[27] = 0.ToString();
                        STPFileFormatCol[28] = string.Empty;
                        // Position 29 repeats the expiry seconds from objData[4] that position 20
                        // holds.
                        STPFileFormatCol[29] = (Convert.ToDateTime(objData[4]) - Start01011970).TotalSeconds.ToString();
                        STPFileFormatCol[30] = string.Empty;
                        STPFileFormatCol[31] = string.Empty;
                        STPFileFormatCol[32] = string.Empty;
                        STPFileFormatCol[33] = objData[17].ToString();
                        STPFileFormatCol[34] = string.Empty;
                        STPFileFormatCol[35] = string.Empty;
                        STPFileFormatCol[36] = string.Empty;
                        STPFileFormatCol[37] = string.Empty;
                        STPFileFormatCol[38] = string.Empty;
                        break; // DERIVATIVES WITH CTCL
                    // Cash, currency, their amendments and NOTIS online derivatives share this
                    // layout and all route as NSE_FO. Write therefore reads their status from
                    // objData[1] and sends them only when NOTISAPITrade is "Y".
                    case (int)TradeParam.NSECASH_WITH_CTCL:
                    case (int)TradeParam.NSECURRENCY_WITH_CTCL:
                    case (int)TradeParam.NSECASH_CTCL_AMD:
                    case (int)TradeParam.NSECURRENCY_CTCL_AMD:
                    case (int)TradeParam.NSEDERIVATIVES_NOTIS_ONLINE:
                        n_ExNo = (int)TradeParam.NSE_FO;
                        STPFileFormatCol[0] = Convert.ToString(2222);//type	//2222
                        STPFileFormatCol[1] = objData[23].ToString(); //userid	//40874
                        STPFileFormatCol[2] = objData[0].ToString(); //OrderLog Record ID	//2
                        STPFileFormatCol[3] = objData[3].ToString(); //Order Number	//6239180120
                        STPFileFormatCol[4] = string.Empty; //transaction id - not used
                        STPFileFormatCol[5] = string.Empty;
                        STPFileFormatCol[6] = ((objData[13].ToString() == "1") ? "B" : "S");
                        STPFileFormatCol[7] = objData[14].ToString();
                        STPFileFormatCol[8] = objData[15].ToString();
                        // Unlike the derivatives CTCL case, position 9 carries the fixed value
                        // "NO".
                        STPFileFormatCol[9] = "NO";
                        STPFileFormatCol[10] = 0.ToString();
                        STPFileFormatCol[11] = string.Empty;
                        STPFileFormatCol[12] = ((Convert.ToInt32(objData[10].ToString()) == (int)MarketTypes.NORMAL) ? "N" : "N");
                        STPFileFormatCol[13] = string.Empty;
                        STPFileFormatCol[14] = objData[18].ToString();
                        STPFileFormatCol[15] = (objData[21].ToString() != "" ? (Convert.ToDateTime(objData[21]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396, 
                        // The order time at position 16 comes from objData[25], a separate column
                        // from the trade time at objData[21].
                        STPFileFormatCol[16] = (objData[25].ToString() != "" ? (Convert.ToDateTime(objData[25]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396,
                        STPFileFormatCol[17] = string.Empty;
                        STPFileFormatCol[18] = "NSE";
                        STPFileFormatCol[19] = objData[2].ToString();
                        STPFileFormatCol[20] = (Convert.ToDateTime(objData[4]) - Start01011970).TotalSeconds.ToString();
                        STPFileFormatCol[21] = objData[5].ToString();
                        STPFileFormatCol[22] = objData[6].ToString();
                        STPFileFormatCol[23] = objData[11].ToString();
                        STPFileFormatCol[24] = objData[19].ToString();
                        STPFileFormatCol[25] = objData[20].ToString();
                        STPFileFormatCol[26] = objData[16].ToString();
                        STPFileFormatCol[27] = 0.ToString();
                        STPFileFormatCol[28] = string.Empty;
                        STPFileFormatCol[29] = string.Empty;
                        // Position 30 carries objData[1], the same column Write reads as the trade
                        // status on the NOTIS path.
                        STPFileFormatCol[30] = objData[1].ToString();
                        STPFileFormatCol[31] = objData[24].ToString();

                        // The unique id at position 32 is an optional trailing column. Cash
                        // records carry it at index 27 only when they have 31 entries, currency
                        // records at index 26 only when they have 30 entries, and every other
                        // record leaves it empty.
                        if (iSkeletonId == (int)TradeParam.NSECASH_WITH_CTCL || iSkeletonId == (int)TradeParam.NSECASH_CTCL_AMD)
                        {
                            STPFileFormatCol[32] = objData.Length == 31 ? objData[27].ToString() : string.Empty;
                        }
                        else if (iSkeletonId == (int)TradeParam.NSECURRENCY_WITH_CTCL || iSkeletonId == (int)TradeParam.NSECURRENCY_CTCL_AMD)
                        {
                            STPFileFormatCol[32] = objData.Length == 30 ? objData[26].ToString() : string.Empty;
                        }
                        else
                        {
                            STPFileFormatCol[32] = string.Empty;
                        }
                       
                        STPFileFormatCol[33] = objData[17].ToString();
                        STPFileFormatCol[34] = string.Empty;
                        STPFileFormatCol[35] = string.Empty;
                        STPFileFormatCol[36] = string.Empty;
                        STPFileFormatCol[37] = string.Empty;
                        STPFileFormatCol[38] = string.Empty;
                        break; // NSECASH WITH CTCL

                    // These four skeletons share the CTCL layout but route as NSE_CASH. Their
                    // status therefore comes from objData[1] on the NOTIS path, not from
                    // objData[11].
                    case (int)TradeParam.NSEDERIVATIVES_WITHOUT_CTCL:
                    case (int)TradeParam.NSEDERIVATIVES_OPTCTCL_AMD:
					case (int)TradeParam.NSEDERIVATIVES_WITHOUT_CTCL_AMD:
                    case (int)TradeParam.NSECURRENCY_NOTIS_ONLINE:

						n_ExNo = (int)TradeParam.NSE_CASH;
						STPFileFormatCol[0] = Convert.ToString(2222);//type	//2222
						STPFileFormatCol[1] = objData[23].ToString(); //userid	//40874
						STPFileFormatCol[2] = objData[0].ToString(); //OrderLog Record ID	//2
						STPFileFormatCol[3] = objData[3].ToString(); //Order Number	//6239180120
						STPFileFormatCol[4] = string.Empty; //transaction id - not used
						STPFileFormatCol[5] = string.Empty;
						STPFileFormatCol[6] = ((objData[13].ToString() == "1") ? "B" : "S");
						STPFileFormatCol[7] = objData[14].ToString();
						STPFileFormatCol[8] = objData[15].ToString();
						STPFileFormatCol[9] = "NO";
						STPFileFormatCol[10] = 0.ToString();
						STPFileFormatCol[11] = string.Empty;
						STPFileFormatCol[12] = ((Convert.ToInt32(objData[10].ToString()) == (int)MarketTypes.NORMAL) ? "N" : "N");
						// The client id at position 13 and the alias id at position 33 both come
						// from objData[17].
						STPFileFormatCol[13] = objData[17].ToString(); //user id
						STPFileFormatCol[14] = objData[18].ToString();
						STPFileFormatCol[15] = (objData[21].ToString() != "" ? (Convert.ToDateTime(objData[21]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396, 
						STPFileFormatCol[16] = (objData[25].ToString() != "" ? (Convert.ToDateTime(objData[25]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396,
						STPFileFormatCol[17] = string.Empty;
                        STPFileFormatCol[18] = "NSE";
						STPFileFormatCol[19] = objData[2].ToString();
						STPFileFormatCol[20] = (Convert.ToDateTime(objData[4]) - Start01011970).TotalSeconds.ToString();
						STPFileFormatCol[21] = objData[5].ToString();
						STPFileFormatCol[22] = objData[6].ToString();
						STPFileFormatCol[23] = objData[11].ToString();
						STPFileFormatCol[24] = objData[19].ToString();
						STPFileFormatCol[25] = objData[20].ToString();
						// A numeric objData[16] of 1 gives "C" and any other number gives "P"; a
						// non-numeric value throws and ends the mapping.
						STPFileFormatCol[26] = Convert.ToInt32(objData[16].ToString()) == 1 ? "C" : "P";	//call/ put;
						STPFileFormatCol[27] = 0.ToString();
						STPFileFormatCol[28] = string.Empty;
						STPFileFormatCol[29] = (Convert.ToDateTime(objData[4]) - Start01011970).TotalSeconds.ToString();
						STPFileFormatCol[30] = objData[1].ToString();
						STPFileFormatCol[31] = objData[24].ToString();
						// Only the two amendment skeletons read the optional unique id, and only
						// from a 31-entry record.
						if (iSkeletonId == (int)TradeParam.NSEDERIVATIVES_OPTCTCL_AMD || iSkeletonId == (int)TradeParam.NSEDERIVATIVES_WITHOUT_CTCL_AMD)
						{
							STPFileFormatCol[32] = objData.Length == 31 ? objData[27].ToString() : string.Empty;
						}
						else
						{
								STPFileFormatCol[32] = string.Empty;
						}

						STPFileFormatCol[33] = objData[17].ToString();
						STPFileFormatCol[34] = string.Empty;
						STPFileFormatCol[35] = string.Empty;
						STPFileFormatCol[36] = string.Empty;
						STPFileFormatCol[37] = string.Empty;
						STPFileFormatCol[38] = string.Empty;
						break;
                    // This branch records BSETradeParam positions in the col fields instead of
                    // filling the array, so the 39 entries stay null. It does not assign n_ExNo
                    // either, so Write routes on whatever value the field already holds.
                    case (int)TradeParam.BSE:
                    case (int)TradeParam.BSE_DB:
                        //New ALGO parameter
                        colMessageCode = -1;
                        colOrderNumber = (int)BSETradeParam.LasteditTime;
                        colTradeNumber = (int)BSETradeParam.unit;
                        colSymbol = (int)BSETradeParam.exchangeScheme;
                        colSeries = -1;
                        colDealerId = -1;
                        colBuyOrSell = (int)BSETradeParam.orderSide;
                        colTradedQty = (int)BSETradeParam.tradeQuantity;
                        colTradedPrice = (int)BSETradeParam.tradedPrice;
                        colBrokerageType = -1;
                        colBrokerage = -1;
                        colDelOrSqroff = -1;
                        colMarketType = -1;
                        colClientId = (int)BSETradeParam.clientId;
                        colParticipantCode = (int)BSETradeParam.member;
                        colTradedTime = (int)BSETradeParam.LasteditTime;
                        colOrderTime = (int)BSETradeParam.LasteditTime;
                        colRemarks = -1;
                        colExchangeCode = (int)BSETradeParam.unit;
                        colInstrumentType = (int)BSETradeParam.symbolSubType;
                        colExpiryDate = -1;
                        colStrikePrice = -1;
                        colOptionType = -1;
                        colUserId = -1;
                        colOpenClose = -1;
                        colCoverUncover = -1;
                        colProClient = (int)BSETradeParam.buyorderlink;
                        colScripCode = (int)BSETradeParam.symbol;
                        colOMSId = -1;
                        colOrderEntryTime = (int)BSETradeParam.LasteditTime;
                        colEOMSID = -1;
                        colBookingRef = -1;
                        colUniqueId = -1;
                        colAliasId = -1;
                        colBasketId = -1;
                        colLocationId = -1;
                        colProductType = -1;
                        colMktSegId = -1;
                        colHandlingInst = -1;
                        break;

                    // The CDX layout holds several pairs of alternative columns: the first is used
                    // when it is non-empty, otherwise the second. Index 44 is read, so the record
                    // needs at least 45 entries or the mapping fails in the catch.
                    case (int)TradeParam.CDX:
						n_ExNo = (int)TradeParam.NSE_CDX;
						STPFileFormatCol[0] = Convert.ToString(2222);//type	//2222
						// The user id comes from objData[32], or from objData[33] when 32 is
						// empty.
						STPFileFormatCol[1] = ((objData[32].ToString() == string.Empty) ? objData[33].ToString() : objData[32].ToString()); //userid	//40874
						STPFileFormatCol[2] = objData[0].ToString(); //OrderLog Record ID	//2
						STPFileFormatCol[3] = objData[5].ToString(); //Order Number	//6239180120
						STPFileFormatCol[4] = string.Empty; //transaction id - not used
						STPFileFormatCol[5] = string.Empty;
						// The side depends on which alternative supplied the user id: a filled
						// objData[32] gives "B", an empty one gives "S".
						STPFileFormatCol[6] = ((objData[32].ToString() == string.Empty) ? "S" : "B");
						STPFileFormatCol[7] = objData[14].ToString();
						STPFileFormatCol[8] = objData[12].ToString();
						STPFileFormatCol[9] = string.Empty;
						STPFileFormatCol[10] = 0.ToString();
						STPFileFormatCol[11] = string.Empty;
						STPFileFormatCol[12] = "N";
						STPFileFormatCol[13] = string.Empty;
						// The participant code comes from objData[20], or from objData[22] when 20
						// is empty.
						STPFileFormatCol[14] = ((objData[20].ToString() == string.Empty) ? objData[22].ToString() : objData[20].ToString());
						STPFileFormatCol[15] = (objData[13].ToString() != "" ? (Convert.ToDateTime(objData[13]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396, 
						STPFileFormatCol[16] = (objData[44].ToString() != "" ? (Convert.ToDateTime(objData[44]) - Start01011970).TotalSeconds.ToString().Trim() : string.Empty); //35994334396,
						// The remarks come from objData[34], else objData[35]. Any casing of "own"
						// is written as "OWN", and other text is kept as it stands. When both are
						// empty, position 17 stays null and becomes an empty element and an empty
						// log value.
						if (objData[34].ToString() != "")
						{
							STPFileFormatCol[17] = ((objData[34].ToString().ToUpper().Trim() == "OWN") ? "OWN" : objData[34].ToString());
						}
						else if (objData[35].ToString() != "")
						{
							STPFileFormatCol[17] = ((objData[35].ToString().ToUpper().Trim() == "OWN") ? "OWN" : objData[35].ToString());
						}
						// CDX messages carry "BSE-CDX" as the exchange code, where all NSE
						// skeletons carry "NSE".
						STPFileFormatCol[18] = "BSE-CDX";
                        STPFileFormatCol[19] = objData[4].ToString();
						STPFileFormatCol[20] = (Convert.ToDateTime(objData[6]) - Start01011970).TotalSeconds.ToString();
						STPFileFormatCol[21] = objData[7].ToString();
						STPFileFormatCol[22] = objData[8].ToString();
						// The user id at position 23 comes from objData[30], or from objData[31]
						// when 30 is empty.
						STPFileFormatCol[23] = ((objData[30].ToString() == string.Empty) ? objData[31].ToString() : objData[30].ToString());
						STPFileFormatCol[24] = "Open";
						// The cover/uncover value comes from objData[24], or from objData[25] when
						// 24 is empty.
						STPFileFormatCol[25] = ((objData[24].ToString() == string.Empty) ? objData[25].ToString() : objData[24].ToString());
						// This tests the first non-empty of objData[34] and objData[35], as the
						// remarks fields above do.
						STPFileFormatCol[26] = ((((objData[34].ToString() == "") ? objData[35].ToString() : objData[34].ToString()).ToUpper().Trim() == "OWN")) ? "P" : "C";	//call/ put;
						STPFileFormatCol[27] = 0.ToString();
						STPFileFormatCol[28] = string.Empty;
						STPFileFormatCol[29] = (Convert.ToDateTime(objData[6]) - Start01011970).TotalSeconds.ToString(); ;
						STPFileFormatCol[30] = string.Empty;
						STPFileFormatCol[31] = string.Empty;
						STPFileFormatCol[32] = string.Empty;
						// The alias id at position 33 repeats the remarks rule used for position
						// 17, so the two positions always hold the same text.
						if (objData[34].ToString() != "")
						{
							STPFileFormatCol[33] = ((objData[34].ToString().ToUpper().Trim() == "OWN") ? "OWN" : objData[34].ToString());
						}
						else if (objData[35].ToString() != "")
						{
							STPFileFormatCol[33] = ((objData[35].ToString().ToUpper().Trim() == "OWN") ? "OWN" : objData[35].ToString());
						}
						STPFileFormatCol[34] = string.Empty;
						STPFileFormatCol[35] = string.Empty;
						STPFileFormatCol[36] = string.Empty;
						STPFileFormatCol[37] = string.Empty;
						STPFileFormatCol[38] = string.Empty;
						break; // CDX
                }
            }
            catch (Exception ex)
            {
                fileLogger.Write(ex.Message.ToString());
                // A record that failed to map is not routed to any send rule by Write.
                n_ExNo = -3;
            }
            // Returned in every case. After a caught failure the array may be only partly filled,
            // and n_ExNo has been reset.
            return STPFileFormatCol;
        }//SetColumnIndices()

        /// <summary>
        /// Maps one record and sends it when its status qualifies. PendingTrade = "Y" lets statuses
        /// 11 and 12 through on the NOTIS paths as well as 17. NOTISAPITrade = "Y" enables those
        /// paths. A null record throws on Length and the exception is only logged.
        /// </summary>
        public void Write(object[] objData)
        {
            try
            {
                string Db_MemberCode = string.Empty;
                string strPendingTrade = string.Empty;
                string strOnlineNNFTrades = string.Empty;
                int Trade_Status = -3;

                // Both settings are compared later with the exact, case-sensitive string "Y". A
                // missing key leaves the value empty, which turns the option off.
                if (ConfigurationManager.AppSettings["PendingTrade"] != null)
                {
                    strPendingTrade = ConfigurationManager.AppSettings["PendingTrade"];
                }

                if (ConfigurationManager.AppSettings["NOTISAPITrade"] != null)
                {
                    strOnlineNNFTrades = ConfigurationManager.AppSettings["NOTISAPITrade"];
                }

                // An empty record is skipped without calling SetColumnIndices, so n_ExNo keeps its
                // earlier value.
                if (objData.Length != 0)
                {
                    // The 39-entry array created here is replaced at once by the one that
                    // SetColumnIndices returns.
                    string[] TemArr = new string[39];
                    TemArr = SetColumnIndices(objData);
					// n_ExNo was set by the SetColumnIndices call just above, so this switch must
					// stay after that call.
					switch ((int)n_ExNo)
					{
						case (int)TradeParam.NSE_FO:

							#region Derivative Trades

							// Only the NEAT skeletons take their status from objData[11],
							// converted to 17 or -1 in the same way as in SetColumnIndices.
							if (iSkeletonId == (int)TradeParam.NSEDERIVATIVES || iSkeletonId == (int)TradeParam.NSEDERIVATIVES_AMD)
							{
								Int16 nOpenClose = Convert.ToInt16((objData[11].ToString() == "A") ? "17" : "-1");
								// Comp_MemberCode receives either 17 or -1 here. It returns 17 for
								// "A" records and -3 for all others, since the member-code and
								// pro/client checks apply only to status 11.
								Trade_Status = Comp_MemberCode(Db_MemberCode, "-1", "-1", nOpenClose.ToString());
							}
							// A trade sent here is not sent again by the NOTIS branch below.
							if (Trade_Status == 17)
							{
								if (iSkeletonId == (int)TradeParam.NSEDERIVATIVES || iSkeletonId == (int)TradeParam.NSEDERIVATIVES_AMD)
								{
									string sContent = ConvertToXML(TemArr);
									Send(sContent, TemArr);
								}
							}
							else if (strOnlineNNFTrades == "Y")
							{
								// On the NOTIS path the status is read from objData[1]. A
								// non-numeric value throws and the record is logged, not sent.
								Trade_Status = Convert.ToInt32(objData[1]);
								if (strPendingTrade == "Y")
								{
									// With pending trades enabled, statuses 17, 11 and 12 are
									// sent; for example, a status of 12 is sent here but not in
									// the else branch below.
									switch (Trade_Status)
									{
										case 17:
										case 11:
										case 12:
											string sContent = ConvertToXML(TemArr);
											Send(sContent, TemArr);
											break;
									}
								}
								else
								{
									// Without pending trades only status 17 is sent.
									if (Trade_Status == 17)
									{
										string sContent = ConvertToXML(TemArr);
										Send(sContent, TemArr);
									}
								}
							}

							#endregion
							break;
						case (int)TradeParam.NSE_CASH:

							#region Cash Trades

							// Plain cash skeletons get their status from objData[11] in the same
							// way as the NEAT derivatives above.
							if (iSkeletonId == (int)TradeParam.NSECASH || iSkeletonId == (int)TradeParam.NSECASH_AMD)
							{
								Int16 nOpenClose = Convert.ToInt16((objData[11].ToString() == "A") ? "17" : "-1");
								Trade_Status = Comp_MemberCode(Db_MemberCode, "-1", "-1", nOpenClose.ToString());
							}
							if (Trade_Status == 17)
							{
								if (iSkeletonId == (int)TradeParam.NSECASH || iSkeletonId == (int)TradeParam.NSECASH_AMD)
								{
									string sContent = ConvertToXML(TemArr);
									Send(sContent, TemArr);
								}
							}
							// A trade sent here is not sent again by the NOTIS branch. For
							// skeletons other than plain cash, that branch reads the status from
							// objData[1], as the derivative path does.
							else if (strOnlineNNFTrades == "Y")
							{
								// Plain cash records keep the -3 from Comp_MemberCode, which
								// matches neither the pending switch nor the 17 check, so the
								// NOTIS path never sends them.
								if (iSkeletonId != (int)TradeParam.NSECASH && iSkeletonId != (int)TradeParam.NSECASH_AMD)
								{
									Trade_Status = Convert.ToInt32(objData[1]);
								}
								if (strPendingTrade == "Y")
								{
									switch (Trade_Status)
									{
										case 17:
										case 11:
										case 12:
											string sContent = ConvertToXML(TemArr);
											Send(sContent, TemArr);
											break;
									}
								}
								else
								{
									if (Trade_Status == 17)
									{
										string sContent = ConvertToXML(TemArr);
										Send(sContent, TemArr);
									}
								}

							}
							#endregion
							break;
						case (int)TradeParam.NSE_CDX:

							// CDX uses its own flag: 1 means send and -3 means skip.
							int CDX_TradeStauts = -3;

							#region CDX Trades

							// The CDX status is read from objData[2]. Status 17 is always sent.
							if (Convert.ToInt32(objData[2]) == 17)
							{
								CDX_TradeStauts = 1;
							}
							else if (Convert.ToInt32(objData[2]) == 11)
							{
								// Status 11 is sent only when the first non-empty remarks column,
								// trimmed and upper-cased, equals "OWN"; for example, " own "
								// qualifies and "OWNER" does not.
								if ((((objData[34].ToString() == "") ? objData[35].ToString() : objData[34].ToString()).ToString().Trim().ToUpper() == "OWN".Trim()))
								{
									CDX_TradeStauts = 1;
								}
								else
								{
									CDX_TradeStauts = -3;
								}
							}
							else
							{
								CDX_TradeStauts = -3;
							}
							if (CDX_TradeStauts == 1)
							{
								string sContent = ConvertToXML(TemArr);
								Send(sContent, TemArr);
							}

							#endregion
							break;
						default:
							break;
					}

                }
            }
            catch (Exception ex)
            {
                fileLogger.Write(ex.Message.ToString());
            }
        }//Write()

        /// <summary>
        /// Sends the XML text as one message to the shared queue and, once that succeeds, logs the
        /// field values with Writetofile. A failure anywhere is logged and the record is dropped.
        /// </summary>
        private void Send(string bArray, string[] XMLTag)
        {
            try
            {
                // The XML string is the message body, and the formatter set below on the message
                // serializes it.
                System.Messaging.Message objMessage = new System.Messaging.Message(bArray);

                //read response queue from config file
                string responseQueueName = ConfigurationManager.AppSettings["MSMQClientName"];

                objMessage.Formatter = new TradeSimulator.FormatterMain();
                // The response queue is only attached to the message as its reply address; nothing
                // is read from it here.
                objMessage.ResponseQueue = new MessageQueue(responseQueueName);
                objMessage.Priority = MessagePriority.Normal;
                // UseJournalQueue keeps a copy of the sent message in the journal, and FullReceive
                // asks MSMQ for an acknowledgement when the message is received.
                objMessage.UseJournalQueue = true;
                objMessage.AcknowledgeType = AcknowledgeTypes.FullReceive;
                objMSMQInfo.Send(objMessage);
                // The shared queue is closed after every message, not once per instance.
                objMSMQInfo.Close();
                // Reached only when Send returned without throwing, so the file lists sent
                // messages only. The array already holds the entity-escaped values that
                // ConvertToXML wrote back into it.
                Writetofile(XMLTag);
            }
            catch (Exception ex)
            {
                fileLogger.Write(ex.Message.ToString());
            }
        }//Send()

        /// <summary>
        /// Writes one comma-separated line of the 39 values followed by the local time. A null
        /// field is written as an empty value.
        /// </summary>
        private void Writetofile(string[] XMLTag)
        {
            // Builds a line such as "2222,40874,2,...,,05-03-2024 02:15:07": each of the 39 values
            // is followed by a comma, and the timestamp closes the line.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < XMLTag.Length; i++)
            {
                sb.Append(XMLTag[i] + ",");
            }
            // "hh" is a 12-hour clock with no AM/PM marker, so 02:15 and 14:15 are written the
            // same way.
            sb.Append(DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss"));

            // One file per day under MSMQ, named with ddMMyyyy and chosen at each write. The error
            // log uses a separate folder and a yyyyMMdd name.
            string filenName = Application.StartupPath + "\\MSMQ\\Log" + System.DateTime.Now.ToString("ddMMyyyy") + ".txt";
            if (!Directory.Exists(Application.StartupPath + "\\MSMQ"))
            {
                Directory.CreateDirectory(Application.StartupPath + "\\MSMQ");
            }

            StreamWriter sw = null;
            try
            {
                // Opened in append mode, so lines from every message of the day accumulate in the
                // same file.
                sw = new StreamWriter(filenName, true);
                sw.WriteLine(sb.ToString());
            }
            finally
            {
                // Errors on close are swallowed. Errors while opening or writing reach the catch
                // in Send, after the message has already gone out.
                try
                {
                    if (sw != null)
                        sw.Close();
                }
                catch { }
            }
            
        }//Writetofile()

        /// <summary>
        /// Produces &lt;trade&gt;&lt;nMessageCode&gt;2222&lt;/nMessageCode&gt;...&lt;/trade&gt;
        /// with one element per tag, taking the value at the same index of objTrade. Null or empty
        /// values give empty elements, such as &lt;sRemarks&gt;&lt;/sRemarks&gt;.
        /// </summary>
        private string ConvertToXML(string[] objTrade)
        {
            StringBuilder sbMsg = new StringBuilder();

            // The skeleton id is reinterpreted as a TradeType. If that value matches no case in
            // InitXMLtag, the tag array is null and the loop below throws.
            TradeType tradetype = (TradeType)iSkeletonId;
            string[] XMLTag = InitXMLtag(tradetype);
            try
            {
                sbMsg.Append(XMLRootNode);

                // The loop runs over the tag list, so objTrade needs at least as many entries as
                // there are tags; both arrays have 39 here.
                for (int i = 0; i < XMLTag.Length; i++)
                {
                    string strNodeValue = objTrade[i];
                    if (!string.IsNullOrEmpty(strNodeValue))
                    {
                        // The ampersand must be replaced first; doing it later would turn the "&"
                        // of the entities already written into "&amp;".
                        strNodeValue = strNodeValue.Replace("&", "&amp;");
                        strNodeValue = strNodeValue.Replace("<", "&lt;");
                        strNodeValue = strNodeValue.Replace(">", "&gt;");
                        strNodeValue = strNodeValue.Replace("'", "&apos;");
                        strNodeValue = strNodeValue.Replace("\"", "&quot;");

                        // The escaped value is written back into the caller's array. Send later
                        // logs "A&B" as "A&amp;B".
                        objTrade[i] = strNodeValue;
                    }
                    else
                    {
                        strNodeValue = string.Empty;
                    }
                    // With tag "sRemarks" and value "x<y", this appends
                    // <sRemarks>x&lt;y</sRemarks>.
                    sbMsg.Append("<" + XMLTag[i] + ">" + strNodeValue + "</" + XMLTag[i] + ">");
                }
                sbMsg.Append(XMLEndNode);
            }
            catch (Exception e)
            {
                // Any failure is passed on to Write, whose catch logs it, so the record is not
                // sent.
                throw e;
            }
            return sbMsg.ToString();
        }//ConvertToXML()

        /// <summary>
        /// Serializes any object with XmlSerializer, leaving out the XML declaration.
        /// </summary>
        private string ConvertToXML(object obj)
        {
            try
            {
                string fintarg = string.Empty;
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // xmlns attributes to the root element.
                namespaces.Add(string.Empty, string.Empty);
                StringWriter fout = new StringWriter();
                XmlSerializer x = new XmlSerializer(obj.GetType());
                XmlWriter writer1 = XmlWriter.Create(fout, settings);
                x.Serialize(writer1, obj, namespaces);
                fintarg = fout.ToString();
                fout.Close();
                return fintarg;
            }
            catch (Exception e)
            {
                throw e;
            }
        }//ConvertToXML()

        /// <summary>
        /// Returns the 39 element names in the order SetColumnIndices fills its array, or null for
        /// any trade type that no case lists.
        /// </summary>
        private string[] InitXMLtag(TradeType tradetype)
        {
            string[] XMLTag = null;

            try
            {
                switch (tradetype)
                {
                    case TradeType.NSE_Derivative_NEAT_Trades:
                    case TradeType.NSE_Derivative_GIVEUP_Trades:
                    case TradeType.NSE_Currency_NSE_Currency_Trades:
                    case TradeType.NSE_Derivative_NOTIS_WITH_CTCL_Trades:
                    case TradeType.NSE_Currency_NOTIS_CTCL_Trades:
                    case TradeType.NSE_Currency_GIVEUP_Trades:
                    case TradeType.NSE_Derivative_NOTIS_WITHOUT_CTCL_Trades:
                    case TradeType.NSE_Derivative_NCMS_GIVEUP_Trades:
                    case TradeType.NSE_Derivative_NCMS_WITH_CTCL_Trades:
                    case TradeType.NSE_Derivatives_NCMS_WITHOUT_CTCL_Trades:
                    case TradeType.NSE_Currency_NCMS_GIVEUP_Trades:
                    case TradeType.NSE_Currency_NCMS_CTCL_Trades:
                    case TradeType.NSE_Derivative_NOTIS_Online_Trades:
                    case TradeType.NSE_Currency_NOTIS_Online_Trades:

                        // Each name labels the array value at the same index; for example, index
                        // 14 holds the participant code and index 20 the expiry seconds.
                        XMLTag = new string[39];
                        XMLTag[0] = "nMessageCode";
                        XMLTag[1] = "nOrderNumber";
                        XMLTag[2] = "nTradeNumber";
                        XMLTag[3] = "sSymbol";
                        XMLTag[4] = "sSeries";
                        XMLTag[5] = "sDealerId";
                        XMLTag[6] = "cBuyOrSell";
                        XMLTag[7] = "nTradedQty";
                        XMLTag[8] = "nTradedPrice";
                        XMLTag[9] = "cBrokerageType";
                        XMLTag[10] = "nBrokerage";
                        XMLTag[11] = "cDelOrSqroff";
                        XMLTag[12] = "sMarketType";
                        XMLTag[13] = "sClientId";
                        XMLTag[14] = "sParticipantCode";
                        XMLTag[15] = "nTradedTime";
                        XMLTag[16] = "nOrderTime";
                        XMLTag[17] = "sRemarks";
                        XMLTag[18] = "sExchangeCode";
                        XMLTag[19] = "sInstrumentType";
                        XMLTag[20] = "nExpiryDate";
                        XMLTag[21] = "nStrikePrice";
                        XMLTag[22] = "sOptionType";
                        XMLTag[23] = "nUserId";
                        XMLTag[24] = "sOpenClose";
                        XMLTag[25] = "sCoverUncover";
                        XMLTag[26] = "sProClient";
                        XMLTag[27] = "nScripCode";
                        XMLTag[28] = "nOMSId";
                        XMLTag[29] = "nOrderEntryTime";
                        XMLTag[30] = "sEOMSID";
                        XMLTag[31] = "sBookingRef";
                        XMLTag[32] = "sUniqueId";
                        XMLTag[33] = "sAliasId";
                        XMLTag[34] = "sBasketID";
                        XMLTag[35] = "nLocationId";
                        XMLTag[36] = "sProductType";
                        XMLTag[37] = "nMktSegId";
                        XMLTag[38] = "nHandlingInst";
                        break;
                    // BSE_Currency gets the same 39 names in the same order as the NSE group
                    // above.
                    case TradeType.BSE_Currency:
                        XMLTag = new string[39];
                        XMLTag[0] = "nMessageCode";
                        XMLTag[1] = "nOrderNumber";
                        XMLTag[2] = "nTradeNumber";
                        XMLTag[3] = "sSymbol";
                        XMLTag[4] = "sSeries";
                        XMLTag[5] = "sDealerId";
                        XMLTag[6] = "cBuyOrSell";
                        XMLTag[7] = "nTradedQty";
                        XMLTag[8] = "nTradedPrice";
                        XMLTag[9] = "cBrokerageType";
                        XMLTag[10] = "nBrokerage";
                        XMLTag[11] = "cDelOrSqroff";
                        XMLTag[12] = "sMarketType";
                        XMLTag[13] = "sClientId";
                        XMLTag[14] = "sParticipantCode";
                        XMLTag[15] = "nTradedTime";
                        XMLTag[16] = "nOrderTime";
                        XMLTag[17] = "sRemarks";
                        XMLTag[18] = "sExchangeCode";
                        XMLTag[19] = "sInstrumentType";
                        XMLTag[20] = "nExpiryDate";
                        XMLTag[21] = "nStrikePrice";
                        XMLTag[22] = "sOptionType";
                        XMLTag[23] = "nUserId";
                        XMLTag[24] = "sOpenClose";
                        XMLTag[25] = "sCoverUncover";
                        XMLTag[26] = "sProClient";
                        XMLTag[27] = "nScripCode";
                        XMLTag[28] = "nOMSId";
                        XMLTag[29] = "nOrderEntryTime";
                        XMLTag[30] = "sEOMSID";
                        XMLTag[31] = "sBookingRef";
                        XMLTag[32] = "sUniqueId";
                        XMLTag[33] = "sAliasId";
                        XMLTag[34] = "sBasketID";
                        XMLTag[35] = "nLocationId";
                        XMLTag[36] = "sProductType";
                        XMLTag[37] = "nMktSegId";
                        XMLTag[38] = "nHandlingInst";

                        break;	
                }
            }
            catch (Exception ex)
            {
                fileLogger.Write(ex.Message.ToString());
            }
            return XMLTag;

        }//InitXMLtag()

        /// <summary>
        /// Runs the stored procedure sp_GetExchangeMemberCode for one exchange number and returns
        /// s_MemberCode from the first row. It returns "0" when the procedure yields no rows or any
        /// step fails.
        /// </summary>
        private string Get_Member_Code(int EX_No, string ConnString, SqlCredential SecureCredentials)
        {
            string MemCode = "0";

            try
            {
                // The connection uses the passed SqlCredential together with the connection
                // string; a failure to open is caught by the outer catch.
                SqlConnection myConnection = new SqlConnection(ConnString, SecureCredentials);
                myConnection.Open();
                SqlDataAdapter myCommand = new SqlDataAdapter("sp_GetExchangeMemberCode", myConnection);
                try
                {
                    myCommand.SelectCommand.CommandType = CommandType.StoredProcedure;
                    SqlParameter parameter = new SqlParameter("@Pn_ExNo", SqlDbType.Int);
                    parameter.Value = EX_No;
                    myCommand.SelectCommand.Parameters.Add(parameter);
                    DataSet ds = new DataSet();
                    myCommand.Fill(ds);
                    // Only the first row of the first result table is read; any further rows are
                    // ignored.
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        MemCode = ds.Tables[0].Rows[0]["s_MemberCode"].ToString();
                    }
                }
                catch (Exception e)
                {
                    fileLogger.Write(e.Message.ToString());
                }
                finally
                {
                    // The connection is closed in the finally block whether the query succeeded or
                    // not.
                    myConnection.Close();
                }


            }
            catch (Exception e)
            {
                fileLogger.Write(e.Message.ToString());
            }
            return MemCode;
        }

        /// <summary>
        /// Returns 17 for status 17. It returns 11 only for status 11 with equal member codes and a
        /// pro/client value of 1 or 2, and -3 in every other case. For example, ("X","X","2","11")
        /// gives 11, while ("X","Y","2","11") or ("X","X","3","11") give -3.
        /// </summary>
        private int Comp_MemberCode(string Db_MemberCode, string File_MemberCode, string Pro_Client, string Trade_Status)
        {
            int nRetVal = -3;
            try
            {
					if(Convert.ToInt32(Trade_Status) == 11)
                    {
                        if (Db_MemberCode == File_MemberCode)
                        {
                            // Pro_Client is converted only inside the status-11 branch, so a
                            // non-numeric value matters only there.
                            if ((Convert.ToInt32(Pro_Client) == 2) || (Convert.ToInt32(Pro_Client) == 1))
                            {
                                nRetVal = 11;
                            }
                            else
                            {
                                nRetVal = -3;
                            }
                        }
                        else
                        {
                            nRetVal = -3;
                        }
                    }
                    else if (Convert.ToInt32(Trade_Status) == 17)
                    {
                        // Status 17 returns at once, without comparing member codes or the
                        // pro/client value.
                        return 17;
                    }
            }
            catch (Exception ex)
            {
                // A non-numeric Trade_Status or Pro_Client lands here; the call is treated as a
                // rejection and logged.
                nRetVal = -3;
                fileLogger.Write(ex.Message.ToString());
            }
            return nRetVal;
        }//Comp_MemberCode()
    }//ProcessSTP
}
