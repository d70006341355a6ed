namespace ALTEVEX
{
    /// <summary>
    /// The server's settings. The first four are read from the `static` table at start; the rest
    /// are plain values.
    /// </summary>
    class Settings
    {
        internal static int MAXIMUM_CONNECTIONS;
        /// <summary>Minutes.</summary>
        internal static int MAXIMUM_ALLOWED_DELAY_BETWEEN_MSGS;
        /// <summary>Minutes.</summary>
        internal static int UPDATE_MYSQL_USERCOUNT;
        internal static int SERVER_PORT;

        /// <summary>Users of this level and above get an extra hour before they time out.</summary>
        internal static int TIMEOUT_IGNORE_LEVEL = 5;
        internal static int MUS_MAX_CONNECTIONS = 10;
        internal static int MUS_SERVER_BACKLOG = 5;
        /// <summary>The only address the housekeeping listener takes commands from.</summary>
        internal static string MUS_ACCESS_IP = "127.0.0.1";
        internal static int ALERT_HOTEL_LEVEL = 5;
        internal static int CAN_VIEW_OWNERS_LEVEL = 5;
        internal static int LEVEL_OVERRIDE_ROOMLIMIT = 5;
        internal static int TIMES_TO_DRINK = 3;
        /// <summary>Milliseconds.</summary>
        internal static int DELAY_BETWEEN_DRINK_SIPS = 5000;
        /// <summary>Milliseconds.</summary>
        internal static int TIME_TAKEN_FOR_ONE_SIP = 1000;
    }
}
