/*
 * Accepts TCP clients on Settings.SERVER_PORT and gives each a slot number from 1 up to one less
 * than SocketManager.getMaxConnections(). An accepted socket is stored under its slot in s_Worker
 * and SocketManager.activeSockets and handed to a new ALTEVEXUser. Slot 0 is never handed out and
 * means no slot is free. Each callback calls BeginAccept again so accepting continues.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ALTEVEX.Managers;
using ALTEVEX.UserClasses;
using ALTEVEX.Debug;


namespace ALTEVEX.Sockets
{
    class SocketListener
    {
        Socket s_Listener;
        /// <summary>
        /// Sized once when the listener is built; with a maximum of 10, slots 1 to 9 are used.
        /// </summary>
        Socket[] s_Worker = new Socket[SocketManager.getMaxConnections()];

        public SocketListener()
        {
            s_Listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s_Listener.Bind(new IPEndPoint(IPAddress.Any,Settings.SERVER_PORT));
            s_Listener.Listen(20);
            s_Listener.BeginAccept(new AsyncCallback(sListener_ConnectionRequest), null);
            Log.ConsoleWriteLine("Listener Setup.");
            Log.ConsoleWriteLine("Server now running");
        }
        private void sListener_ConnectionRequest(IAsyncResult Result)
        {
            int Placement;

            Placement = FindEmptySocket();

            if (Placement == 0)
            {
                Log.ConsoleWriteLine("Connection rejected - no free sockets");
                // EndAccept must still complete the pending accept before the unwanted socket is
                // closed.
                s_Listener.EndAccept(Result).Close();
            }
            else
            {
                Log.ConsoleWriteLine("Connection accepted");
                s_Worker[Placement] = s_Listener.EndAccept(Result);
                SocketManager.activeSockets.Add(Placement, s_Worker[Placement]);
                try
                {
                    new ALTEVEXUser(s_Worker[Placement], Placement);
                }
                catch
                {
                    // If building the user throws, the slot is freed and the socket closed, so the
                    // slot can be handed out again.
                    SocketManager.activeSockets.Remove(Placement);
                    s_Worker[Placement].Close();
                }
            }
            s_Listener.BeginAccept(new AsyncCallback(sListener_ConnectionRequest), null);
        }      

        private int FindEmptySocket()
        {
            for (int i = 1; i < SocketManager.getMaxConnections(); i++)
            {
                if (!SocketManager.activeSockets.ContainsKey(i))
                {
                    return i;
                }
            }           
            return 0;
        }
    }
}
