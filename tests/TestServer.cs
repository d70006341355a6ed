using System;
using System.Data.Odbc;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ALTEVEX.Access;
using ALTEVEX.Encoding;
using ALTEVEX.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ALTEVEX.Tests
{
    /// <summary>
    /// Joins the server's parts in this process as ServerEnvironment.init does, without its key
    /// prompts: the housekeeping listener on MusPort and the game listener on Settings.SERVER_PORT.
    /// </summary>
    internal static class TestServer
    {
        internal const int MusPort = 1339;

        /// <summary>The tests' own connection, so that their queries don't share the server's.</summary>
        static OdbcConnection Connection;

        static TestServer()
        {
            ServerEnvironment.Encoding = new HabboEncoding();
            ServerEnvironment.Access = new AccessControl();
            MySQLFunctions MySQL = ServerEnvironment.MySQL = new MySQLFunctions();
            Connection = new OdbcConnection("DRIVER={MySQL ODBC 5.1 Driver};SERVER=" + MySQL.MySQL_IP + ";PORT=" + MySQL.MySQL_Port + ";DATABASE=" + MySQL.MySQL_DB + ";UID=" + MySQL.MySQL_Username + ";PWD=" + MySQL.MySQL_Password);
            Connection.Open();
            Settings.MAXIMUM_CONNECTIONS = 100;
            Settings.MAXIMUM_ALLOWED_DELAY_BETWEEN_MSGS = 5;
            Settings.SERVER_PORT = 30001;
            Settings.TIMES_TO_DRINK = 2;
            Settings.DELAY_BETWEEN_DRINK_SIPS = 300;
            Settings.TIME_TAKEN_FOR_ONE_SIP = 300;
            MUS_Server.Sockets.SocketListener.init(MusPort);
            new SocketListener();
        }

        internal static void Start()
        {
        }

        /// <summary>The first column of the first row, or null.</summary>
        internal static string Query(string TheQuery, params object[] Values)
        {
            lock (Connection)
            {
                OdbcCommand Command = new OdbcCommand(TheQuery, Connection);
                foreach (object Value in Values)
                {
                    Command.Parameters.AddWithValue("", Value);
                }
                object Result = Command.ExecuteScalar();
                return Result == null ? null : Result.ToString();
            }
        }

        /// <summary>Sends one housekeeping command and waits until the server has closed it.</summary>
        internal static void Mus(string Data)
        {
            using (TestClient Client = new TestClient(MusPort, "127.0.0.1"))
            {
                Client.Socket.Send(System.Text.Encoding.Default.GetBytes(Data));
                Client.Expect("never");
            }
        }

        /// <summary>Waits up to Seconds for Condition.</summary>
        internal static bool WaitFor(Func<bool> Condition, int Seconds = 5)
        {
            for (int i = 0; i < Seconds * 10 && !Condition(); i++)
            {
                Thread.Sleep(100);
            }
            return Condition();
        }
    }

    /// <summary>A game client speaking the wire format: B64 lengths and headers, VL64 numbers.</summary>
    internal class TestClient : IDisposable
    {
        internal Socket Socket;
        internal bool Closed = false;
        string Received = "";

        internal TestClient() : this(Settings.SERVER_PORT, "127.0.0.1")
        {
        }

        internal TestClient(int Port, string LocalIP)
        {
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Socket.Bind(new IPEndPoint(IPAddress.Parse(LocalIP), 0));
            Socket.Connect(IPAddress.Loopback, Port);
            Socket.ReceiveTimeout = 100;
        }

        internal static TestClient LogIn(string Name)
        {
            TestClient Client = new TestClient();
            Client.Send("CL", Str("ticket-" + Name));
            Client.Expect("@E");
            return Client;
        }

        internal static string Num(int Value)
        {
            return ServerEnvironment.Encoding.encodeVL64(Value);
        }

        internal static string B64(int Value, int Length)
        {
            string Result = "";
            for (int i = 0; i < Length; i++)
            {
                Result = (char)(64 + (Value & 63)) + Result;
                Value >>= 6;
            }
            return Result;
        }

        internal static string Str(string Text)
        {
            return B64(Text.Length, 2) + Text;
        }

        internal void Send(string Header, string Body)
        {
            Socket.Send(System.Text.Encoding.Default.GetBytes(B64(Header.Length + Body.Length, 3) + Header + Body));
        }

        /// <summary>Enters a room that lets the user in; returns its own status line there.</summary>
        internal string Enter(int RoomID, int RoomType)
        {
            Drain();
            Send("@B", Num(RoomID) + Num(0) + Num(RoomType));
            Expect("@\\");
            Expect("@\\");
            return Expect("@b");
        }

        /// <summary>Reads away what has been sent so far.</summary>
        internal void Drain()
        {
            Expect("never", 300);
        }

        /// <summary>
        /// Returns the next packet (without char 1) that starts with Prefix, skipping others, or
        /// null when none comes within Millis or the server closes the connection.
        /// </summary>
        internal string Expect(string Prefix, int Millis = 5000)
        {
            DateTime Until = DateTime.Now.AddMilliseconds(Millis);
            byte[] Buffer = new byte[4096];
            while (true)
            {
                int End;
                while ((End = Received.IndexOf((char)1)) != -1)
                {
                    string Packet = Received.Substring(0, End);
                    Received = Received.Substring(End + 1);
                    if (Packet.StartsWith(Prefix)) { return Packet; }
                }
                if (Closed || DateTime.Now > Until) { return null; }
                try
                {
                    int Bytes = Socket.Receive(Buffer);
                    Closed = Bytes == 0;
                    Received += System.Text.Encoding.Default.GetString(Buffer, 0, Bytes);
                }
                catch (SocketException)
                {
                }
            }
        }

        public void Dispose()
        {
            Socket.Close();
        }
    }
}
