/*
 * Accepts TCP connections for the MUS server on every local IPv4 address. Each connection is kept
 * in a fixed array with Settings.MUS_MAX_CONNECTIONS slots. A connection keeps its slot only when
 * a slot is free and its remote host matches Settings.MUS_ACCESS_IP. It is then handed to
 * SocketHandling, which frees the slot through RemoveSocket. init must run once before any
 * connection can arrive.
 */
using System.Net;
using System.Net.Sockets;
using System;
using ALTEVEX.MUS_Server.Sockets.DataCenter;

namespace ALTEVEX.MUS_Server.Sockets
{
    class SocketListener
    {
        /// <summary>
        /// A null entry marks a free slot.
        /// </summary>
        static Socket[] s_Worker = new Socket[Settings.MUS_MAX_CONNECTIONS];
        internal static int _Port;
        static Socket s_Listener;
        public static void init(int Port)
        {
            _Port = Port;
            // Create 
            s_Listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Bind to local IP Address...
            var ipLocal = new IPEndPoint(IPAddress.Any, _Port);

            s_Listener.Bind(ipLocal);
            s_Listener.Listen(Settings.MUS_SERVER_BACKLOG);
            s_Listener.BeginAccept(new AsyncCallback(ConnectionRequest), null);
        }
        public static void RemoveSocket(int ID)
        {
            // ID must point at an occupied slot.
            s_Worker[ID].Close();
            s_Worker[ID] = null;
        }
        static void ConnectionRequest(IAsyncResult Result)
        {
            try
            {
                int ID = GetFreeSocket();
                if (ID == -1)
                {
                    // When every slot is taken, the connection is still accepted and then closed
                    // at once.
                    s_Listener.EndAccept(Result).Close();
                    return;
                }
                s_Worker[ID] = s_Listener.EndAccept(Result);
                // The host is the text before the first colon of the "host:port" string.
                if (s_Worker[ID].RemoteEndPoint.ToString().Split(":".ToCharArray())[0] != Settings.MUS_ACCESS_IP)
                {
                    RemoveSocket(ID);
                    return;
                }
                new SocketHandling(s_Worker[ID], ID);
            }
            finally
            {
                // Running in finally re-arms accepting even after an exception, so one bad
                // connection does not stop the listener.
                s_Listener.BeginAccept(new AsyncCallback(ConnectionRequest), null);
            }

        }
        static int GetFreeSocket()
        {
            // The lowest free index wins, or -1 when all are taken.
            for (int i = 0; i < Settings.MUS_MAX_CONNECTIONS; i++)
            {
                if (s_Worker[i] == null) return i;
            }
            return -1;
        }
    }
}
