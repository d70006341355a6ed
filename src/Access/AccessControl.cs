/*
 * Checks whether an IP address or a user record is banned, deleting expired ban rows as it reads
 * them, and records new user bans, disconnecting the user if they are online. It also looks up
 * user IDs by name, sends data to one user or to every connected user at or above a level, and
 * reads the next free furniture type ID. Three methods loop forever and never return, so each
 * needs its own thread: one drops idle sockets, one refreshes the console title, and one writes
 * the online user count to the database when it changes. The static ALTEVEXUser.CycleValue counter
 * is shared: the timeout loop and SendToSpecificLevel increment it, and the title loop shows it
 * and resets it every 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALTEVEX.UserClasses;
using ALTEVEX.Managers;
using MySql.Data.MySqlClient;
using System.Collections;
using ALTEVEX.Debug;
using System.Threading;
using System.Collections;

namespace ALTEVEX.Access
{
    /// <summary>
    /// AccessControl has no fields, so instances are interchangeable. Every method works on static
    /// state in ServerEnvironment and ALTEVEXUserManager.
    /// </summary>
    class AccessControl
    {
        
        

        /// <summary>
        /// Grabs if a users IP is banned.
        /// </summary>
        /// <param name="IP">The users IP address.</param>
        /// <returns>True if it is banned.</returns>
        internal Boolean GetIsIPBanned(String IP)
        {
            // One Expire value comes back for each ban row on this IP, so several overlapping bans
            // can exist.
            String[] Banned = ServerEnvironment.MySQL.RunMySQLQuery("SELECT `Expire` FROM `bans` WHERE `IP` = '"+IP+"'","Expire");
            if (Banned.Length == 0) { return false; }
            // Number starts at the row count and drops by one for each expired row, leaving the
            // count of live bans. For example, 3 rows with 2 expired leaves Number at 1, and the
            // method returns true.
            int Number = Banned.Length;
            for (int i = 0; i < Banned.Length; i++)
            {
                // A ban counts as expired only when Now is strictly later than Expire. An Expire
                // value that DateTime.Parse cannot read throws out of this method.
                if (DateTime.Compare(DateTime.Now, DateTime.Parse(Banned[i])) > 0)
                {

                    // The DELETE matches both the IP and this exact expiry, so rows with a
                    // different expiry on the same IP stay in place.
                    ServerEnvironment.MySQL.RunMySQLQuery("DELETE FROM `bans` WHERE `IP` = '" + IP + "' AND `Expire` = '" + Banned[i] + "'", "");
                    Number--;
                }
            }
            if (Number > 0) { return true; }
            return false;
        }

        

        /// <summary>
        /// Each pass sleeps for the packet delay, then checks every connected client. A client is
        /// dropped once its last packet is older than the delay. Clients at or above
        /// TIMEOUT_IGNORE_LEVEL get an extra hour. With a delay of 2, the loop sleeps 120000 ms,
        /// and the limit is _TimeLastPacket plus 120 s, or plus 1 h 120 s for those clients.
        /// </summary>
        internal void ThreadedCheckEachPacketTiming()
        {
            while (true)
            {
                Log.ConsoleWriteLine("Checking for timeout users", LogImportanceFlags.Unimportant);
                
                Thread.Sleep((SocketManager.getPacketDelay() * 60000));
                // The loop walks a shallow clone, so activeSockets can change while it runs
                // without breaking this enumerator. The ALTEVEXUser objects themselves are still
                // shared.
                Hashtable clone = (Hashtable)ALTEVEXUserManager.activeSockets.Clone();
                IEnumerator iterator = clone.GetEnumerator();
                while (iterator.MoveNext())
                {
                    // Each client visited adds one to the cycle counter that
                    // ThreadedConsoleTitleUpdate reports.
                    ALTEVEXUser.CycleValue++;
                   
                    DictionaryEntry data = (DictionaryEntry)iterator.Current;
                    // Every value in activeSockets must be an ALTEVEXUser; any other type throws
                    // InvalidCastException and ends this thread.
                    ALTEVEXUser client = (ALTEVEXUser)data.Value;
                    DateTime socketTimeOut = client._TimeLastPacket.AddSeconds((SocketManager.getPacketDelay() * 60));
                    DateTime time = DateTime.Now;
                    // CompareTo returns 1 only when the current time is later, so a time exactly
                    // on the limit is not yet a timeout.
                    if (time.CompareTo(socketTimeOut) == 1)
                    {
                        if (client._Level < Settings.TIMEOUT_IGNORE_LEVEL)
                        {
                            Log.ConsoleWriteLine("User on socket ID '" +client._MySocketID+ "' timed out {"+client._Username+"}", LogImportanceFlags.Standard);
                            // Exceptions from DropConnection are swallowed so that one failing
                            // client does not end the endless loop.
                            try { client.DropConnection(false); }
                            catch { }
                        }
                        else
                        {
                            time = DateTime.Now;
                            // This is the same limit plus one hour, checked against a fresh
                            // reading of the clock.
                            if (time.CompareTo(client._TimeLastPacket.AddHours(1).AddSeconds((SocketManager.getPacketDelay() * 60))) == 1)
                            {
                                Log.ConsoleWriteLine("User on socket ID '" + client._MySocketID + "' timed out {" + client._Username + "}", LogImportanceFlags.Standard);
                                try { client.DropConnection(false); }
                                catch { }
                            }
                        }
                    }
                }
                clone = null;
                // A full collection is forced after every pass.
                GC.Collect();
            }
        }
        /// <summary>
        /// Every 30 seconds the title shows the CycleValue gathered since the last update, and the
        /// memory in KB from GetTotalMemory(true), which collects first. The counter is then reset
        /// to zero.
        /// </summary>
        internal void ThreadedConsoleTitleUpdate()
        {
            while (true)
            {
                Thread.Sleep(30000);
                Console.Title = "Garvedor's Asyncronous Socket Environment [CpM: " + ALTEVEXUser.CycleValue + "] [Memory Usage: " + (GC.GetTotalMemory(true) / 1024) + "KB]";
                ALTEVEXUser.CycleValue = 0;
            }
        }

        internal void ThreadedUpdateMySQLUserCount()
        {
            // Starting at -1 makes the first pass always write, because Count is never negative.
            Int32 prevValue = -1;
            while (true)
            {
                Log.ConsoleWriteLine("Checking if online user count has changed", LogImportanceFlags.Unimportant);
                if (prevValue != ALTEVEXUserManager.activeUserClasses.Count)
                {
                    prevValue = ALTEVEXUserManager.activeUserClasses.Count;
                    Log.ConsoleWriteLine("Updating Online user count to " + ALTEVEXUserManager.activeUserClasses.Count, LogImportanceFlags.Important);
                    // The UPDATE goes through the single-argument RunMySQLQueryFirstResult, and
                    // its result is ignored.
                    ServerEnvironment.MySQL.RunMySQLQueryFirstResult("UPDATE `static` SET `value` = '" + ALTEVEXUserManager.activeUserClasses.Count + "' WHERE `name` = 'Online_Users'");
                }
                // UPDATE_MYSQL_USERCOUNT is in minutes, so 5 gives a 300000 ms sleep.
                Thread.Sleep(Settings.UPDATE_MYSQL_USERCOUNT *60000);
            }
        }

        /// <summary>
        /// This follows GetIsIPBanned, but works on the habbobans table keyed by user._HabboID. It
        /// returns true while at least one row has an expiry that is not yet past, and deletes the
        /// rest.
        /// </summary>
        internal Boolean GetUserIsBanned(ALTEVEXUser user)
        {
            String[] Banned = ServerEnvironment.MySQL.RunMySQLQuery("SELECT `Expire` FROM `habbobans` WHERE `HabboID` = '" + user._HabboID + "'", "Expire");
            if (Banned.Length == 0) { return false; }
            int Number = Banned.Length;
            for (int i = 0; i < Banned.Length; i++)
            {
                if (DateTime.Compare(DateTime.Now, DateTime.Parse(Banned[i])) > 0)
                {
                    
                    ServerEnvironment.MySQL.RunMySQLQuery("DELETE FROM `habbobans` WHERE `HabboID` = '" + user._HabboID + "' AND `Expire` = '" + Banned[i] + "'", "");
                    Number--;
                }
            }
            if (Number > 0) { return true; }
            return false;
        }
        internal Boolean GetHasFuseRight(ALTEVEXUser user, String right)
        {
            // True only when right is contained in user._Rights.
            if (user._Rights.Contains(right)) return true;
            return false;
        }

        internal Boolean BanUser(String Username, String Reason, int BanHours)
        {
            // An unknown name gives -1, and the method returns false without writing a ban.
            Int32 UserID = GetUserID(Username);
            if (UserID == -1) { return false; }
            BanUser(UserID, Reason, BanHours);
            return true;
        }
        internal void BanUser(Int32 HabboID, String Reason, int BanHours)
        {

            // Only Reason is passed through MySQLProof. The same escaped text is later sent to the
            // user.
            Reason = ServerEnvironment.MySQL.MySQLProof(Reason);
            // The expiry is now plus BanHours, written as DateTime's default string. With BanHours
            // 0 or less, the expiry is already past, so the next GetUserIsBanned deletes the row.
            ServerEnvironment.MySQL.RunMySQLQuery("INSERT INTO `habbobans` (`HabboID`, `Expire`, `Reason`) VALUES ('" + HabboID + "', '" + (DateTime.Now.AddHours(BanHours)) + "', '" + Reason + "')", "");
            // Only an online user is told: they receive "@c" plus Reason and are then
            // disconnected.
            if (ALTEVEXUserManager.activeUserClasses.ContainsKey(HabboID))
            {
                ALTEVEXUser uQuery = ALTEVEXUserManager.GetInstance(HabboID);
                uQuery.createMessage("@c" + Reason);
                uQuery.DropConnection(false);
            }
        }

        internal Int32 GetLatestFurnitureID()
        {
            // The rows are ordered by id descending, so the first result is the highest id. A
            // highest id of 41 returns 42, and an empty result returns 0.
            String ID = ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `id` FROM `itemtypes` ORDER BY `id` DESC", "id");
            if (ID != "") { return (Int32.Parse(ID) + 1); }
            return 0;
        }

        internal Boolean GetIsUserLoggedIn(Int32 UserID)
        {
            if (ALTEVEXUserManager.activeUserClasses.ContainsKey(UserID)) { return true; }
            return false;
        }

        internal Int32 GetUserID(String Username)
        {

            // This runs two queries: an existence check, then the ID lookup. Both compare lowered
            // names, so the match ignores case. Int32.Parse throws if the ID is not numeric.
            if (UserExists(Username)) { return (Int32.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `ID` FROM `users` WHERE lower(`username`) = lower('" + (ServerEnvironment.MySQL.MySQLProof(Username)) + "')", "ID"))); }
            return -1;
        }
        /// <summary>
        /// Unlike GetUserID, there is no existence check. An unknown name, or any failure in the
        /// parse or the send, returns false.
        /// </summary>
        internal Boolean SendToUser(String TheData, String Username)
        {
            try
            {
                Int32 habId = Int32.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `ID` FROM `users` WHERE lower(`username`) = lower('" + (ServerEnvironment.MySQL.MySQLProof(Username)) + "')", "ID"));
                return SendToUser(TheData, habId);
            }
            catch { return false; }
        }

        internal Boolean UserExists(String Username)
        {
            // The name is lowered in C# and the column with lcase in SQL, so the comparison
            // ignores case.
            String[] Exists = ServerEnvironment.MySQL.RunMySQLQuery("SELECT `ID` FROM `users` WHERE lcase(`username`) = '" + (ServerEnvironment.MySQL.MySQLProof(Username.ToLower())) + "'", "ID");
            if (Exists.Length > 0) { return true; }
            return false;
        }
        
        /// <summary>
        /// Any exception from the lookup or createMessage is logged as the user being offline, and
        /// the method returns false.
        /// </summary>
        internal Boolean SendToUser(String TheData, Int32 UserID)
        {
            try
            {
                ALTEVEXUser user = ALTEVEXUserManager.GetInstance(UserID);
                user.createMessage(TheData);
                return true;
            }
            catch { Log.ConsoleWriteLine("User " + UserID + " was not online when data was trying to be sent", LogImportanceFlags.Unimportant); return false; }
        }
        /// <summary>
        /// With IncludeAllAbove false, only clients whose _Level equals Level receive Data. With
        /// true, every client with _Level at or above Level does. For Level 5, false reaches level
        /// 5 only, while true reaches 5, 6, 7 and higher. Each client visited also increments
        /// CycleValue.
        /// </summary>
        internal void SendToSpecificLevel(String Data, int Level, Boolean IncludeAllAbove)
        {
            Hashtable clone = (Hashtable)ALTEVEXUserManager.activeSockets.Clone();
            IEnumerator iterator = clone.GetEnumerator();
            while (iterator.MoveNext())
            {
                ALTEVEXUser.CycleValue++;
                DictionaryEntry data = (DictionaryEntry)iterator.Current;
                ALTEVEXUser client = (ALTEVEXUser)data.Value;
                if (IncludeAllAbove == false)
                {
                    if (client._Level == Level)
                    {
                        client.createMessage(Data);
                    }
                }
                else
                {
                    if (!(client._Level < Level))
                    {
                        client.createMessage(Data);
                    }
                }
            }
        }
    }
}
