// Part of the SQL Server stand-in (see TdsServer.cs): one client connection, answering each
// request message with the tokens SqlClient reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal sealed class Session
    {
        private const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

        private readonly TdsServer server;
        private byte[] transaction;
        private string bulkTable;

        public Session(TdsServer server)
        {
            this.server = server;
        }

        public byte[] Handle(int type, byte[] message)
        {
            TdsWriter w = new TdsWriter();
            switch (type)
            {
                case 0x12: return PreLogin();
                case 0x10: Login(new TdsReader(message), w); break;
                case 0x01: Batch(message, w); break;
                case 0x03: Rpc(new TdsReader(message), w); break;
                case 0x0E: TransactionRequest(new TdsReader(message), w); break;
                case 0x07: BulkLoad(new TdsReader(message), w); break;
                case 0x06: w.Done(Done, DoneAttention, 0, 0); break;
                default: throw new IOException("Unsupported TDS message type " + type);
            }
            return w.ToArray();
        }

        private static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty), MARS (off).
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            TdsWriter w = new TdsWriter();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte(i);
                w.Byte(offset >> 8); w.Byte(offset);
                w.Byte(options[i].Length >> 8); w.Byte(options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options)
                w.Bytes(option);
            return w.ToArray();
        }

        private void Login(TdsReader r, TdsWriter w)
        {
            string user = LoginString(r, 40), database = LoginString(r, 68);
            server.Log("LOGIN user=" + user + " database=" + database);
            w.EnvChange(1, database.Length > 0 ? database : "master", "master");
            w.EnvChange(7, TdsType.DefaultCollation, new byte[0]);
            string program = "Microsoft SQL Server";
            w.Byte(0xAD);
            w.UInt16(1 + 4 + 1 + 2 * program.Length + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar(program);
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Done(Done, 0, 0, 0);
        }

        private static string LoginString(TdsReader r, int field)
        {
            r.Position = field;
            int offset = r.UInt16(), chars = r.UInt16();
            r.Position = offset;
            return r.Unicode(chars);
        }

        private void Batch(byte[] message, TdsWriter w)
        {
            TdsReader r = new TdsReader(message);
            r.SkipAllHeaders();
            string sql = r.Unicode(r.Remaining / 2);
            server.Log("SQL " + sql);
            Answer(w, () => AnswerSql(w, sql, new List<Parameter>(), false), Done);
        }

        private void Rpc(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int nameLength = r.UInt16();
            string procedure = nameLength == 0xFFFF ? (r.UInt16() == 10 ? "sp_executesql" : "sp_system") : r.Unicode(nameLength);
            r.UInt16();
            List<Parameter> parameters = new List<Parameter>();
            while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80)
            {
                Parameter p = new Parameter { Name = r.BVarChar(), Output = (r.Byte() & 0x01) != 0 };
                p.Type = TdsType.ReadInfo(r);
                p.Value = p.Type.ReadValue(r);
                parameters.Add(p);
            }
            server.Log("RPC " + procedure + " " + string.Join(", ", parameters.Select(p => p.Name + "=" + Format(p.Value) + (p.Output ? " OUTPUT" : ""))));
            Answer(w, () =>
            {
                if (procedure == "sp_executesql")
                    return AnswerSql(w, Convert.ToString(parameters[0].Value), parameters.Skip(2).ToList(), true);
                return AnswerProcedure(w, procedure, parameters, true);
            }, DoneProc);
        }

        /// <summary>Runs the answer and closes it with its final DONE, or sends the error it raised.</summary>
        private void Answer(TdsWriter w, Func<long> answer, byte doneToken)
        {
            try
            {
                long count = answer();
                w.Done(doneToken, count >= 0 ? DoneCount : 0, 0, Math.Max(0, count));
            }
            catch (SqlErrorAnswer error)
            {
                server.Log("ERROR " + error.Number + " " + error.Message);
                w.Error(error.Number, error.State, 16, error.Message, doneToken == DoneProc ? "" : null);
                w.Done(doneToken, DoneError, 0, 0);
            }
        }

        private long AnswerSql(TdsWriter w, string sql, List<Parameter> parameters, bool inProc)
        {
            Match m = Regex.Match(sql, @"^\s*select\s+@@trancount\s*;\s*SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(.+?)\s+SET\s+FMTONLY\s+OFF", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
                return BulkMetadata(w, ObjectName(m.Groups[1].Value), inProc);
            m = Regex.Match(sql, @"^\s*insert\s+bulk\s+([^\s(]+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                bulkTable = ObjectName(m.Groups[1].Value);
                return -1;
            }
            if (Regex.IsMatch(sql, @"^\s*(?:if\s+object_id\s*\([^)]*\)\s+is\s+not\s+null\s+drop\s+table\s+\S+\s+)?create\s+table\s", RegexOptions.IgnoreCase))
            {
                // Every CREATE TABLE of the batch, each with its balanced column list.
                foreach (Match table in Regex.Matches(sql, @"create\s+table\s+([^\s(]+)\s*\(((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!)))\)", RegexOptions.IgnoreCase))
                    server.RememberTable(ObjectName(table.Groups[1].Value), ColumnDeclarations(table.Groups[2].Value));
                return -1;
            }
            m = Regex.Match(sql, @"^\s*exec(?:ute)?\s+(?:@\w+\s*=\s*)?([\w.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                Match first = Regex.Match(m.Groups[2].Value, @"^(?:@\w+\s*=\s*)?N?'((?:[^']|'')*)'|^(?:@\w+\s*=\s*)?([^\s,;]+)");
                List<Parameter> arguments = new List<Parameter>();
                if (first.Success)
                    arguments.Add(new Parameter { Name = "", Value = first.Groups[1].Success ? first.Groups[1].Value.Replace("''", "'") : first.Groups[2].Value });
                return AnswerProcedure(w, ObjectName(m.Groups[1].Value), arguments, inProc);
            }
            m = Regex.Match(sql, @"^(?:\s*set\s+\w+\s+(?:on|off)\b\s*;?)*\s*(?:with\b.*?\)\s*)?select\b.*?\bfrom\s+([\w.\[\]#]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                string table = ObjectName(m.Groups[1].Value);
                DataSet data = server.LoadAnswer(table);
                if (data == null)
                    throw new SqlErrorAnswer(208, "Invalid object name '" + table + "'.");
                return WriteAnswer(w, data, null, inProc);
            }
            return -1;
        }

        private long AnswerProcedure(TdsWriter w, string procedure, List<Parameter> parameters, bool inProc)
        {
            string name = ObjectName(procedure);
            DataSet data = null;
            if (parameters.Count > 0 && !(parameters[0].Value is DBNull))
            {
                string command = Convert.ToString(parameters[0].Value, CultureInfo.InvariantCulture);
                data = server.LoadAnswer(name + "." + string.Concat(command.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)));
            }
            data = data ?? server.LoadAnswer(name);
            if (data == null)
                throw new SqlErrorAnswer(2812, "Could not find stored procedure '" + name + "'.");
            return WriteAnswer(w, data, parameters, inProc);
        }

        /// <summary>Writes the answer file's result sets, return status and output parameters.</summary>
        private long WriteAnswer(TdsWriter w, DataSet data, List<Parameter> parameters, bool inProc)
        {
            DataTable error = data.Tables["Error"];
            if (error != null && error.Rows.Count > 0)
                throw new SqlErrorAnswer(Convert.ToInt32(error.Rows[0]["Number"]), Convert.ToString(error.Rows[0]["Message"]),
                    error.Columns.Contains("State") ? Convert.ToInt32(error.Rows[0]["State"]) : 1);
            DataTable output = data.Tables["OutputParameters"];
            List<DataTable> results = data.Tables.Cast<DataTable>().Where(t => t != output && t != error).ToList();
            long count = -1;
            for (int i = 0; i < results.Count; i++)
            {
                count = WriteTable(w, results[i]);
                bool more = inProc || i < results.Count - 1;
                if (more)
                    w.Done(inProc ? DoneInProc : Done, DoneCount | DoneMore, 0xC1, count);
            }
            if (parameters == null || !inProc)
                return inProc ? -1 : (results.Count > 0 ? count : -1);
            DataRow values = output != null && output.Rows.Count > 0 ? output.Rows[0] : null;
            w.Byte(0x79);
            w.Int32(values != null && output.Columns.Contains("ReturnValue") ? Convert.ToInt32(values["ReturnValue"]) : 0);
            for (int i = 0; i < parameters.Count; i++)
            {
                Parameter p = parameters[i];
                if (!p.Output) continue;
                string bare = p.Name.TrimStart('@');
                object value = values != null && output.Columns.Contains(bare) ? values[bare] : p.Value;
                w.Byte(0xAC);
                w.UInt16(i);
                w.BVarChar(p.Name.StartsWith("@") ? p.Name : "@" + p.Name);
                w.Byte(0x01);
                w.UInt32(0);
                w.UInt16(0x0001);
                p.Type.WriteInfo(w);
                p.Type.WriteValue(w, value is DBNull ? value : Convert.ChangeType(value, p.Type.ClrType, CultureInfo.InvariantCulture));
            }
            return -1;
        }

        private static long WriteTable(TdsWriter w, DataTable table)
        {
            List<KeyValuePair<string, TdsType>> columns = table.Columns.Cast<DataColumn>()
                .Select(c => new KeyValuePair<string, TdsType>(c.ColumnName, TdsType.ForClr(c.DataType, table, c.Ordinal))).ToList();
            WriteMetadata(w, columns);
            foreach (DataRow row in table.Rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < columns.Count; i++)
                    columns[i].Value.WriteValue(w, row[i]);
            }
            return table.Rows.Count;
        }

        private static void WriteMetadata(TdsWriter w, List<KeyValuePair<string, TdsType>> columns)
        {
            w.Byte(0x81);
            w.UInt16(columns.Count);
            foreach (KeyValuePair<string, TdsType> column in columns)
            {
                w.UInt32(0);
                w.UInt16(0x0001 | 0x0008);
                column.Value.WriteInfo(w);
                w.BVarChar(column.Key);
            }
        }

        /// <summary>
        /// SqlBulkCopy's first query: the transaction count, the target table's columns (no rows)
        /// and each column's collation.
        /// </summary>
        private long BulkMetadata(TdsWriter w, string table, bool inProc)
        {
            List<KeyValuePair<string, TdsType>> columns = server.TableColumns(table);
            if (columns == null)
                throw new SqlErrorAnswer(208, "Invalid object name '" + table + "'.");
            byte done = inProc ? DoneInProc : Done;
            WriteMetadata(w, new List<KeyValuePair<string, TdsType>> { new KeyValuePair<string, TdsType>("", TdsType.Of(TdsType.IntN, 4)) });
            w.Byte(0xD1);
            TdsType.Of(TdsType.IntN, 4).WriteValue(w, transaction != null ? 1 : 0);
            w.Done(done, DoneCount | DoneMore, 0xC1, 1);
            WriteMetadata(w, columns);
            w.Done(done, DoneCount | DoneMore, 0xC1, 0);
            TdsType name = TdsType.Of(TdsType.NVarChar, 256);
            WriteMetadata(w, new List<KeyValuePair<string, TdsType>>
            {
                new KeyValuePair<string, TdsType>("colid", TdsType.Of(TdsType.IntN, 4)),
                new KeyValuePair<string, TdsType>("name", name),
                new KeyValuePair<string, TdsType>("tds_collation", TdsType.Of(TdsType.BigVarBinary, 5)),
                new KeyValuePair<string, TdsType>("collation_name", name),
            });
            for (int i = 0; i < columns.Count; i++)
            {
                w.Byte(0xD1);
                TdsType.Of(TdsType.IntN, 4).WriteValue(w, i + 1);
                name.WriteValue(w, columns[i].Key);
                TdsType.Of(TdsType.BigVarBinary, 5).WriteValue(w, DBNull.Value);
                name.WriteValue(w, DBNull.Value);
            }
            return columns.Count;
        }

        private void BulkLoad(TdsReader r, TdsWriter w)
        {
            List<KeyValuePair<string, TdsType>> columns = new List<KeyValuePair<string, TdsType>>();
            long rows = 0;
            while (!r.AtEnd)
            {
                byte token = r.Byte();
                if (token == 0x81)
                {
                    columns.Clear();
                    int count = r.UInt16();
                    for (int i = 0; i < count; i++)
                    {
                        r.UInt32();
                        r.UInt16();
                        TdsType type = TdsType.ReadInfo(r);
                        if (type.Type == TdsType.Text || type.Type == TdsType.NText || type.Type == TdsType.Image)
                            for (int parts = r.Byte(); parts > 0; parts--) r.UsVarChar();
                        columns.Add(new KeyValuePair<string, TdsType>(r.BVarChar(), type));
                    }
                }
                else if (token == 0xD1)
                {
                    object[] values = columns.Select(c => c.Value.ReadValue(r)).ToArray();
                    server.Log("BULK " + bulkTable + " (" + string.Join(", ", columns.Select(c => c.Key)) + ") " + string.Join(", ", values.Select(Format)));
                    rows++;
                }
                else if (token == Done)
                    r.Position += 12;
                else
                    throw new IOException("Unexpected token 0x" + token.ToString("X2") + " in bulk data");
            }
            w.Done(Done, DoneCount, 0, rows);
        }

        private void TransactionRequest(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int request = r.UInt16();
            byte[] none = new byte[0];
            if (request == 5)
            {
                transaction = server.NewTransaction();
                server.Log("BEGIN TRANSACTION");
                w.EnvChange(8, transaction, none);
            }
            else if (request == 7 || request == 8)
            {
                server.Log(request == 7 ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION");
                w.EnvChange(request == 7 ? 9 : 10, none, transaction ?? new byte[8]);
                transaction = null;
            }
            w.Done(Done, 0, 0, 0);
        }

        private static List<KeyValuePair<string, TdsType>> ColumnDeclarations(string body)
        {
            List<KeyValuePair<string, TdsType>> columns = new List<KeyValuePair<string, TdsType>>();
            foreach (string part in Regex.Split(body, @",(?![^(]*\))"))
            {
                Match m = Regex.Match(part.Trim(), @"^\[?(\w+)\]?\s+(.+)$", RegexOptions.Singleline);
                if (m.Success && !Regex.IsMatch(m.Groups[1].Value, "^(constraint|primary|unique|foreign|check)$", RegexOptions.IgnoreCase))
                    columns.Add(new KeyValuePair<string, TdsType>(m.Groups[1].Value, TdsType.ForDeclaration(m.Groups[2].Value)));
            }
            return columns;
        }

        /// <summary>The last part of a possibly qualified and bracketed name: [dbo].[X] gives X.</summary>
        private static string ObjectName(string name)
        {
            string[] parts = name.Trim().TrimEnd(';').Split('.');
            return parts[parts.Length - 1].Trim('[', ']', '"');
        }

        private static string Format(object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (value is string) return "'" + value + "'";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is byte[]) return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private sealed class Parameter
        {
            public string Name;
            public bool Output;
            public TdsType Type;
            public object Value;
        }
    }
}
