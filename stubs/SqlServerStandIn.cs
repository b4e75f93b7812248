// Stand-in for SQL Server, which does not run here: a TDS server on 127.0.0.1 that answers only what
// Mono's SqlClient sends for DatabaseResxWriter (prelogin without encryption, login, "use [database]"
// and the RPC call of Internationalization.WriteLocalizedString). It does what the procedure in
// sql/Internationalization.sql does, inserting or updating the row in a table kept in memory per
// database, and prints each row that it writes. Anything else gets a TDS error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Installer.InstallTools.Internationalization.Stubs
{
    public class SqlServerStandIn
    {
        private const string c_ServerName = "SqlServerStandIn";
        private const string c_LoginDatabase = "master";
        private const string c_ProcedureName = "Internationalization.WriteLocalizedString";
        private const byte c_Prelogin = 0x12;
        private const byte c_Login = 0x10;
        private const byte c_SqlBatch = 0x01;
        private const byte c_Rpc = 0x03;
        private static readonly string[] c_ParameterNames = { "@LanguageSpecifier", "@ResourceSetName", "@ResourceSetDescription", "@ResourceKeyName", "@ResourceKeyComment", "@LocalizedValue" };

        // VERSION 15.0.2000 and ENCRYPTION 0x02 (not supported), so the client logs in without TLS.
        private static readonly byte[] c_PreloginReply = { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 };
        private static readonly byte[] c_CollationChange = { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 };

        private TcpListener m_Listener;

        // Per database, the rows of the table, keyed by language, resource set and key as SQL Server's
        // default collation compares them.
        private Dictionary<string, Dictionary<string, string[]>> m_Tables = new Dictionary<string, Dictionary<string, string[]>>(StringComparer.OrdinalIgnoreCase);

        public static void Main(string[] args)
        {
            SqlServerStandIn server = new SqlServerStandIn(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", server.Port);
            server.Serve();
        }

        public SqlServerStandIn(int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        /// <summary>
        /// The rows of the database's table, each as the procedure's six values in parameter order.
        /// </summary>
        public IList<string[]> GetRows(string database)
        {
            lock (m_Tables)
            {
                Dictionary<string, string[]> table;
                return m_Tables.TryGetValue(database, out table) ? new List<string[]>(table.Values) : new List<string[]>();
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    new Thread(() => ServeClient(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stop closes the listener, which ends the wait for the next client.
            }
        }

        private void ServeClient(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                string database = c_LoginDatabase;
                byte type;
                byte status;
                byte[] message;

                while (ReadMessage(stream, out type, out status, out message))
                {
                    // A pooled connection opened again is reset to the login database.
                    if ((status & 0x08) != 0)
                    {
                        database = c_LoginDatabase;
                    }

                    MemoryStream reply = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(reply);
                    try
                    {
                        if (type == c_Prelogin)
                        {
                            // The same prelogin reply goes out whatever options the client asks
                            // for, unlike SQL Server, which answers from its own configuration and
                            // the client's request.
                            writer.Write(c_PreloginReply);
                        }
                        else if (type == c_Login)
                        {
                            // The login message is never read, so any user name and password log
                            // in here, whereas SQL Server checks them and refuses a wrong login
                            // with an error.
                            WriteLoginReply(writer);
                        }
                        else if (type == c_SqlBatch)
                        {
                            // Only 'use [name]' runs, and any name is taken as a database without
                            // checking that it exists; SQL Server runs any batch and reports an
                            // error for a database that does not exist.
                            database = RunBatch(message, database, writer);
                        }
                        else if (type == c_Rpc)
                        {
                            RunProcedure(message, database, writer);
                        }
                        else
                        {
                            throw new StandInException(50000, string.Format("The stand-in takes no TDS message of type 0x{0:X2}.", type));
                        }
                    }
                    catch (StandInException x)
                    {
                        reply.SetLength(0);
                        WriteError(writer, x.Number, x.Message);
                        WriteDone(writer, type == c_Rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
                    }

                    // The whole reply goes out as one packet whatever packet size was agreed at
                    // login, whereas SQL Server splits a reply into packets of that size.
                    SendMessage(stream, reply.ToArray());
                }
            }
        }

        private static void WriteLoginReply(BinaryWriter writer)
        {
            WriteDatabaseChange(writer, c_LoginDatabase, c_LoginDatabase);
            writer.Write(c_CollationChange);

            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + 2 * c_ServerName.Length + 4));
            writer.Write((byte)0x01);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(writer, c_ServerName);
            writer.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            WriteDone(writer, 0xFD, 0, 0);
        }

        /// <summary>
        /// Runs "use [database]", the only batch that DatabaseResxWriter sends, and returns the
        /// session's database.
        /// </summary>
        private static string RunBatch(byte[] message, string database, BinaryWriter writer)
        {
            int headersLength = BitConverter.ToInt32(message, 0);
            string text = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
            Match use = Regex.Match(text, @"^\s*use\s+\[([^\]]+)\]\s*;?\s*$", RegexOptions.IgnoreCase);

            if (!use.Success)
            {
                throw new StandInException(50000, string.Format("The stand-in runs no batch but 'use [database]': '{0}'.", text));
            }

            WriteDatabaseChange(writer, use.Groups[1].Value, database);
            WriteDone(writer, 0xFD, 0, 0);
            return use.Groups[1].Value;
        }

        /// <summary>
        /// Runs the RPC call of Internationalization.WriteLocalizedString: inserts the row, or
        /// updates it where its language, resource set and key already stand.
        /// </summary>
        private void RunProcedure(byte[] message, string database, BinaryWriter writer)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(reader.ReadInt32() - 4);
            string procedureName = Encoding.Unicode.GetString(reader.ReadBytes(2 * reader.ReadUInt16()));
            reader.ReadUInt16();

            if (!string.Equals(procedureName, c_ProcedureName, StringComparison.OrdinalIgnoreCase))
            {
                throw new StandInException(2812, string.Format("Could not find stored procedure '{0}'.", procedureName));
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string parameterName = Encoding.Unicode.GetString(reader.ReadBytes(2 * reader.ReadByte()));
                reader.ReadByte();
                if (reader.ReadByte() != 0xE7)
                {
                    throw new StandInException(50000, string.Format("The stand-in takes only nvarchar parameters, not the type of '{0}'.", parameterName));
                }

                bool isMax = reader.ReadUInt16() == 0xFFFF;
                reader.ReadBytes(5);
                parameters[parameterName] = isMax ? ReadPlpString(reader) : ReadString(reader);
            }

            string[] row = new string[c_ParameterNames.Length];
            for (int i = 0; i < row.Length; ++i)
            {
                // A C# null arrives as a default with no value, and the procedure has no defaults.
                if (!parameters.TryGetValue(c_ParameterNames[i], out row[i]) || row[i] == null)
                {
                    throw new StandInException(201, string.Format("Procedure or function 'WriteLocalizedString' expects parameter '{0}', which was not supplied.", c_ParameterNames[i]));
                }
            }

            bool updated;
            lock (m_Tables)
            {
                Dictionary<string, string[]> table;
                if (!m_Tables.TryGetValue(database, out table))
                {
                    // A database seen for the first time gets an empty table here, while SQL
                    // Server needs the database and its table to exist before the procedure can
                    // write to them.
                    table = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                    m_Tables[database] = table;
                }

                string key = string.Join("\0", row[0], row[1], row[3]);
                updated = table.ContainsKey(key);
                table[key] = row;
            }

            Console.WriteLine("{0} [{1}]: '{2}'", updated ? "Updated" : "Inserted", database, string.Join("', '", row));
            writer.Write((byte)0x79);
            writer.Write(0);
            WriteDone(writer, 0xFE, 0, 0xE0);
        }

        private static string ReadString(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
        }

        private static string ReadPlpString(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }

            MemoryStream value = new MemoryStream();
            for (int chunkLength = reader.ReadInt32(); chunkLength != 0; chunkLength = reader.ReadInt32())
            {
                value.Write(reader.ReadBytes(chunkLength), 0, chunkLength);
            }

            return Encoding.Unicode.GetString(value.ToArray());
        }

        private static void WriteDatabaseChange(BinaryWriter writer, string newDatabase, string oldDatabase)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(3 + 2 * (newDatabase.Length + oldDatabase.Length)));
            writer.Write((byte)0x01);
            WriteBVarChar(writer, newDatabase);
            WriteBVarChar(writer, oldDatabase);
        }

        private static void WriteError(BinaryWriter writer, int number, string message)
        {
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * c_ServerName.Length + 1 + 4));
            writer.Write(number);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)message.Length);
            writer.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(writer, c_ServerName);
            WriteBVarChar(writer, string.Empty);
            writer.Write(1);
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, ushort command)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(command);
            writer.Write(0L);
        }

        private static void WriteBVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// Reads one whole message, gathering its packets; false when the client has gone.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte status, out byte[] message)
        {
            MemoryStream payload = new MemoryStream();
            type = 0;
            status = 0;
            message = null;

            while ((status & 0x01) == 0)
            {
                byte[] header = new byte[8];
                if (!ReadFully(stream, header))
                {
                    return false;
                }

                type = header[0];
                status |= header[1];
                byte[] packet = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, packet))
                {
                    return false;
                }

                payload.Write(packet, 0, packet.Length);
            }

            message = payload.ToArray();
            return true;
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            try
            {
                for (int read = 0, count; read < buffer.Length; read += count)
                {
                    count = stream.Read(buffer, read, buffer.Length - read);
                    if (count == 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static void SendMessage(Stream stream, byte[] payload)
        {
            byte[] packet = new byte[payload.Length + 8];
            packet[0] = 0x04;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            payload.CopyTo(packet, 8);
            stream.Write(packet, 0, packet.Length);
        }

        private class StandInException : Exception
        {
            public StandInException(int number, string message) : base(message)
            {
                Number = number;
            }

            public int Number { get; private set; }
        }
    }
}
