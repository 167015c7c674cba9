/*
 * Computes each client's long and short high, current and low quantities from daily positions or
 * from trade batches, and writes them to SQL Server. The constructor sets up a dated log file and
 * three staging DataTables, then loads the given daily positions at once. Build groups trades by
 * client and replays them through a ClientPositionCollection held in a field, so later batches
 * build on earlier ones. Positions are staged as they are produced, then UpdateAssetPostionBulk
 * bulk-copies the staged tables into session temp tables and runs sp_UpdatePeakPostion on that
 * same connection. After each write the callers empty the staging tables.
 */
using NewProtector;
using NewProtector.Services;
using ProtectorEntities;
using ProtectorEntities.ClientPosition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ProtectorBase.Services
{
    /// <summary>
    /// Instances keep state between calls: the per-client position sets persist, while the staging
    /// tables are emptied after each database write.
    /// </summary>
    class PositionBuilder
    {
        /// <summary>
        /// Replaced by a new connection in each database method, so it refers to whichever was
        /// opened last.
        /// </summary>
        ProtectorConnection con;
        StoredProcedure sp_UpdatePeakPostion;
        /// <summary>
        /// Full path of the log file, fixed when the instance is created.
        /// </summary>
        string s_LogPeakPostion = string.Empty;
        ILogger logger;
        /// <summary>
        /// Per-client position sets, looked up by client number; they outlive each Build call.
        /// </summary>
        ClientPositionCollection m_ClientPositionCollection;

        /// <summary>
        /// Staged asset-wise rows, at most one per client-ex-no and asset token pair; the table
        /// name matches the temp table it is bulk-copied into.
        /// </summary>
        DataTable m_dt_positions_for_DB_upd;
        /// <summary>
        /// Staged consolidated rows, one per client number.
        /// </summary>
        DataTable m_dt_positions_consolidated;
        /// <summary>
        /// Staged processed-trade rows, filled from a whole Build batch.
        /// </summary>
        DataTable m_dt_trades_for_DB_upd;
        /// <summary>
        /// User number passed to sp_UpdatePeakPostion; only Build sets it, so it stays 0 until the
        /// first Build.
        /// </summary>
        int iUserNo;
        #region COLUMN NAME DECLARATION
        /// <summary>
        /// These names serve as staging-table column names and in the Select filters; bulk copy
        /// maps columns by name, so they must match the temp table columns created in
        /// UpdateAssetPostionBulk.
        /// </summary>
        private static string n_ExNo                                    = "n_ExNo";
        private static string n_Token                                   = "n_Token";
        private static string n_AssetToken                              = "n_AssetToken";
        private static string n_ClientNo                                = "n_ClientNo";
        private static string n_ClientExNo                              = "n_ClientExNo";
        private static string n_LongHighQty                             = "n_LongHighQty";
        private static string n_LongCurrentQty                          = "n_LongCurrentQty";
        private static string n_LongLowQty                              = "n_LongLowQty";
        private static string n_ShortHighQty                            = "n_ShortHighQty";
        private static string n_ShortCurrentQty                         = "n_ShortCurrentQty";
        private static string n_ShortLowQty                             = "n_ShortLowQty";
        private static string d_LastTradeDateTime                       = "d_LastTradeDateTime";
        private static string n_LastTradeNumber                         = "n_LastTradeNumber";
        #endregion

        public PositionBuilder(List<ClientScripPosition> asset_wise_client_postion)
        {
            // The file name is Log plus the construction day as yyyyMMdd, so one instance keeps
            // writing to the same file even after the day changes.
            s_LogPeakPostion = Application.StartupPath + "\\PeakPostion\\Log" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            // The folder is created before the logger so that the log path points into an existing
            // directory.
            if (!Directory.Exists(Application.StartupPath + "\\PeakPostion"))
            {
                Directory.CreateDirectory(Application.StartupPath + "\\PeakPostion");
            }
            logger = new FileLogger(s_LogPeakPostion);

            m_ClientPositionCollection = new ClientPositionCollection();
            // Column order here matters: Rows.Add in AddPositionForDBUpdate passes values by
            // position in this same order.
            m_dt_positions_for_DB_upd = new DataTable("#tb_PeakPosition");
            m_dt_positions_for_DB_upd.Columns.Add(n_ExNo, typeof(int));
            m_dt_positions_for_DB_upd.Columns.Add(n_Token, typeof(int));
            m_dt_positions_for_DB_upd.Columns.Add(n_AssetToken, typeof(int));
            m_dt_positions_for_DB_upd.Columns.Add(n_ClientNo, typeof(int));
            m_dt_positions_for_DB_upd.Columns.Add(n_ClientExNo, typeof(int));
            m_dt_positions_for_DB_upd.Columns.Add(n_LongHighQty, typeof(decimal));
            m_dt_positions_for_DB_upd.Columns.Add(n_LongCurrentQty, typeof(decimal));
            m_dt_positions_for_DB_upd.Columns.Add(n_LongLowQty, typeof(decimal));
            m_dt_positions_for_DB_upd.Columns.Add(n_ShortHighQty, typeof(decimal));
            m_dt_positions_for_DB_upd.Columns.Add(n_ShortCurrentQty, typeof(decimal));
            m_dt_positions_for_DB_upd.Columns.Add(n_ShortLowQty, typeof(decimal));
            m_dt_positions_for_DB_upd.Columns.Add(d_LastTradeDateTime, typeof(DateTime));
            m_dt_positions_for_DB_upd.Columns.Add(n_LastTradeNumber, typeof(decimal));

            m_dt_positions_consolidated = new DataTable("#tb_PeakPositionConsolidated");
            m_dt_positions_consolidated.Columns.Add(n_ExNo, typeof(int));
            m_dt_positions_consolidated.Columns.Add(n_Token, typeof(int));
            m_dt_positions_consolidated.Columns.Add(n_AssetToken, typeof(int));
            m_dt_positions_consolidated.Columns.Add(n_ClientNo, typeof(int));
            m_dt_positions_consolidated.Columns.Add(n_ClientExNo, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(n_LongHighQty, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(n_LongCurrentQty, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(n_LongLowQty, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(n_ShortHighQty, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(n_ShortCurrentQty, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(n_ShortLowQty, typeof(decimal));
            m_dt_positions_consolidated.Columns.Add(d_LastTradeDateTime, typeof(DateTime));
            m_dt_positions_consolidated.Columns.Add(n_LastTradeNumber, typeof(decimal));

            // These literal names must match the columns of #tb_ProcessedTrade.
            m_dt_trades_for_DB_upd = new DataTable("#tb_ProcessedTrade");
            m_dt_trades_for_DB_upd.Columns.Add("n_ExNo", typeof(int));
            m_dt_trades_for_DB_upd.Columns.Add("n_ClientExNo", typeof(int));
            m_dt_trades_for_DB_upd.Columns.Add("s_TradeNo", typeof(string));
            m_dt_trades_for_DB_upd.Columns.Add("s_OrderNo", typeof(string));
            m_dt_trades_for_DB_upd.Columns.Add("s_Status", typeof(string));

            // The daily positions are loaded and written as soon as the object exists; iUserNo is
            // still 0 and the trades table is empty here, so the procedure gets user number 0 and
            // no processed trades.
            BuildPositionFromDailyPosition(asset_wise_client_postion);
        }

        public void BuildPositionFromDailyPosition(List<ClientScripPosition> asset_wise_client_postion)
        {

            // A null list yields null here, and the check below then skips all work, including the
            // database write.
            var client_wise_position = asset_wise_client_postion?.GroupBy(item => new { item.n_ClientNo });
            if (asset_wise_client_postion != null)
            {
                // One pass per client number.
                foreach (var item in client_wise_position)
                {
                    // The returned list is split below into one consolidated entry and token-wise
                    // entries.
                    List<ClientScripPosition> client_postion = m_ClientPositionCollection.ClientPositionCollectionSet(item.ToList(), true);

                    // The consolidated entry is the one with asset token 0 and exchange 0; if none
                    // exists Find returns null and only token-wise rows are staged.
                    var consolidatedPosition = client_postion.Find(
                     (ClientScripPosition item1) =>
                     {
                         return item1.n_AssetToken == 0 && item1.n_ExNo == 0;
                     });
                    
                    // Only entries with both asset token and exchange above 0 are token-wise, so
                    // an entry with just one of them at 0 is not staged.
                    List<ClientScripPosition> positions = client_postion.Where(item2 => item2.n_AssetToken > 0 && item2.n_ExNo > 0).ToList();

                    AddPositionForDBUpdate(positions, consolidatedPosition);
                }
                // Runs even when the list was empty, creating empty temp tables and still calling
                // the procedure.
                UpdateAssetPostionBulk(m_dt_positions_for_DB_upd, m_dt_positions_consolidated, m_dt_trades_for_DB_upd);
                // Only the two position tables are emptied here.
                m_dt_positions_for_DB_upd.Rows.Clear();
                m_dt_positions_consolidated.Rows.Clear();
                m_dt_positions_for_DB_upd.AcceptChanges();
                m_dt_positions_consolidated.AcceptChanges();
            }
        }

        private List<ClientScripPosition> GetClientPickPosition(int n_ClientNo, int n_ExNo, int n_AssetToken)
        {
            // Each call opens its own connection and replaces con; AddTrades calls this once per
            // cancelled exchange and asset pair.
            con = new ProtectorConnection(PositionComputaion.ConnectionKeyName, true, true, logger);
            StoredProcedure standardQuery = new StoredProcedure("sp_GetOpeningPositions");
            standardQuery["@Pn_ExNo"] = n_ExNo;
            standardQuery["@Pn_ClientNo"] = n_ClientNo;
            standardQuery["@Pn_AssetNo"] = n_AssetToken;
        
            con.Open();
            // Only the first result table is used.
            DataTable dt_pos = con.GetDataSet(standardQuery).Tables[0];
            con.Close();

            // An empty result gives an empty list, and that pair adds no opening position.
            return dt_pos.ToList<ClientScripPosition>();
        }


        public void Build(List<tb_Trade> trades, int nUserNo)
        {
            try
            {

                // Stored first so that the bulk write passes this user to sp_UpdatePeakPostion.
                iUserNo = nUserNo;
                // GroupBy checks its source straight away, so a null list throws here; the catch
                // below logs it and nothing is written.
                var client_wise_trades = trades.GroupBy(item => new { item.n_ClientNo });

                // An empty list skips everything, including the database call.
                if (trades != null && trades.Count > 0)
                {
                    foreach (var client_wise_trade in client_wise_trades)
                    {
                        // AddTrades catches and logs its own errors, so a failure for one client
                        // does not stop the others.
                        AddTrades(client_wise_trade.ToList());
                    }
                    // Processed-trade rows come from the whole batch, staged after all positions.
                    AddTradesForDBUpdate(trades);
                    UpdateAssetPostionBulk(m_dt_positions_for_DB_upd, m_dt_positions_consolidated, m_dt_trades_for_DB_upd);
                    // All three tables are emptied after the write whether or not it succeeded,
                    // because UpdateAssetPostionBulk logs errors instead of throwing.
                    m_dt_positions_for_DB_upd.Rows.Clear();
                    m_dt_positions_for_DB_upd.AcceptChanges();
                    m_dt_trades_for_DB_upd.Clear();
                    m_dt_trades_for_DB_upd.AcceptChanges();
                    m_dt_positions_consolidated.Clear();
                    m_dt_positions_consolidated.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                // Errors from grouping, staging or clearing end up here; the staging tables are
                // not cleared on this path.
                logger.Write(MessageType.Error, "Peak Postion PostionBulider Error" + ex);
            }
        }

        private void AddTrades(List<tb_Trade> trades)
        {
            try
            {
                // Both maxima are taken over the client's whole batch before sorting; they stamp a
                // new position and are passed into the replay.
                DateTime last_trade_date_time = trades.Max(item => item.d_LastModifiedDate);
                decimal last_trade_number = trades.Max(item => item.n_TradeNumber);
                // Trades are applied by trade number, then modification time, then n_No. Example:
                // trade numbers 7, 3, 5 are applied as 3, 5, 7.
                trades = trades.OrderBy(item => item.n_TradeNumber).ThenBy(item => item.d_LastModifiedDate).ThenBy(item => item.n_No).ToList();
                // Groups from Build are never empty, so this is the trade with the lowest number,
                // not null.
                tb_Trade trade_pos_details = trades.FirstOrDefault();

                // Only a status equal to exactly "C " counts as cancelled; AddTradesForDBUpdate
                // uses the same test to leave these out of processed trades.
                List<tb_Trade> Cancelled_trades = trades.Where(tr => tr.s_Status == "C ").ToList();
                ClientPostionSet clientPositionSet = m_ClientPositionCollection[trade_pos_details.n_ClientNo];
                // A client with no set yet gets one seeded from the first sorted trade, stamped
                // with the batch maxima and stored under its client number.
                if (clientPositionSet == null)
                {
                    clientPositionSet = new ClientPostionSet();
                    clientPositionSet.ClientNo = trade_pos_details.n_ClientNo;
                    ClientScripPosition clientScripPosition = new ClientScripPosition();
                    clientScripPosition.CreateNewPosition(trade_pos_details);
                    clientScripPosition.d_LastTradeDateTime = last_trade_date_time;
                    clientScripPosition.n_LastTradeNumber = last_trade_number;
                    clientPositionSet.SetTokenWisePositions(clientScripPosition);
                    m_ClientPositionCollection[trade_pos_details.n_ClientNo] = clientPositionSet;
                }
                if (Cancelled_trades.Count > 0)
                {
                    // A cancellation can change history that was already counted, so the stored
                    // opening position is reloaded for the client and for each exchange and asset
                    // that has a cancelled trade. It is replayed with the cancellations before the
                    // batch's own trades are added.
                    List<ClientScripPosition> opening_position = new List<ClientScripPosition>();
                    // Distinct on the anonymous pairs compares by value, so each exchange and
                    // asset pair is loaded once even with several cancelled trades on it.
                    foreach (var cancelled_asset in Cancelled_trades.Select(tr => new { tr.n_ExNo, tr.n_AssetToken }).Distinct())
                    {
                        opening_position.AddRange(GetClientPickPosition(trade_pos_details.n_ClientNo, cancelled_asset.n_ExNo, cancelled_asset.n_AssetToken));
                    }
                    clientPositionSet.ProcessForCancelledTrade(Cancelled_trades);
                    List<ClientScripPosition> client_postion = m_ClientPositionCollection.ClientPositionCollectionSet(opening_position, clientPositionSet, last_trade_date_time, false, last_trade_number,true);
                    // The replay result is split the same way as in
                    // BuildPositionFromDailyPosition: exchange and asset 0 for consolidated, both
                    // above 0 for token-wise.
                    var consolidatedPosition = client_postion.Find((ClientScripPosition item1) =>
                    {
                        return item1.n_AssetToken == 0 && item1.n_ExNo == 0;
                    });

                    List<ClientScripPosition> tokenWisePosition = client_postion.Where(item2 => item2.n_AssetToken > 0 && item2.n_ExNo > 0).ToList();

                    AddPositionForDBUpdate(tokenWisePosition, consolidatedPosition);
                }
                // The handler is attached before AddTrades, so every asset-wise position built
                // during the replay is staged for the database. The same set is kept in the
                // collection across calls, so the handler is detached first to keep a single
                // subscription.
                clientPositionSet.OnAssetWisePositionBuilt -= OnAssetPositionUpdate_EventHnder;
                clientPositionSet.OnAssetWisePositionBuilt += OnAssetPositionUpdate_EventHnder;
                // Applies the sorted batch with the batch maxima; each built asset position
                // reaches OnAssetPositionUpdate_EventHnder and is staged.
                clientPositionSet.AddTrades(trades, last_trade_date_time, last_trade_number);

            }
            catch (Exception ex)
            {
                logger.Write(MessageType.Error, "Peak Postion PostionBulider Computation Error " + ex);
            }

        }

        private void OnAssetPositionUpdate_EventHnder(object sender, AssetWisePositionArg e)
        {
            // Forwards both positions from the event to staging.
            UpdateAssetPostion(e.Position, e.PositionConsolidated);
        }

        private void UpdateAssetPostion(ClientScripPosition awp, ClientScripPosition consolidatedPosition)
        {
            // Both branches stage the position, so unchanged positions are written too; the flag
            // only decides whether HasPostionChanged is reset. A null awp falls to the else
            // branch, where only the consolidated position is staged.
            if (awp != null && awp.HasPostionChanged == true)
            {
                AddPositionForDBUpdate(awp, consolidatedPosition);
                awp.HasPostionChanged = false;
            }
            else
            {
                AddPositionForDBUpdate(awp, consolidatedPosition);
            }
        }

        private void UpdateAssetPostionBulk(DataTable dt_position, DataTable dt_positions_consolidated, DataTable dt_trades)
        {
            try
            {
                // Local # temp tables belong to one session, so the creation, the three bulk
                // copies and the procedure must all run on this one connection.
                con = new ProtectorConnection(PositionComputaion.ConnectionKeyName, true, true, logger);
                con.Open();
                // n_ExNo is TINYINT here, so exchange numbers must lie in 0 to 255; quantities are
                // NUMERIC(12,2), allowing ten digits before the point, and s_Status is a single
                // character.
                string str_temp_table = " CREATE TABLE #tb_PeakPosition (n_ExNo               TINYINT, " +
                                                                         "n_Token              INT, " +
                                                                         "n_AssetToken         INT, "+
                                                                         "n_ClientNo           INT, " +
                                                                         "n_ClientExNo         INT, " +
                                                                         "n_LongHighQty        NUMERIC(12,2), " +
                                                                         "n_LongCurrentQty     NUMERIC(12,2), " +
                                                                         "n_LongLowQty         NUMERIC(12,2), " +
                                                                         "n_ShortHighQty       NUMERIC(12,2), " +
                                                                         "n_ShortCurrentQty    NUMERIC(12,2), " +
                                                                         "n_ShortLowQty        NUMERIC(12,2), " +
                                                                         "d_LastTradeDateTime  DATETIME, " +
                                                                         "n_LastTradeNumber    NUMERIC(12,0));" +

                                                " CREATE TABLE #tb_ProcessedTrade " +
                                                    "(n_ExNo               TINYINT, " +
                                                    "n_ClientExNo          INT, " +
                                                    "s_TradeNo             varchar(30), " +
                                                    "s_OrderNo             varchar(30), " +
                                                    "s_Status              char(1));" +

                                                 " CREATE TABLE #tb_PeakPositionConsolidated (n_ExNo               TINYINT, " +
                                                                         "n_Token              INT, " +
                                                                         "n_AssetToken         INT, " +
                                                                         "n_ClientNo           INT, " +
                                                                         "n_ClientExNo         INT, " +
                                                                         "n_LongHighQty        NUMERIC(12,2), " +
                                                                         "n_LongCurrentQty     NUMERIC(12,2), " +
                                                                         "n_LongLowQty         NUMERIC(12,2), " +
                                                                         "n_ShortHighQty       NUMERIC(12,2), " +
                                                                         "n_ShortCurrentQty    NUMERIC(12,2), " +
                                                                         "n_ShortLowQty        NUMERIC(12,2), " +
                                                                         "d_LastTradeDateTime  DATETIME, " +
                                                                         "n_LastTradeNumber    NUMERIC(12,0));";

                con.ExecuteNonQuery(str_temp_table);

                // Every staging column is mapped to the temp column of the same name, so a column
                // added to a DataTable must also be added to the CREATE TABLE text above.
                using (SqlBulkCopy bulk_copy_child = new SqlBulkCopy(con.SqlConnection))
                {

                    foreach (DataColumn dc in dt_position.Columns)
                    {
                        bulk_copy_child.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }

                    bulk_copy_child.DestinationTableName = "#tb_PeakPosition";

                    // Reopens the underlying connection if it is not open before writing.
                    if (con.SqlConnection.State != ConnectionState.Open)
                    {
                        con.SqlConnection.Open();
                    }

                    bulk_copy_child.WriteToServer(dt_position);
                }

                // The same mapping by name is applied to the processed-trade table.
                using (SqlBulkCopy bulk_copy = new SqlBulkCopy(con.SqlConnection))
                {
                    foreach (DataColumn dc in dt_trades.Columns)
                    {
                        bulk_copy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }

                    bulk_copy.DestinationTableName = "#tb_ProcessedTrade";

                    if (con.SqlConnection.State != ConnectionState.Open)
                    {
                        con.SqlConnection.Open();
                    }
                    
                    bulk_copy.WriteToServer(dt_trades);
                }
                // The consolidated table is copied last, with the same mapping by name.
                using (SqlBulkCopy bulk_copy_consolidated = new SqlBulkCopy(con.SqlConnection))
                {

                    foreach (DataColumn dc in dt_positions_consolidated.Columns)
                    {
                        bulk_copy_consolidated.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }
                    bulk_copy_consolidated.DestinationTableName = "#tb_PeakPositionConsolidated";

                    if (con.SqlConnection.State != ConnectionState.Open)
                    {
                        con.SqlConnection.Open();
                    }

                    bulk_copy_consolidated.WriteToServer(dt_positions_consolidated);
                }
                // Runs on the same connection, while the three temp tables still exist in that
                // session.
                sp_UpdatePeakPostion = new StoredProcedure("sp_UpdatePeakPostion");

                sp_UpdatePeakPostion["@Pn_UserNo"] = iUserNo;

                con.ExecuteNonQuery(sp_UpdatePeakPostion);
                // Reached only when every step above succeeded.
                con.Close();
                logger.Write(MessageType.Information, "Clients Peak Position Are Updated");
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; callers still clear their staging tables
                // afterwards.
                logger.Write(MessageType.Error, "Clients Peak Position Updated Error" + ex);
            }
        }

        private void AddPositionForDBUpdate(ClientScripPosition pos, ClientScripPosition consolidatedPosition)
        {
            if (pos != null)
            {
                // The filter reads like n_ClientExNo=12 AND n_AssetToken=345; n_ExNo is not part
                // of the match.
                DataRow[] rows = m_dt_positions_for_DB_upd.Select(n_ClientExNo + "=" + pos.n_ClientExNo + " AND " + n_AssetToken + "=" + pos.n_AssetToken);
                // A match is overwritten field by field, so the latest state of a position wins;
                // rows are added only when none match, so there is at most one per key.
                if (rows != null && rows.Length > 0)
                {
                    rows[0][n_ExNo] = pos.n_ExNo;
                    rows[0][n_Token] = pos.n_Token;
                    rows[0][n_AssetToken] = pos.n_AssetToken;
                    rows[0][n_ClientNo] = pos.n_ClientNo;
                    rows[0][n_ClientExNo] = pos.n_ClientExNo;
                    rows[0][n_LongHighQty] = pos.n_LongHighQty;
                    rows[0][n_LongCurrentQty] = pos.n_LongCurrentQty;
                    rows[0][n_LongLowQty] = pos.n_LongLowQty;
                    rows[0][n_ShortHighQty] = pos.n_ShortHighQty;
                    rows[0][n_ShortCurrentQty] = pos.n_ShortCurrentQty;
                    rows[0][n_ShortLowQty] = pos.n_ShortLowQty;
                    rows[0][d_LastTradeDateTime] = pos.d_LastTradeDateTime;
                    rows[0][n_LastTradeNumber] = pos.n_LastTradeNumber;
                }
                else
                {
                    // Values are passed by position and must follow the column order set in the
                    // constructor.
                    m_dt_positions_for_DB_upd.Rows.Add(pos.n_ExNo, pos.n_Token, pos.n_AssetToken, pos.n_ClientNo, pos.n_ClientExNo, pos.n_LongHighQty,
                        pos.n_LongCurrentQty, pos.n_LongLowQty, pos.n_ShortHighQty,
                         pos.n_ShortCurrentQty, pos.n_ShortLowQty, pos.d_LastTradeDateTime, pos.n_LastTradeNumber);
                }
                
                m_dt_positions_for_DB_upd.AcceptChanges();
            }

            if (consolidatedPosition != null)
            {
                // Matches on client number only, e.g. n_ClientNo=12, so each client has a single
                // consolidated row that later calls overwrite.
                DataRow[] rows1 = m_dt_positions_consolidated.Select(n_ClientNo + "=" + consolidatedPosition.n_ClientNo);

                if (rows1 != null && rows1.Length > 0)
                {
                    rows1[0][n_ExNo] = consolidatedPosition.n_ExNo;
                    rows1[0][n_Token] = consolidatedPosition.n_Token;
                    rows1[0][n_AssetToken] = consolidatedPosition.n_AssetToken;
                    rows1[0][n_ClientNo] = consolidatedPosition.n_ClientNo;
                    rows1[0][n_ClientExNo] = consolidatedPosition.n_ClientExNo;
                    rows1[0][n_LongHighQty] = consolidatedPosition.n_LongHighQty;
                    rows1[0][n_LongCurrentQty] = consolidatedPosition.n_LongCurrentQty;
                    rows1[0][n_LongLowQty] = consolidatedPosition.n_LongLowQty;
                    rows1[0][n_ShortHighQty] = consolidatedPosition.n_ShortHighQty;
                    rows1[0][n_ShortCurrentQty] = consolidatedPosition.n_ShortCurrentQty;
                    rows1[0][n_ShortLowQty] = consolidatedPosition.n_ShortLowQty;
                    rows1[0][d_LastTradeDateTime] = consolidatedPosition.d_LastTradeDateTime;
                    rows1[0][n_LastTradeNumber] = consolidatedPosition.n_LastTradeNumber;
                }
                else
                {
                    // Values are passed in the constructor's column order for the consolidated
                    // table.
                    m_dt_positions_consolidated.Rows.Add(consolidatedPosition.n_ExNo, consolidatedPosition.n_Token, consolidatedPosition.n_AssetToken, consolidatedPosition.n_ClientNo, consolidatedPosition.n_ClientExNo, consolidatedPosition.n_LongHighQty,
                    consolidatedPosition.n_LongCurrentQty, consolidatedPosition.n_LongLowQty, consolidatedPosition.n_ShortHighQty,
                     consolidatedPosition.n_ShortCurrentQty, consolidatedPosition.n_ShortLowQty, consolidatedPosition.d_LastTradeDateTime, consolidatedPosition.n_LastTradeNumber);
                }
                
                m_dt_positions_consolidated.AcceptChanges();
            }
        }

        private void AddPositionForDBUpdate(List<ClientScripPosition> positions, ClientScripPosition positionConsolidated)
        {
            // A null position makes the single-row overload stage only the consolidated position.
            ClientScripPosition consolidatedPosition = null;
            AddPositionForDBUpdate(consolidatedPosition, positionConsolidated);

            // Each token-wise position is then staged with no consolidated one.
            foreach (ClientScripPosition position in positions)
            {
                AddPositionForDBUpdate(position, null);
            }
        }

        private void AddTradesForDBUpdate(List<tb_Trade> trades)
        {
            // Cleared first so the table holds only this batch.
            m_dt_trades_for_DB_upd.Clear();
            foreach (tb_Trade trade in trades)
            {
                // Cancelled trades are left out; all others are marked P, with trade and order
                // numbers turned into strings for the varchar(30) columns.
                if (trade.s_Status != "C ")
                    m_dt_trades_for_DB_upd.Rows.Add(trade.n_ExNo, trade.n_ClientExNo, trade.n_TradeNumber.ToString(), trade.n_OrderNumber.ToString(), "P");
            }
            m_dt_trades_for_DB_upd.AcceptChanges();
        }
    }
}
