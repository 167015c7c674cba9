// Part of the SQL Server stand-in (see TdsServer.cs): the TYPE_INFO of a column or parameter,
// and how its values are read from and written to a TDS stream.
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal sealed class TdsType
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F, DecimalN = 0x6A,
            NumericN = 0x6C, Guid = 0x24, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
            BigVarChar = 0xA7, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF, BigVarBinary = 0xA5, BigBinary = 0xAD,
            Text = 0x23, NText = 0x63, Image = 0x22, Xml = 0xF1;

        /// <summary>Latin1_General_CI_AS on code page 1252.</summary>
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        /// <summary>
        /// Non-Unicode text is read and written as ISO-8859-1 whatever collation a column or
        /// parameter carries, while SQL Server uses the collation's code page; for code page 1252,
        /// the default here, the bytes 0x80 to 0x9F then stand for other characters than in this
        /// stub.
        /// </summary>
        private static readonly Encoding AnsiEncoding = Encoding.GetEncoding("iso-8859-1");
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        public byte Type;
        public int Length;      // byte length for the N types; maximum length for the variable types (0xFFFF = MAX)
        public byte Precision;
        public byte Scale;
        public byte[] Collation;

        private bool IsVariable { get { return Type == BigVarChar || Type == BigChar || Type == NVarChar || Type == NChar || Type == BigVarBinary || Type == BigBinary; } }
        private bool IsPlp { get { return (IsVariable && Length == 0xFFFF) || Type == Xml; } }
        private bool IsUnicode { get { return Type == NVarChar || Type == NChar || Type == NText || Type == Xml; } }

        public static TdsType Of(byte type, int length)
        {
            return new TdsType { Type = type, Length = length, Collation = DefaultCollation };
        }

        /// <summary>The type a result-set column of this .NET type is sent as.</summary>
        public static TdsType ForClr(Type type, DataTable table, int column)
        {
            switch (System.Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return Of(BitN, 1);
                case TypeCode.Byte: return Of(IntN, 1);
                case TypeCode.Int16: return Of(IntN, 2);
                case TypeCode.Int32: return Of(IntN, 4);
                case TypeCode.Int64: return Of(IntN, 8);
                case TypeCode.Single: return Of(FltN, 4);
                case TypeCode.Double: return Of(FltN, 8);
                case TypeCode.DateTime: return new TdsType { Type = DateTime2N, Scale = 7 };
                case TypeCode.Decimal:
                    // The scale is the largest among the values; a column without values gets 4.
                    byte scale = 0;
                    bool any = false;
                    foreach (DataRow row in table.Rows)
                        if (row[column] is decimal)
                        {
                            any = true;
                            scale = Math.Max(scale, (byte)((decimal.GetBits((decimal)row[column])[3] >> 16) & 0xFF));
                        }
                    return new TdsType { Type = DecimalN, Length = 17, Precision = 38, Scale = any ? scale : (byte)4 };
            }
            if (type == typeof(System.Guid)) return Of(Guid, 16);
            int longest = 0;
            foreach (DataRow row in table.Rows)
            {
                byte[] bytes = row[column] as byte[];
                longest = Math.Max(longest, bytes != null ? bytes.Length : 2 * Convert.ToString(row[column], CultureInfo.InvariantCulture).Length);
            }
            return Of(type == typeof(byte[]) ? BigVarBinary : NVarChar, longest > 8000 ? 0xFFFF : 8000);
        }

        /// <summary>The type of a column declared in SQL, e.g. "NUMERIC(18, 4)" or "VARCHAR(255)".</summary>
        public static TdsType ForDeclaration(string declaration)
        {
            Match m = Regex.Match(declaration.Trim(), @"^\[?(\w+)\]?\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);
            string name = m.Groups[1].Value.ToLowerInvariant(), size = m.Groups[2].Value;
            int n = size.Length == 0 ? 1 : size.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(size);
            switch (name)
            {
                case "varchar": return Of(BigVarChar, n < 0 ? 0xFFFF : n);
                case "char": return Of(BigChar, n);
                case "nvarchar": return Of(NVarChar, n < 0 ? 0xFFFF : 2 * n);
                case "nchar": return Of(NChar, 2 * n);
                case "varbinary": return Of(BigVarBinary, n < 0 ? 0xFFFF : n);
                case "binary": return Of(BigBinary, n);
                case "tinyint": return Of(IntN, 1);
                case "smallint": return Of(IntN, 2);
                case "int": return Of(IntN, 4);
                case "bigint": return Of(IntN, 8);
                case "bit": return Of(BitN, 1);
                case "real": return Of(FltN, 4);
                case "float": return Of(FltN, 8);
                case "money": return Of(MoneyN, 8);
                case "smallmoney": return Of(MoneyN, 4);
                case "datetime": return Of(DateTimN, 8);
                case "smalldatetime": return Of(DateTimN, 4);
                case "date": return Of(DateN, 3);
                // A declared scale is ignored, so datetime2(3) and plain datetime2 both get scale
                // 7 in this stub, while SQL Server keeps the declared scale.
                case "datetime2": return new TdsType { Type = DateTime2N, Scale = 7 };
                case "uniqueidentifier": return Of(Guid, 16);
                case "decimal":
                case "numeric":
                    byte precision = (byte)(size.Length == 0 ? 18 : n);
                    byte scale = (byte)(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0);
                    // SQL Server describes every decimal with the full 17 bytes, whatever its precision.
                    return new TdsType { Type = name == "decimal" ? DecimalN : NumericN, Length = 17, Precision = precision, Scale = scale };
                // Any other name, such as time, datetimeoffset, text, ntext or xml, becomes
                // nvarchar(8000) in this stub; SQL Server keeps those types as declared and
                // rejects a type name it does not know.
                default: return Of(NVarChar, 8000);
            }
        }

        public static TdsType ReadInfo(TdsReader r)
        {
            TdsType t = new TdsType { Type = r.Byte() };
            switch (t.Type)
            {
                case 0x30: t.Type = IntN; t.Length = 1; break;
                case 0x34: t.Type = IntN; t.Length = 2; break;
                case 0x38: t.Type = IntN; t.Length = 4; break;
                case 0x7F: t.Type = IntN; t.Length = 8; break;
                case 0x32: t.Type = BitN; t.Length = 1; break;
                case 0x3B: t.Type = FltN; t.Length = 4; break;
                case 0x3E: t.Type = FltN; t.Length = 8; break;
                case 0x7A: t.Type = MoneyN; t.Length = 4; break;
                case 0x3C: t.Type = MoneyN; t.Length = 8; break;
                case 0x3A: t.Type = DateTimN; t.Length = 4; break;
                case 0x3D: t.Type = DateTimN; t.Length = 8; break;
                case IntN: case BitN: case FltN: case MoneyN: case DateTimN: case Guid:
                    t.Length = r.Byte(); return t;
                case DecimalN: case NumericN:
                    t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); return t;
                case DateN: return t;
                case TimeN: case DateTime2N: case DateTimeOffsetN:
                    t.Scale = r.Byte(); return t;
                case BigVarChar: case BigChar: case NVarChar: case NChar:
                    t.Length = r.UInt16(); t.Collation = r.Bytes(5); return t;
                case BigVarBinary: case BigBinary:
                    t.Length = r.UInt16(); return t;
                case Text: case NText: case Image:
                    t.Length = r.Int32();
                    if (t.Type != Image) t.Collation = r.Bytes(5);
                    return t;
                case Xml:
                    if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                    return t;
                default:
                    // Parameters of other types, such as sql_variant, are rejected by this stub,
                    // while SQL Server accepts them.
                    throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2") + " is not supported by the stand-in.");
            }
            t.Fixed = true;
            return t;
        }

        /// <summary>Set for the fixed-length types, whose values carry no length prefix.</summary>
        public bool Fixed;

        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Type);
            switch (Type)
            {
                case IntN: case BitN: case FltN: case MoneyN: case DateTimN: case Guid:
                    w.Byte(Length); break;
                case DecimalN: case NumericN:
                    w.Byte(Length); w.Byte(Precision); w.Byte(Scale); break;
                case TimeN: case DateTime2N: case DateTimeOffsetN:
                    w.Byte(Scale); break;
                case BigVarChar: case BigChar: case NVarChar: case NChar:
                    w.UInt16(Length); w.Bytes(Collation ?? DefaultCollation); break;
                case BigVarBinary: case BigBinary:
                    w.UInt16(Length); break;
                case Xml:
                    w.Byte(0); break;
                case DateN:
                    break;
                default:
                    // Columns of type text, ntext or image cannot be described by this stub,
                    // though SQL Server sends them in result sets.
                    throw new NotSupportedException("TDS type 0x" + Type.ToString("X2") + " cannot be sent by the stand-in.");
            }
        }

        public object ReadValue(TdsReader r)
        {
            if (IsPlp)
            {
                ulong total = r.UInt64();
                if (total == ulong.MaxValue) return DBNull.Value;
                var bytes = new System.IO.MemoryStream();
                for (int chunk = r.Int32(); chunk > 0; chunk = r.Int32())
                    bytes.Write(r.Bytes(chunk), 0, chunk);
                return Decode(bytes.ToArray());
            }
            if (IsVariable)
            {
                int length = r.UInt16();
                return length == 0xFFFF ? (object)DBNull.Value : Decode(r.Bytes(length));
            }
            if (Type == Text || Type == NText || Type == Image)
            {
                int length = r.Int32();
                return length < 0 ? (object)DBNull.Value : Decode(r.Bytes(length));
            }
            int size = Fixed ? Length : r.Byte();
            if (size == 0) return DBNull.Value;
            byte[] b = r.Bytes(size);
            switch (Type)
            {
                case IntN:
                    return size == 1 ? (object)b[0] : size == 2 ? (object)BitConverter.ToInt16(b, 0) : size == 4 ? (object)BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                case BitN: return b[0] != 0;
                case FltN: return size == 4 ? (object)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case MoneyN:
                    long money = size == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
                    return money / 10000m;
                case DateTimN:
                    return size == 4
                        ? SqlEpoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : SqlEpoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                case Guid: return new System.Guid(b);
                case DecimalN: case NumericN:
                    int[] parts = new int[4];
                    for (int i = 1; i < size; i++)
                        parts[(i - 1) / 4] |= b[i] << (8 * ((i - 1) % 4));
                    return new SqlDecimal(Precision, Scale, b[0] == 1, parts).Value;
                case DateN: return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
                case TimeN: return new TimeSpan(TimeTicks(b, 0, size));
                case DateTime2N:
                    return DateTime.MinValue.AddDays(b[size - 3] | b[size - 2] << 8 | b[size - 1] << 16).AddTicks(TimeTicks(b, 0, size - 3));
                case DateTimeOffsetN:
                    DateTime utc = DateTime.MinValue.AddDays(b[size - 5] | b[size - 4] << 8 | b[size - 3] << 16).AddTicks(TimeTicks(b, 0, size - 5));
                    TimeSpan offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, size - 2));
                    return new DateTimeOffset(utc + offset, offset);
            }
            throw new NotSupportedException("TDS type 0x" + Type.ToString("X2"));
        }

        private long TimeTicks(byte[] b, int start, int count)
        {
            long units = 0;
            for (int i = count - 1; i >= 0; i--)
                units = (units << 8) | b[start + i];
            for (int s = Scale; s < 7; s++)
                units *= 10;
            return units;
        }

        private object Decode(byte[] bytes)
        {
            if (Type == BigVarBinary || Type == BigBinary || Type == Image) return bytes;
            return IsUnicode ? Encoding.Unicode.GetString(bytes) : AnsiEncoding.GetString(bytes);
        }

        public void WriteValue(TdsWriter w, object value)
        {
            bool isNull = value == null || value == DBNull.Value;
            if (IsPlp || IsVariable)
            {
                byte[] bytes = isNull ? null : Encode(value);
                if (IsPlp)
                {
                    if (isNull) { w.UInt64(ulong.MaxValue); return; }
                    w.UInt64((ulong)bytes.Length);
                    if (bytes.Length > 0) { w.Int32(bytes.Length); w.Bytes(bytes); }
                    w.Int32(0);
                }
                else if (isNull) w.UInt16(0xFFFF);
                else { w.UInt16(bytes.Length); w.Bytes(bytes); }
                return;
            }
            if (isNull) { w.Byte(0); return; }
            switch (Type)
            {
                case IntN:
                    long l = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    w.Byte(Length);
                    if (Length == 1) w.Byte((byte)l); else if (Length == 2) w.UInt16((ushort)(short)l); else if (Length == 4) w.Int32((int)l); else w.Int64(l);
                    return;
                case BitN: w.Byte(1); w.Byte(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0); return;
                case FltN:
                    w.Byte(Length);
                    if (Length == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(value, CultureInfo.InvariantCulture)));
                    else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                    return;
                case MoneyN:
                    long money = (long)Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 10000m);
                    w.Byte(Length);
                    if (Length == 4) w.Int32((int)money); else { w.Int32((int)(money >> 32)); w.UInt32((uint)money); }
                    return;
                case DateTimN:
                    DateTime d = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    w.Byte(Length);
                    if (Length == 4) { w.UInt16((d.Date - SqlEpoch).Days); w.UInt16((int)d.TimeOfDay.TotalMinutes); }
                    else { w.Int32((d.Date - SqlEpoch).Days); w.UInt32((uint)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0)); }
                    return;
                case Guid:
                    w.Byte(16); w.Bytes((value is System.Guid ? (System.Guid)value : new System.Guid(value.ToString())).ToByteArray()); return;
                case DecimalN: case NumericN:
                    SqlDecimal dec = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(value, CultureInfo.InvariantCulture)), Precision, Scale);
                    w.Byte(Length);
                    w.Byte(dec.IsPositive ? 1 : 0);
                    byte[] magnitude = new byte[16];
                    for (int i = 0; i < 4; i++) Buffer.BlockCopy(BitConverter.GetBytes(dec.Data[i]), 0, magnitude, 4 * i, 4);
                    for (int i = 0; i < Length - 1; i++) w.Byte(magnitude[i]);
                    return;
                case DateN:
                    w.Byte(3); WriteDays(w, Convert.ToDateTime(value, CultureInfo.InvariantCulture)); return;
                case DateTime2N:
                    DateTime dt = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    int timeBytes = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                    w.Byte(timeBytes + 3);
                    long units = dt.TimeOfDay.Ticks;
                    for (int s = Scale; s < 7; s++) units /= 10;
                    for (int i = 0; i < timeBytes; i++) w.Byte((byte)(units >> (8 * i)));
                    WriteDays(w, dt);
                    return;
            }
            // Values of time and datetimeoffset, and of text, ntext and image, are not sent by
            // this stub, while SQL Server sends all of them.
            throw new NotSupportedException("TDS type 0x" + Type.ToString("X2") + " cannot be sent by the stand-in.");
        }

        private static void WriteDays(TdsWriter w, DateTime d)
        {
            int days = (d.Date - DateTime.MinValue).Days;
            w.Byte(days); w.Byte(days >> 8); w.Byte(days >> 16);
        }

        private byte[] Encode(object value)
        {
            if (value is byte[]) return (byte[])value;
            string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            return IsUnicode ? Encoding.Unicode.GetBytes(text) : AnsiEncoding.GetBytes(text);
        }

        /// <summary>The .NET type of this column's values.</summary>
        public Type ClrType
        {
            get
            {
                switch (Type)
                {
                    case IntN: return Length == 1 ? typeof(byte) : Length == 2 ? typeof(short) : Length == 4 ? typeof(int) : typeof(long);
                    case BitN: return typeof(bool);
                    case FltN: return Length == 4 ? typeof(float) : typeof(double);
                    case MoneyN: case DecimalN: case NumericN: return typeof(decimal);
                    case DateTimN: case DateN: case DateTime2N: return typeof(DateTime);
                    case Guid: return typeof(System.Guid);
                    case BigVarBinary: case BigBinary: case Image: return typeof(byte[]);
                    default: return typeof(string);
                }
            }
        }
    }
}
