// Part of the SQL Server stand-in: one client connection, its TDS messages and its SQLite connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    sealed class Session : IDisposable
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneInTransaction = 0x04, DoneCount = 0x10, DoneAttention = 0x20;
        const int PacketSize = 4096;
        static readonly Encoding Unicode = Encoding.Unicode;
        static long s_transactions;

        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly SqliteConnection _db;
        readonly bool _verbose;
        byte[] _transaction;

        public Session(TcpClient client, string connectionString, bool verbose)
        {
            _client = client;
            _stream = client == null ? null : client.GetStream();
            _verbose = verbose;
            _db = new SqliteConnection(connectionString);
            _db.Open();
            using (var pragma = new SqliteCommand("PRAGMA busy_timeout = 10000", _db))
            {
                pragma.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            _db.Dispose();
            if (_client != null)
            {
                _client.Close();
            }
        }

        /// <summary>Runs a T-SQL script whose batches are separated by GO lines.</summary>
        public void RunScript(string script)
        {
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                foreach (string statement in Translator.Translate(batch))
                {
                    using (var command = new SqliteCommand(statement, _db))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    var response = new TokenWriter();
                    try
                    {
                        switch (type)
                        {
                            case PreLogin: WritePreLogin(response); break;
                            // The LOGIN7 payload is never read, so user, password and database are
                            // ignored, whereas SQL Server checks them.
                            case Login7: WriteLogin(response); break;
                            case SqlBatch: RunBatch(message, response); break;
                            case Rpc: RunRpc(message, response); break;
                            case TransactionManager: RunTransactionRequest(message, response); break;
                            // Attention is only acknowledged. Each message is answered before the
                            // next is read, so nothing is cancelled, unlike SQL Server, which
                            // cancels the running request.
                            case Attention: response.Done(0xFD, DoneAttention, 0); break;
                            default: throw new NotSupportedException("TDS message type " + type);
                        }
                    }
                    catch (Exception ex) when (!(ex is IOException))
                    {
                        response = new TokenWriter();
                        // Every failure here is reported as error number 50000, not the number SQL
                        // Server would give for that failure.
                        response.Error(ex.Message, 50000);
                        response.Done(0xFD, DoneError, 0);
                    }
                    Send(response.ToArray());
                }
            }
            catch (IOException)
            {
            }
        }

        byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header, 8))
                {
                    return null;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var payload = new byte[length - 8];
                if (!ReadExactly(payload, payload.Length))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        void Send(byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + chunk == data.Length;
                int length = chunk + 8;
                var packet = new byte[length];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(length >> 8);
                packet[3] = (byte)length;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                _stream.Write(packet, 0, length);
                offset += chunk;
            }
            while (offset < data.Length);
        }

        static void WritePreLogin(TokenWriter response)
        {
            // VERSION 10.50.1600, ENCRYPTION not supported, INSTOPT, MARS off.
            byte[][] options = { new byte[] { 10, 50, 0x06, 0x40, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                response.Byte(tokens[i]);
                response.Byte((byte)(offset >> 8));
                response.Byte((byte)offset);
                response.Byte(0);
                response.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            response.Byte(0xFF);
            foreach (byte[] option in options)
            {
                response.Bytes(option);
            }
        }

        static void WriteLogin(TokenWriter response)
        {
            response.EnvChange(1, Unicode.GetBytes("ObjectDAL"), Unicode.GetBytes("master"), true);
            response.EnvChange(7, TokenWriter.Collation, new byte[0], false);
            response.EnvChange(4, Unicode.GetBytes(PacketSize.ToString()), Unicode.GetBytes(PacketSize.ToString()), true);
            var ack = new TokenWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 10, 50, 0x06, 0x40 });
            byte[] body = ack.ToArray();
            response.Byte(0xAD);
            response.UShort((ushort)body.Length);
            response.Bytes(body);
            response.Done(0xFD, 0, 0);
        }

        static int SkipAllHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        void RunBatch(byte[] message, TokenWriter response)
        {
            int start = SkipAllHeaders(message);
            string sql = Unicode.GetString(message, start, message.Length - start);
            Execute(sql, new Dictionary<string, object>(), response, 0xFD);
        }

        void RunRpc(byte[] message, TokenWriter response)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.BaseStream.Position = SkipAllHeaders(message);
            ushort nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "?") : Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();
            var parameters = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < message.Length)
            {
                string name = Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(name, TdsValues.Read(reader)));
            }
            // Only sp_executesql is run. Any other procedure gets error 2812 even where SQL Server
            // would run it.
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
            {
                response.Error("Could not find stored procedure '" + procedure + "'.", 2812);
                response.Done(0xFE, DoneError, 0);
                return;
            }
            var values = new Dictionary<string, object>();
            // Values from index 2 on are bound by name. The declaration string at index 1 is
            // skipped, so declared types and output parameters are ignored, unlike SQL Server.
            for (int i = 2; i < parameters.Count; i++)
            {
                values[parameters[i].Key] = parameters[i].Value;
            }
            if (Execute((string)parameters[0].Value, values, response, 0xFF))
            {
                response.Byte(0x79);
                response.Int(0);
            }
            response.Done(0xFE, 0, 0);
        }

        /// <summary>Runs a T-SQL batch; writes each statement's result and DONE token. False where a statement failed.</summary>
        bool Execute(string sql, Dictionary<string, object> parameters, TokenWriter response, byte doneToken)
        {
            List<string> statements = Translator.Translate(sql);
            if (_verbose)
            {
                Console.WriteLine("T-SQL: {0}\nSQLite: {1}", sql, string.Join("; ", statements));
            }
            ushort inTransaction = _transaction == null ? (ushort)0 : DoneInTransaction;
            for (int i = 0; i < statements.Count; i++)
            {
                ushort more = doneToken == 0xFF || i < statements.Count - 1 ? DoneMore : (ushort)0;
                try
                {
                    using (var command = new SqliteCommand(statements[i], _db))
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                        {
                            if (Regex.IsMatch(statements[i], Regex.Escape(parameter.Key) + @"\b", RegexOptions.IgnoreCase))
                            {
                                command.Parameters.Add(new SqliteParameter(parameter.Key, parameter.Value ?? DBNull.Value));
                            }
                        }
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.FieldCount > 0)
                            {
                                int rows = ResultSet.Write(reader, response);
                                response.Done(doneToken, (ushort)(more | DoneCount | inTransaction), rows);
                            }
                            else
                            {
                                response.Done(doneToken, (ushort)(more | DoneCount | inTransaction), Math.Max(reader.RecordsAffected, 0));
                            }
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    if (_verbose)
                    {
                        Console.WriteLine("Error: " + ex.Message);
                    }
                    response.Error(ex.Message, 50000);
                    response.Done(doneToken, (ushort)(DoneError | inTransaction), 0);
                    return false;
                }
            }
            if (statements.Count == 0)
            {
                response.Done(doneToken, 0, 0);
            }
            return true;
        }

        void RunTransactionRequest(byte[] message, TokenWriter response)
        {
            int start = SkipAllHeaders(message);
            ushort request = BitConverter.ToUInt16(message, start);
            if (_verbose)
            {
                Console.WriteLine("Transaction manager request {0}", request);
            }
            switch (request)
            {
                case 5: // TM_BEGIN_XACT
                    Run("BEGIN");
                    _transaction = BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref s_transactions));
                    response.EnvChange(8, _transaction, new byte[0], false);
                    break;
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    if (_transaction != null)
                    {
                        Run(request == 7 ? "COMMIT" : "ROLLBACK");
                        response.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], _transaction, false);
                        _transaction = null;
                    }
                    break;
                // Only begin, commit and rollback are handled. Other requests, such as save
                // points, which SQL Server supports, get error 8524 here.
                default:
                    response.Error("Transaction manager request " + request + " is not supported.", 8524);
                    response.Done(0xFD, DoneError, 0);
                    return;
            }
            response.Done(0xFD, 0, 0);
        }

        void Run(string sql)
        {
            using (var command = new SqliteCommand(sql, _db))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
