/*
 * Holds a static table of sockets keyed by socket ID, and exposes two limits read from Settings.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using ALTEVEX.UserClasses;
using System.Runtime.CompilerServices;
using ALTEVEX.Debug;


namespace ALTEVEX.Managers
{
    public static class SocketManager
    {
        public static Hashtable activeSockets = new Hashtable();

        /// <summary>
        /// When socketId is absent this throws a plain Exception instead of returning null, so
        /// callers must catch it or check ContainsKey first.
        /// </summary>
        internal static Socket GetInstance(int socketId)
        {
            if (activeSockets.ContainsKey(socketId))
            {
                return (Socket)(activeSockets[socketId]);
            }
            else
            {
                throw new Exception("ID Doesn't exist");
            }
        }
        internal static int getMaxConnections()
        {
            return Settings.MAXIMUM_CONNECTIONS;
        }
        /// <summary>
        /// The value is in minutes: AccessControl multiplies it by 60000 for a sleep and by 60 for
        /// seconds.
        /// </summary>
        internal static int getPacketDelay()
        {
            return Settings.MAXIMUM_ALLOWED_DELAY_BETWEEN_MSGS;
        }
                                                
    }
}
