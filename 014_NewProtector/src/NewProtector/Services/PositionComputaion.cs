/*
 * Keeps running client positions in a PositionBuilder on a timed worker thread. A pass first loads
 * opening positions and builds the builder from them. Exchanges found there are recorded as done,
 * and so are NSE, MCX or NCDEX once their daily opening positions return rows, so each exchange's
 * daily positions are applied once per builder. Each pass then fetches trades through sp_GetTrades
 * with "INITPP" until opening positions exist and a trade batch has been built, and with "SEQPP"
 * afterwards. Stop clears the flags and the exchange list so a later Start rebuilds everything
 * from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using ProtectorEntities;
using ProtectorBase.Services;

namespace NewProtector.Services
{
     public class PositionComputaion : ProtectorService
     {
         private ProtectorConnection con;
         private StoredProcedure sp_GetTradesPeakPostion;
         private StoredProcedure sp_GetDailyPeakPostion;
         /// <summary>
         /// Path of a log file under the startup folder's PeakPostion directory; its date is fixed
         /// when the object is constructed.
         /// </summary>
         string s_LogPeakPostion = string.Empty;
         /// <summary>
         /// Exchange numbers whose daily opening positions are already in the builder; cleared when
         /// the builder is rebuilt and on Stop.
         /// </summary>
         List<int> m_daily_position_done_exchanges;
         PositionBuilder m_position_builder;
         /// <summary>
         /// Stays false until a non-empty trade batch is built after opening positions exist; it
         /// picks the sp_GetTrades calling mode.
         /// </summary>
         bool m_HasInitilized = false;
         /// <summary>
         /// True once opening positions returned rows; while it is false, every pass replaces the
         /// builder.
         /// </summary>
         bool m_HasOpenPositionFound = false;
         private int nUserNo = 0; 

         public PositionComputaion(string connectionKeyName, Form owner, ILogger logger, int interval,int nUserNo)
             : base("Peak Position Computation ", logger, owner)
         {
             // Replaces the interval the base constructor read from configuration.
             this.interval = interval;
             // The property is static, so every instance shares the last key passed in.
             ConnectionKeyName = connectionKeyName;
             serviceNo = (int)MATCH.ELVALIX.Common.Enums.Enums.ServiceNo.PeakPosition;
             // Assigning the state already calls the status update procedure during construction.
             currentState = CurrentStateEnum.Stopped;
             this.nUserNo = nUserNo; 

             s_LogPeakPostion = Application.StartupPath + @"\PeakPostion\Log" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
             if (!Directory.Exists(Application.StartupPath + @"\PeakPostion"))
                 Directory.CreateDirectory(Application.StartupPath + @"\PeakPostion");

             m_daily_position_done_exchanges = new List<int>();
         }

         public static string ConnectionKeyName
         {
             get;
             set;
         }

         List<tb_Trade> GetTrades()
         {
             List<tb_Trade> lstTrsde = new List<tb_Trade>();
             try
             {
                 // A new connection on each call, opened and closed around the single procedure
                 // call.
                 con = new ProtectorConnection(ConnectionKeyName, true, true, l);

                 sp_GetTradesPeakPostion = new StoredProcedure("sp_GetTrades");

                 // Before initialization the procedure gets "INITPP", afterwards "SEQPP".
                 if (m_HasInitilized == true)
                     sp_GetTradesPeakPostion["@Pn_CallingParam"] = "SEQPP";
                 else
                     sp_GetTradesPeakPostion["@Pn_CallingParam"] = "INITPP";

                 con.Open();
                 DataTable dtTrades = con.GetDataSet(sp_GetTradesPeakPostion).Tables[0];
                 con.Close();

                 lstTrsde = dtTrades.ToList<tb_Trade>();
             }
             catch (Exception ex)
             {
                 // Any failure is logged and an empty list is returned, so Worker skips building
                 // on that pass.
                 l.Write(MessageType.Error, "GetTrades Exception " + ex);
             }

             return lstTrsde;
         }

         /// <summary>
         /// Reads the second result set of sp_GetTrades, called without a calling mode. It resets
         /// both flags when the trade marker is "C" or the position marker is "CP", so the next
         /// Worker pass reloads opening positions and requests trades in initial mode.
         /// </summary>
         void CheckClearDatabase()
         {
             con = new ProtectorConnection(ConnectionKeyName, true, true, l);
             sp_GetTradesPeakPostion = new StoredProcedure("sp_GetTrades");

             con.Open();
             DataTable dtTrades = con.GetDataSet(sp_GetTradesPeakPostion).Tables[1];
             con.Close();

             // Needs at least one row in that result set, else indexing throws.
             string s_TradeClean = dtTrades.Rows[0]["s_Clean_Trade"].ToString();
             string s_PositionClean = dtTrades.Rows[0]["s_Clean_Position"].ToString();


             if (s_TradeClean == "C" || s_PositionClean == "CP")
             {
                 m_HasInitilized = false;
                 m_HasOpenPositionFound = false;
             }
         }


         /// <summary>
         /// Loads all opening positions with no filter.
         /// </summary>
         List<ProtectorEntities.ClientPosition.ClientScripPosition> GetClientPickPosition()
         {
             con = new ProtectorConnection(ConnectionKeyName, true, true, l);

             sp_GetDailyPeakPostion = new StoredProcedure("sp_GetOpeningPositions");

             con.Open();
             DataTable Clientpostion = con.GetDataSet(sp_GetDailyPeakPostion).Tables[0];
             con.Close();

             return Clientpostion.ToList<ProtectorEntities.ClientPosition.ClientScripPosition>();
         }

         /// <summary>
         /// Filters by client, exchange and asset; Worker passes 0 for client and asset and filters
         /// only by exchange.
         /// </summary>
         List<ProtectorEntities.ClientPosition.ClientScripPosition> GetClientPickPosition(Int32 n_ClientNo, Int32 n_ExNo, Int32 n_AssetToken)
         {
             con = new ProtectorConnection(ConnectionKeyName, true, true, l);
             StoredProcedure spDailyPosition = new StoredProcedure("sp_GetOpeningPositions");

             spDailyPosition["@Pn_ExNo"] = n_ExNo;
             spDailyPosition["@Pn_ClientNo"] = n_ClientNo;
             spDailyPosition["@Pn_AssetNo"] = n_AssetToken;

             con.Open();
             DataTable Clientpostion = con.GetDataSet(spDailyPosition).Tables[0];
             con.Close();

             return Clientpostion.ToList<ProtectorEntities.ClientPosition.ClientScripPosition>();
         }

         protected override void Worker()
         {
             // While no opening positions have been found, every pass discards the builder and
             // starts a new one from the latest opening positions.
             if (m_HasOpenPositionFound == false)
             {
                 var Clientpostion = GetClientPickPosition();

                 if (Clientpostion != null)
                 {
                     m_position_builder = new PositionBuilder(Clientpostion);
                     // A fresh builder holds no daily positions, so the done list starts empty.
                     m_daily_position_done_exchanges.Clear();

                     if (Clientpostion.Count > 0)
                     {
                         m_HasOpenPositionFound = true;
                         // Exchanges seen among the opening positions count as done and are not
                         // queried for daily positions.
                         m_daily_position_done_exchanges = Clientpostion.Select(ex => ex.n_ExNo).Distinct().ToList();
                     }
                 }

             }


             // An exchange's daily positions are applied once per builder, and only when rows exist. Empty
             // exchanges are asked for again on every pass.
             foreach (int ExchangeNo in GetExchageNoForDailyPoistion())
             {
                 List<ProtectorEntities.ClientPosition.ClientScripPosition> Insertedhdailyopeningposition = GetClientPickPosition(0, ExchangeNo, 0);

                 if (Insertedhdailyopeningposition != null && Insertedhdailyopeningposition.Count > 0)
                 {
                     // Daily rows are applied to the current builder before this pass's trade
                     // batch.
                     m_position_builder.BuildPositionFromDailyPosition(Insertedhdailyopeningposition);
                     m_daily_position_done_exchanges.Add(ExchangeNo);
                 }
             }



             List<tb_Trade> lstTrades = GetTrades();

             // An empty or failed trade fetch leaves both the builder and m_HasInitilized
             // unchanged.
             if (lstTrades.Count > 0)
             {
                 m_position_builder.Build(lstTrades,nUserNo);

                 // Without opening positions the builder is replaced on the next pass, so trades
                 // stay in initial mode; once positions exist, later calls switch to "SEQPP".
                 if (m_HasOpenPositionFound == false)
                 {
                     m_HasInitilized = false;
                 }
                 else
                     m_HasInitilized = true;

             }
         }

         /// <summary>
         /// Lists each of the three exchanges not yet done, in the order NSE, MCX, NCDEX. With MCX
         /// done the result is NSE then NCDEX, and with all three done it is empty.
         /// </summary>
         List<int> GetExchageNoForDailyPoistion()
         {
             List<int> lstexchange = new List<int>();

             if (!m_daily_position_done_exchanges.Contains((int)MATCH.ELVALIX.Common.Enums.Enums.ExchangeSegment.NSE))
                 lstexchange.Add((int)MATCH.ELVALIX.Common.Enums.Enums.ExchangeSegment.NSE);

             if (!m_daily_position_done_exchanges.Contains((int)MATCH.ELVALIX.Common.Enums.Enums.ExchangeSegment.MCX))
                 lstexchange.Add((int)MATCH.ELVALIX.Common.Enums.Enums.ExchangeSegment.MCX);

             if (!m_daily_position_done_exchanges.Contains((int)MATCH.ELVALIX.Common.Enums.Enums.ExchangeSegment.NCDEX))
                 lstexchange.Add((int)MATCH.ELVALIX.Common.Enums.Enums.ExchangeSegment.NCDEX);


             return lstexchange;
         }

         public override void Start()
         {
             l.Write(MessageType.Information, "Peak Position Computation Started");
             base.Start();
         }

         public override void Stop()
         {
             l.Write(MessageType.Information, "Peak Position Computation Stopped");
             base.Stop();
             // Flags are cleared only after base.Stop has waited up to 5 seconds for the worker
             // and aborted it if needed, so a finished pass does not overwrite them.
             m_HasInitilized = false;
             m_HasOpenPositionFound = false;
             m_daily_position_done_exchanges.Clear();
         }

         public override System.Windows.Forms.DialogResult ShowSettingsDialog()
         {
             // Throws on every call, since this service has no settings dialog.
             throw new Exception("The method or operation is not implemented.");
         }

         public override string SettingString
         {
             get { return string.Empty; }
         }

         public override bool ValidateSettings()
         {
             // Also throws on every call, so callers must not validate settings for this service.
             throw new Exception("The method or operation is not implemented.");
         }
     }
}
