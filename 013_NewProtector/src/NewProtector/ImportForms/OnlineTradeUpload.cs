/*
 * Runs two SELECT statements in one batch on the shared connection, so the returned DataSet holds
 * the exchange list first and the trade file settings for each exchange second.
 */
using System;
using System.Data;

namespace NewProtector.ImportForms
{
    class OnlineTradeUpload
    {
        public static DataSet GetFileInfo()
        {
            string strSQL = "Select * from v_Exchange order by s_Name \r\n";
            // A missing last trade date falls back to the day before the server's current date.
            strSQL += "SELECT B.s_Name,B.s_MemberCode,B.s_FTPHost, B.s_FTPUserId, B.s_FTPPassword, B.n_MemberType, ISNULL( B.d_LastTradeDate, GETDATE() - 1) d_LastTradeDate, A.*  FROM tb_ExchangeImpExpSkeletonLink A, tb_Exchange B, v_Exchange C WHERE A.n_ExNo = B.n_ExNo AND A.n_ExNo = C.n_ExNo";
            // When this system parameter is true, the ODIN trade file type is added to the filter.
            if (Convert.ToBoolean(GlobalVariables.SystemParam[39]))
            {
                strSQL += " AND s_FileType IN('PENDINGTRADE', 'TRADE', 'ODIN TRADE FILE') ";
            }
            else
            {
                strSQL += " AND s_FileType IN('PENDINGTRADE', 'TRADE') ";
            }
            strSQL += " ORDER By B.s_Name, A.n_StartUpOrder, A.s_SubType";
            DataSet dsTemp = GlobalVariables.Connection.GetDataSet(strSQL);
            return dsTemp;
        }
    }
}
