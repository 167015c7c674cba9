using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace ProtectorEntities
{
    /// <summary>A trade row of sp_GetTrades.</summary>
    public class tb_Trade
    {
        public int n_No { get; set; }
        public int n_ExNo { get; set; }
        public int n_ClientNo { get; set; }
        public int n_ClientExNo { get; set; }
        public int n_Token { get; set; }
        public int n_AssetToken { get; set; }
        public decimal n_TradeNumber { get; set; }
        public decimal n_OrderNumber { get; set; }
        /// <summary>"B" for a buy, "S" for a sell.</summary>
        public string s_BuySell { get; set; }
        public decimal n_Qty { get; set; }
        public DateTime d_LastModifiedDate { get; set; }
        /// <summary>"C " marks a cancelled trade.</summary>
        public string s_Status { get; set; }
    }

    public static class DataTableExtensions
    {
        /// <summary>
        /// One object per row, each property set from the column of the same name (ignoring
        /// case); NULLs and columns without a property are left out.
        /// </summary>
        public static List<T> ToList<T>(this DataTable table) where T : new()
        {
            List<T> list = new List<T>();
            List<KeyValuePair<DataColumn, PropertyInfo>> map = new List<KeyValuePair<DataColumn, PropertyInfo>>();
            foreach (DataColumn column in table.Columns)
            {
                PropertyInfo property = typeof(T).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    map.Add(new KeyValuePair<DataColumn, PropertyInfo>(column, property));
            }
            foreach (DataRow row in table.Rows)
            {
                T item = new T();
                foreach (KeyValuePair<DataColumn, PropertyInfo> pair in map)
                    if (row[pair.Key] != DBNull.Value)
                        pair.Value.SetValue(item, Convert.ChangeType(row[pair.Key], pair.Value.PropertyType));
                list.Add(item);
            }
            return list;
        }
    }
}
