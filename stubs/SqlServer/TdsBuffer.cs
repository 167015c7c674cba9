// Part of the SQL Server stand-in (see TdsServer.cs): reading and writing the little-endian
// values, strings and tokens of the TDS protocol.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsReader
    {
        private readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data, int position = 0)
        {
            this.data = data;
            Position = position;
        }

        public bool AtEnd { get { return Position >= data.Length; } }
        public int Remaining { get { return data.Length - Position; } }

        public byte Byte() { return data[Position++]; }
        public byte Peek() { return data[Position]; }

        public byte[] Bytes(int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, Position, result, 0, count);
            Position += count;
            return result;
        }

        public ushort UInt16() { ushort v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
        public int Int32() { int v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
        public uint UInt32() { uint v = BitConverter.ToUInt32(data, Position); Position += 4; return v; }
        public long Int64() { long v = BitConverter.ToInt64(data, Position); Position += 8; return v; }
        public ulong UInt64() { ulong v = BitConverter.ToUInt64(data, Position); Position += 8; return v; }

        public string Unicode(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
        public string BVarChar() { return Unicode(Byte()); }
        public string UsVarChar() { return Unicode(UInt16()); }

        /// <summary>Skips the ALL_HEADERS block that starts batch, RPC and transaction requests.</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(data, Position);
            Position += total;
        }
    }

    internal sealed class TdsWriter
    {
        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray() { return stream.ToArray(); }
        public long Length { get { return stream.Length; } }

        public void Byte(int v) { stream.WriteByte((byte)v); }
        public void Bytes(byte[] v) { stream.Write(v, 0, v.Length); }
        public void UInt16(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int32(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt32(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Int64(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt64(ulong v) { Bytes(BitConverter.GetBytes(v)); }
        public void Unicode(string v) { Bytes(Encoding.Unicode.GetBytes(v)); }
        public void BVarChar(string v) { Byte(v.Length); Unicode(v); }
        public void UsVarChar(string v) { UInt16(v.Length); Unicode(v); }

        public void Done(int token, int status, int command, long rowCount)
        {
            Byte(token);
            UInt16(status);
            UInt16(command);
            Int64(rowCount);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UInt16(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UInt16(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void Error(int number, int state, int severity, string message, string procedure)
        {
            TdsWriter body = new TdsWriter();
            body.Int32(number);
            body.Byte(state);
            body.Byte(severity);
            body.UsVarChar(message);
            // The server name is fixed and the line number is always 1, whereas SQL Server reports
            // its own instance name and the failing line.
            body.BVarChar("SQLSERVERSTANDIN");
            body.BVarChar(procedure ?? string.Empty);
            body.Int32(1);
            Byte(0xAA);
            UInt16((int)body.Length);
            Bytes(body.ToArray());
        }
    }
}
