/*
 * Serves a single accepted MUS connection. It reads one receive of at most 10000 bytes and decodes
 * it with the system default encoding. The first four characters become the header, and the rest
 * is split on \x0002 and passed to DataParsing.handleData. The connection is then dropped, so each
 * connection carries exactly one command.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace ALTEVEX.MUS_Server.Sockets.DataCenter
{
    class SocketHandling
    {
        internal Socket _MySocket;
        /// <summary>
        /// Command text beyond 10000 bytes, or arriving in a later packet, is never read.
        /// </summary>
        byte[] _dataBuffer = new byte[10000];
        internal AsyncCallback _pfnWorkerCallBack;
        int SocketID;
        public SocketHandling(Socket MySocket, int SocketID)
        {
            this.SocketID = SocketID;
            this._MySocket = MySocket;
            init();
        }
        private void init()
        {
            _pfnWorkerCallBack = new AsyncCallback(DataReceived);
            WaitForData();
        }
        private void WaitForData()
        {
            if (_pfnWorkerCallBack != null)
            {
                if (_MySocket.Connected)
                {
                    _MySocket.BeginReceive(_dataBuffer, 0, _dataBuffer.Length, SocketFlags.None, _pfnWorkerCallBack, null);
                }
            }
        }
        private void DataReceived(IAsyncResult Result)
        {
            try
            {
                int bytesRead = _MySocket.EndReceive(Result);
                // Zero bytes means the peer closed the connection.
                if (bytesRead == 0)
                {
                    DropConnection();
                    return;
                }
                char[] chars = new char[bytesRead];
                System.Text.Decoder d = System.Text.Encoding.Default.GetDecoder();
                d.GetChars(_dataBuffer, 0, bytesRead, chars, 0);
                string Data = new string(chars);
                // Data shorter than four characters throws here and ends in the catch below.
                string Header = Data.Substring(0, 4);
                string[] Params = Data.Substring(4).Split("\x0002".ToCharArray());
                DataParsing.handleData(Header, Params);
                // No new receive is started, so the connection ends after one command.
                DropConnection();
            }
            catch (Exception err)
            {
                ALTEVEX.Debug.Log.Error("WTF?? " + err.Message);
                DropConnection();
            }
        }
        void DropConnection()
        {
            // Closing the socket and freeing its slot is done by SocketListener, using the ID this
            // object was given.
            _MySocket = null;
            SocketListener.RemoveSocket(SocketID);
        }
    }
}
