// Part of the SQL Server stand-in: TDS tokens, values and result sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>Writes the tokens of a tabular result message.</summary>
    sealed class TokenWriter
    {
        /// <summary>The server's collation, Latin1_General_CI_AS.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly MemoryStream _stream = new MemoryStream();

        public byte[] ToArray() { return _stream.ToArray(); }
        public void Byte(byte value) { _stream.WriteByte(value); }
        public void Bytes(byte[] value) { _stream.Write(value, 0, value.Length); }
        public void UShort(ushort value) { Bytes(BitConverter.GetBytes(value)); }
        public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }
        public void Long(long value) { Bytes(BitConverter.GetBytes(value)); }

        public void BVarChar(string value)
        {
            Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarChar(string value)
        {
            UShort((ushort)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>ENVCHANGE: new and old values, counted in characters (text) or bytes.</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool text)
        {
            int unit = text ? 2 : 1;
            Byte(0xE3);
            UShort((ushort)(3 + newValue.Length + oldValue.Length));
            Byte(type);
            Byte((byte)(newValue.Length / unit));
            Bytes(newValue);
            Byte((byte)(oldValue.Length / unit));
            Bytes(oldValue);
        }

        public void Error(string message, int number)
        {
            var body = new TokenWriter();
            body.Int(number);
            body.Byte(1);
            body.Byte(16);
            body.UsVarChar(message);
            body.BVarChar("SqlServer");
            body.BVarChar("");
            body.Int(1);
            byte[] bytes = body.ToArray();
            Byte(0xAA);
            UShort((ushort)bytes.Length);
            Bytes(bytes);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, ushort status, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(0);
            Long(rowCount);
        }
    }

    /// <summary>Reads the typed values of RPC parameters.</summary>
    static class TdsValues
    {
        /// <summary>
        /// Only INTN, BITN, FLTN, DATETIMN, GUID, the character and binary types and SQL_VARIANT
        /// are read. Any other type, such as DECIMAL or DATETIME2, throws NotSupportedException
        /// here, where SQL Server would accept the parameter.
        /// </summary>
        public static object Read(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                case 0x24: // GUID
                    reader.ReadByte();
                    return Fixed(type, reader.ReadBytes(reader.ReadByte()));
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                {
                    ushort maxLength = reader.ReadUInt16();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text)
                    {
                        reader.ReadBytes(5);
                    }
                    byte[] data = maxLength == 0xFFFF ? ReadPlp(reader) : ReadShortLength(reader);
                    if (data == null || !text)
                    {
                        return data;
                    }
                    return (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8).GetString(data);
                }
                case 0x62: // SSVARIANT
                {
                    reader.ReadUInt32();
                    int length = reader.ReadInt32();
                    if (length == 0)
                    {
                        return null;
                    }
                    byte baseType = reader.ReadByte();
                    byte propBytes = reader.ReadByte();
                    reader.ReadBytes(propBytes);
                    byte[] data = reader.ReadBytes(length - 2 - propBytes);
                    switch (baseType)
                    {
                        case 0xE7: case 0xEF: return Encoding.Unicode.GetString(data);
                        case 0xA7: case 0xAF: return Encoding.UTF8.GetString(data);
                        case 0x30: case 0x34: case 0x38: case 0x7F: return Fixed(0x26, data);
                        case 0x32: return Fixed(0x68, data);
                        case 0x3E: case 0x3B: return Fixed(0x6D, data);
                        case 0x3D: return Fixed(0x6F, data);
                        case 0x24: return Fixed(0x24, data);
                        default: return data;
                    }
                }
                default:
                    throw new NotSupportedException("TDS parameter type " + type);
            }
        }

        static object Fixed(byte type, byte[] data)
        {
            if (data.Length == 0)
            {
                return null;
            }
            switch (type)
            {
                case 0x26:
                    switch (data.Length)
                    {
                        case 1: return (long)data[0];
                        case 2: return (long)BitConverter.ToInt16(data, 0);
                        case 4: return (long)BitConverter.ToInt32(data, 0);
                        default: return BitConverter.ToInt64(data, 0);
                    }
                case 0x68: return data[0] != 0 ? 1L : 0L;
                case 0x6D: return data.Length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                case 0x6F:
                    // DATETIME counts time in 1/300-second ticks, so 300 ticks give 1000 ms. The
                    // stub passes the result to SQLite as yyyy-MM-dd HH:mm:ss.fff text, not as the
                    // date value SQL Server would keep.
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, 0))
                        .AddMilliseconds(BitConverter.ToUInt32(data, 4) * 10.0 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
                default: return new Guid(data).ToString();
            }
        }

        static byte[] ReadShortLength(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            uint chunk;
            while ((chunk = reader.ReadUInt32()) != 0)
            {
                data.Write(reader.ReadBytes((int)chunk), 0, (int)chunk);
            }
            return data.ToArray();
        }
    }

    /// <summary>Writes an SQLite result as COLMETADATA and ROW tokens.</summary>
    static class ResultSet
    {
        enum Kind { Int, BigInt, Float, Text }

        /// <summary>
        /// SQL Server describes each column by its declared type. The stub instead sends every
        /// column as INTN of 4 or 8 bytes, FLTN of 8 bytes or NVARCHAR(max), with user type 0 and
        /// only the nullable flag. KindOf picks the kind from the SQLite type name and the values
        /// read, so a BIGINT column whose values all fit in int is sent as 4-byte INTN.
        /// </summary>
        public static int Write(SqliteDataReader reader, TokenWriter response)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }

            var kinds = new Kind[reader.FieldCount];
            response.Byte(0x81);
            response.UShort((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                kinds[i] = KindOf(reader.GetDataTypeName(i), rows, i);
                response.Int(0);
                response.UShort(0x0001);
                switch (kinds[i])
                {
                    case Kind.Int: response.Byte(0x26); response.Byte(4); break;
                    case Kind.BigInt: response.Byte(0x26); response.Byte(8); break;
                    case Kind.Float: response.Byte(0x6D); response.Byte(8); break;
                    default: response.Byte(0xE7); response.UShort(0xFFFF); response.Bytes(TokenWriter.Collation); break;
                }
                response.BVarChar(reader.GetName(i));
            }

            foreach (object[] row in rows)
            {
                response.Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object value = row[i] is DBNull ? null : row[i];
                    switch (kinds[i])
                    {
                        case Kind.Int:
                            response.Byte((byte)(value == null ? 0 : 4));
                            if (value != null) response.Int(Convert.ToInt32(value));
                            break;
                        case Kind.BigInt:
                            response.Byte((byte)(value == null ? 0 : 8));
                            if (value != null) response.Long(Convert.ToInt64(value));
                            break;
                        case Kind.Float:
                            response.Byte((byte)(value == null ? 0 : 8));
                            if (value != null) response.Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                            break;
                        default:
                            WritePlpText(response, value);
                            break;
                    }
                }
            }
            return rows.Count;
        }

        static Kind KindOf(string declared, List<object[]> rows, int column)
        {
            string type = (declared ?? string.Empty).ToUpperInvariant();
            if (type.Contains("CHAR") || type.Contains("TEXT") || type.Contains("CLOB"))
            {
                return Kind.Text;
            }
            bool integral = type.Contains("INT"), floating = false, text = false;
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value is long || value is int || value is short || value is byte || value is bool)
                {
                    integral = true;
                    if (Convert.ToInt64(value) > int.MaxValue || Convert.ToInt64(value) < int.MinValue)
                    {
                        return Kind.BigInt;
                    }
                }
                else if (value is double || value is float || value is decimal)
                {
                    floating = true;
                }
                else if (!(value is DBNull) && value != null)
                {
                    text = true;
                }
            }
            return text ? Kind.Text : floating ? Kind.Float : integral ? Kind.Int : Kind.Text;
        }

        static void WritePlpText(TokenWriter response, object value)
        {
            if (value == null)
            {
                response.Long(-1);
                return;
            }
            byte[] data = Encoding.Unicode.GetBytes(value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            response.Long(data.Length);
            if (data.Length > 0)
            {
                response.Int(data.Length);
                response.Bytes(data);
            }
            response.Int(0);
        }
    }
}
