// Stand-in for Microsoft SQL Server, for running ClassLibraryMSDasboard where no SQL Server can be had.
// It speaks only the part of TDS 7.4 that System.Data.SqlClient uses for the library (no TLS, no password
// check) and hands each statement to one in-memory SQLite database, which does all the work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServer : IDisposable
    {
        // TDS types of the result columns
        const byte INTN = 0x26, FLTN = 0x6D, DATETIMN = 0x6F, NVARCHAR = 0xE7;

        // server name in the login and error replies
        const string ServerName = "SqlServerStandIn";

        // collation SQL_Latin1_General_CP1_CI_AS
        static readonly byte[] myCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>
        /// Every connection shares this one database. The Initial Catalog of the login is never
        /// read, unlike SQL Server, which opens that database.
        /// </summary>
        readonly SqliteConnection myDatabase = new SqliteConnection("Data Source=:memory:");
        readonly object myLock = new object();
        readonly TcpListener myListener;

        public int Port { get; }

        /// <summary>
        /// Runs the scripts on a new in-memory database and listens on 127.0.0.1:port (0 for a free port)
        /// </summary>
        public SqlServer(int port, params string[] scripts)
        {
            // open the database and run each script on it
            myDatabase.Open();
            foreach (string script in scripts)
            {
                using (SqliteCommand myCommand = new SqliteCommand(File.ReadAllText(script), myDatabase))
                {
                    myCommand.ExecuteNonQuery();
                }
            }

            // listen on the loopback address and serve each client on its own thread
            myListener = new TcpListener(IPAddress.Loopback, port);
            myListener.Start();
            Port = ((IPEndPoint)myListener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        /// <summary>
        /// dotnet run -- PORT SCRIPT.sql...
        /// </summary>
        public static void Main(string[] args)
        {
            SqlServer myServer = new SqlServer(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + myServer.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            myListener.Stop();
            lock (myLock)
            {
                myDatabase.Dispose();
            }
        }

        void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient myClient = myListener.AcceptTcpClient();
                    new Thread(() => Serve(myClient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        void Serve(TcpClient client)
        {
            int packetSize = 4096;
            using (client)
            using (NetworkStream myStream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] myMessage = ReadMessage(myStream, out byte type);
                        if (type == 0x12)
                        {
                            // PRELOGIN: VERSION, ENCRYPTION not supported, INSTOPT, THREADID and MARS off
                            WriteMessage(myStream, new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1,
                                0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 }, packetSize);
                        }
                        else if (type == 0x10)
                        {
                            // LOGIN7: keep the packet size the client asks for, and accept any login
                            packetSize = BitConverter.ToInt32(myMessage, 8);
                            WriteMessage(myStream, LoginReply(), packetSize);
                        }
                        else if (type == 0x01)
                        {
                            // SQL batch: the text after ALL_HEADERS
                            int headers = BitConverter.ToInt32(myMessage, 0);
                            // SQLite runs the text as it stands. T-SQL that SQLite cannot parse
                            // fails, unlike on SQL Server.
                            string mySql = Encoding.Unicode.GetString(myMessage, headers, myMessage.Length - headers);
                            WriteMessage(myStream, Execute(mySql, new List<SqliteParameter>(), false), packetSize);
                        }
                        else if (type == 0x03)
                        {
                            // RPC: sp_executesql with the statement, its declarations and the values
                            List<SqliteParameter> myParameters = ReadParameters(myMessage);
                            string mySql = (string)myParameters[0].Value;
                            // Every RPC is handled as sp_executesql, whatever procedure it names,
                            // unlike SQL Server, which runs the named procedure.
                            WriteMessage(myStream, Execute(mySql, myParameters.Skip(2).ToList(), true), packetSize);
                        }
                    }
                }
                catch (IOException)
                {
                    // the client closed the connection
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            // join the packets until the one with the end-of-message status bit
            MemoryStream myMessage = new MemoryStream();
            byte[] myHeader = new byte[8];
            do
            {
                stream.ReadExactly(myHeader);
                byte[] myData = new byte[(myHeader[2] << 8 | myHeader[3]) - 8];
                stream.ReadExactly(myData);
                myMessage.Write(myData);
            } while ((myHeader[1] & 0x01) == 0);
            type = myHeader[0];
            return myMessage.ToArray();
        }

        static void WriteMessage(Stream stream, byte[] reply, int packetSize)
        {
            // split the reply into tabular result packets no larger than the packet size
            int offset = 0;
            byte packetID = 1;
            do
            {
                int length = Math.Min(packetSize - 8, reply.Length - offset);
                byte status = (byte)(offset + length == reply.Length ? 0x01 : 0x00);
                stream.Write(new byte[] { 0x04, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetID++, 0 });
                stream.Write(reply, offset, length);
                offset += length;
            } while (offset < reply.Length);
        }

        static byte[] LoginReply()
        {
            MemoryStream myReply = new MemoryStream();
            BinaryWriter myWriter = new BinaryWriter(myReply);

            // LOGINACK: T-SQL interface, TDS 7.4, server name and version
            myWriter.Write((byte)0xAD);
            myWriter.Write((ushort)(10 + 2 * ServerName.Length));
            myWriter.Write((byte)1);
            myWriter.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(myWriter, ServerName);
            myWriter.Write(new byte[] { 16, 0, 0, 0 });

            // ENVCHANGE: the collation
            myWriter.Write((byte)0xE3);
            myWriter.Write((ushort)8);
            myWriter.Write((byte)7);
            myWriter.Write((byte)5);
            myWriter.Write(myCollation);
            myWriter.Write((byte)0);

            WriteDone(myWriter, 0xFD, 0x00, 0);
            return myReply.ToArray();
        }

        static List<SqliteParameter> ReadParameters(byte[] message)
        {
            List<SqliteParameter> myParameters = new List<SqliteParameter>();
            BinaryReader myReader = new BinaryReader(new MemoryStream(message));

            // skip ALL_HEADERS, the procedure ID of sp_executesql and the option flags
            myReader.ReadBytes(myReader.ReadInt32() - 4);
            myReader.ReadBytes(6);

            while (myReader.BaseStream.Position < message.Length)
            {
                // name, status flags and type of each parameter, then its value
                string myName = ReadText(myReader, myReader.ReadByte());
                myReader.ReadByte();
                byte type = myReader.ReadByte();
                object myValue;
                if (type == NVARCHAR)
                {
                    myReader.ReadBytes(7);
                    myValue = ReadText(myReader, myReader.ReadUInt16() / 2);
                }
                else if (type == INTN)
                {
                    myReader.ReadBytes(2);
                    myValue = myReader.ReadInt32();
                }
                else
                {
                    // DATETIMN: days since 1900-01-01 and 1/300 seconds since midnight
                    myReader.ReadBytes(2);
                    int days = myReader.ReadInt32();
                    myValue = new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(myReader.ReadInt32() / 0.3));
                }
                myParameters.Add(new SqliteParameter(myName, myValue));
            }
            return myParameters;
        }

        byte[] Execute(string sql, List<SqliteParameter> parameters, bool rpc)
        {
            MemoryStream myReply = new MemoryStream();
            BinaryWriter myWriter = new BinaryWriter(myReply);
            ushort status = 0x00;

            // run the statements one at a time, reading every row before the lock is released
            lock (myLock)
            {
                try
                {
                    using (SqliteCommand myCommand = new SqliteCommand(sql, myDatabase))
                    {
                        myCommand.Parameters.AddRange(parameters);
                        using (SqliteDataReader myReader = myCommand.ExecuteReader())
                        {
                            do
                            {
                                WriteResult(myWriter, myReader, rpc);
                            } while (myReader.NextResult());
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    // ERROR of class 16: the client throws SqlException
                    myWriter.Write((byte)0xAA);
                    myWriter.Write((ushort)(14 + 2 * (ex.Message.Length + ServerName.Length)));
                    // Every error is number 50000, state 1, unlike SQL Server, which reports each
                    // error's own number.
                    myWriter.Write(50000);
                    myWriter.Write((byte)1);
                    myWriter.Write((byte)16);
                    myWriter.Write((ushort)ex.Message.Length);
                    myWriter.Write(Encoding.Unicode.GetBytes(ex.Message));
                    WriteBVarChar(myWriter, ServerName);
                    WriteBVarChar(myWriter, "");
                    myWriter.Write(1);
                    status = 0x02;
                }
            }

            WriteDone(myWriter, (byte)(rpc ? 0xFE : 0xFD), status, 0);
            return myReply.ToArray();
        }

        static void WriteResult(BinaryWriter writer, SqliteDataReader reader, bool rpc)
        {
            if (reader.FieldCount == 0)
            {
                return;
            }

            // read the declared types, then every row
            string[] myDeclared = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToLowerInvariant()).ToArray();
            List<object[]> myRows = new List<object[]>();
            while (reader.Read())
            {
                object[] myRow = new object[reader.FieldCount];
                reader.GetValues(myRow);
                myRows.Add(myRow);
            }

            // COLMETADATA: a column is typed from its declared type, an expression from its values
            byte[] myTypes = new byte[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                object myFirst = myRows.Select(row => row[i]).FirstOrDefault(value => value != DBNull.Value);
                myTypes[i] = myDeclared[i].StartsWith("datetime") ? DATETIMN
                    : myDeclared[i].StartsWith("int") || myDeclared[i].StartsWith("bit") ? INTN
                    : myDeclared[i].StartsWith("float") || myFirst is double ? FLTN
                    : myDeclared[i].StartsWith("nvarchar") || myFirst is string ? NVARCHAR
                    : INTN;
                writer.Write(0);
                writer.Write((ushort)0x0001);
                writer.Write(myTypes[i]);
                if (myTypes[i] == NVARCHAR)
                {
                    // Each string column claims 8000 bytes, whatever its declared length.
                    writer.Write((ushort)8000);
                    writer.Write(myCollation);
                }
                else
                {
                    writer.Write((byte)(myTypes[i] == INTN ? 4 : 8));
                }
                WriteBVarChar(writer, reader.GetName(i));
            }

            // ROW: each value, or NULL
            foreach (object[] myRow in myRows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < myRow.Length; i++)
                {
                    WriteValue(writer, myTypes[i], myRow[i]);
                }
            }

            // DONE (or DONEINPROC) with more to come and the row count
            WriteDone(writer, (byte)(rpc ? 0xFF : 0xFD), 0x11, myRows.Count);
        }

        static void WriteValue(BinaryWriter writer, byte type, object value)
        {
            if (value == DBNull.Value)
            {
                if (type == NVARCHAR)
                {
                    writer.Write((ushort)0xFFFF);
                }
                else
                {
                    writer.Write((byte)0);
                }
            }
            else if (type == NVARCHAR)
            {
                string myText = Convert.ToString(value, CultureInfo.InvariantCulture);
                writer.Write((ushort)(2 * myText.Length));
                writer.Write(Encoding.Unicode.GetBytes(myText));
            }
            else if (type == INTN)
            {
                writer.Write((byte)4);
                writer.Write(Convert.ToInt32(value));
            }
            else if (type == FLTN)
            {
                writer.Write((byte)8);
                writer.Write(Convert.ToDouble(value));
            }
            else
            {
                // dates are stored as text yyyy-MM-dd HH:mm:ss
                DateTime myDate = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                writer.Write((byte)8);
                writer.Write((myDate.Date - new DateTime(1900, 1, 1)).Days);
                writer.Write((int)Math.Round(myDate.TimeOfDay.TotalMilliseconds * 0.3));
            }
        }

        static void WriteDone(BinaryWriter writer, byte token, ushort status, long rowCount)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0xC1);
            writer.Write(rowCount);
        }

        static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        static string ReadText(BinaryReader reader, int length)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(2 * length));
        }
    }
}
