/*
 * Writes moderation log rows to the moderationlogs table, stamped by the database with
 * CURRENT_TIMESTAMP, through a static MySQLFunctions instance owned by this class. The overloads
 * differ only in what goes into the target column: nothing, a numeric ID, or a username first
 * resolved to an ID.
 */
using System;
using System.Net.Sockets;
using ALTEVEX.Debug;
using ALTEVEX.UserClasses;
using ALTEVEX.Room;
using ALTEVEX.Room.Items;

namespace ALTEVEX.Managers
{
    class ModerationManager
    {
        /// <summary>
        /// This connection helper is separate from ServerEnvironment.MySQL and shared by all the
        /// overloads.
        /// </summary>
        internal static MySQLFunctions MySQL = new MySQLFunctions();

        internal static void AddTask(Int32 YourID, String Type, String Value) {
            MySQL.RunMySQLQuery("INSERT INTO `moderationlogs` (`ModID`, `Type`, `Value`, `Added`) VALUES ('" + YourID + "', '" + Type + "', '" + Value + "', CURRENT_TIMESTAMP)","");
        }

        internal static void AddTask(Int32 YourID, Int32 HabboID, String Type, String Value) {
            MySQL.RunMySQLQuery("INSERT INTO `moderationlogs` (`ModID`, `HabboID/Username`, `Type`, `Value`, `Added`) VALUES ('" + YourID + "', '" + HabboID + "', '" + Type + "', '" + Value + "', CURRENT_TIMESTAMP)", "");
        }

        internal static void AddTask(Int32 YourID, String Username, String Type, String Value)
        {
            // GetUserID returns -1 for an unknown name, so the log row then records -1 as the
            // target.
            Int32 HabboID = ServerEnvironment.Access.GetUserID(Username);
            MySQL.RunMySQLQuery("INSERT INTO `moderationlogs` (`ModID`, `HabboID/Username`, `Type`, `Value`, `Added`) VALUES ('" + YourID + "', '" + HabboID + "', '" + Type + "', '" + Value + "', CURRENT_TIMESTAMP)", "");
        }
    }
}
