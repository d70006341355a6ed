/*
 * Carries out one command from the MUS socket. A four-character header picks the action, and the
 * parameters are split from the rest of the text. Each branch removes \x0001, \x0002, CR and LF
 * from the text it receives. It then looks up the supplied key in the users table and returns with
 * no effect when no row matches. Only after that does it act on the logged-in user, that user's
 * room, the ban system or the whole hotel. WordWrap breaks alert, kick and hotel-alert text into
 * CR-separated lines before sending.
 */
using System;
using System.Text;

namespace ALTEVEX.MUS_Server.Sockets.DataCenter
{
    class DataParsing
    {
        /// <summary>
        /// Words are split on single spaces and appended with a trailing space. A line breaks with
        /// "\r" once its running length reaches LineLength, so a line can go past LineLength by its
        /// last word. A word is cut into LineLength-sized chunks first only when its length is at
        /// least the current line's length plus LineLength; the leftover piece then continues
        /// normally. The final trailing space or "\r" is dropped. For example, "hello world" with
        /// 60 gives "hello world ", which is trimmed to "hello world".
        /// </summary>
        private static string WordWrap(string Value, int LineLength)
        {
            string[] Parts = Value.Split(" ".ToCharArray());
            string Result = "";
            string SingleLine = "";
            for (int i1 = 0; i1 < Parts.Length; i1++)
            {
                if (Parts[i1].Length >= SingleLine.Length + LineLength)
                {
                    string[] LParts = new string[Parts[i1].Length / LineLength];
                    for (int i2 = 0; i2 < Parts[i1].Length / LineLength; i2++)
                    {
                        LParts[i2] = Parts[i1].Substring(i2 * LineLength, LineLength);
                        Result = Result + LParts[i2] + "\r";

                    }
                    // Keeps only the tail beyond the whole chunks. For example, a 130-character
                    // word yields two 60-character chunks, and 10 characters carry on.
                    Parts[i1] = Parts[i1].Substring(LParts.Length * LineLength);
                }
                Result = Result + Parts[i1] + " ";
                SingleLine = SingleLine + Parts[i1] + " ";
                if (SingleLine.Length >= LineLength)
                {
                    Result = Result + "\r";
                    SingleLine = "";
                }
            }
            // For an empty Value, Result is a single space, so this returns an empty string.
            return Result.Substring(0, Result.Length - 1);
        }

        public static void handleData(string Header, string[] Params)
        {
            // Params starts right after the header, so Params[0] holds whatever comes before the
            // first \x0002. ALRT, KICK, BANU and HTLA read from index 1, and POOF reads from index
            // 0. Any other header does nothing.
            switch (Header)
            {
                case "ALRT":
                    {
                        // A non-numeric ID throws here. SocketHandling.DataReceived catches the
                        // exception, logs it and drops the connection.
                        int UserID = int.Parse(Params[1]);
                        string Message = Params[2].Replace("\x0001", "");
                        Message = Message.Replace("\x0002", "");
                        // CR and LF are removed so that the only line breaks in the result are the
                        // "\r" characters WordWrap inserts.
                        Message = Message.Replace("\r", "");
                        Message = Message.Replace("\n", "");
                        Message = Message.Replace("<br />", "<br>");
                        Message = WordWrap(Message, 60);
                        string MUSKey = Params[3];
                        // The key only has to equal some user's HKSession. An empty first result
                        // means no match, and the command is dropped without any reply.
                        if (ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `HKSession` FROM `users` WHERE `HKSession` = '" + ServerEnvironment.MySQL.MySQLProof(MUSKey) + "'", "HKSession") == "")
                        {
                            return;
                        }
                        // An alert for a user who is offline is discarded.
                        if (ServerEnvironment.Access.GetIsUserLoggedIn(UserID))
                        {
                            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(UserID).createMessage("BK" + Message);
                        }
                        break;
                    }
                case "KICK":
                    {
                        int UserID = int.Parse(Params[1]);
                        string Message = Params[2].Replace("\x0001", "");
                        Message = Message.Replace("\x0002", "");
                        Message = Message.Replace("\r", "");
                        Message = Message.Replace("\n", "");
                        Message = WordWrap(Message, 60);
                        string MUSKey = Params[3];
                        if (ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `HKSession` FROM `users` WHERE `HKSession` = '" + ServerEnvironment.MySQL.MySQLProof(MUSKey) + "'", "HKSession") == "")
                        {
                            return;
                        }
                        if (ServerEnvironment.Access.GetIsUserLoggedIn(UserID))
                        {
                            ALTEVEX.UserClasses.ALTEVEXUser MyUser = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(UserID);
                            // A user who is logged in but not in a room is left alone.
                            if (MyUser._MyRoom != null)
                            {
                                MyUser._MyRoom.KickUser(MyUser._InnerRoomID, Message);
                            }
                        }
                        break;
                    }
                case "BANU":
                    {
                        int UserID = int.Parse(Params[1]);
                        string Message = Params[2].Replace("\x0001", "");
                        Message = Message.Replace("\x0002", "");
                        Message = Message.Replace("\r", "");
                        Message = Message.Replace("\n", "");
                        // The ban branch has one more field than ALRT and KICK, so the key moves
                        // to Params[4]. The text is not word-wrapped, and BanUser is called
                        // whether or not the user is online.
                        int Hours = int.Parse(Params[3]);
                        string MUSKey = Params[4];
                        if (ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `HKSession` FROM `users` WHERE `HKSession` = '" + ServerEnvironment.MySQL.MySQLProof(MUSKey) + "'", "HKSession") == "")
                        {
                            return;
                        }
                        ServerEnvironment.Access.BanUser(UserID, Message, Hours);
                        break;
                    }
                case "HTLA":
                    {
                        string Message = Params[1].Replace("\x0001", "");
                        Message = Message.Replace("\x0002", "");
                        Message = Message.Replace("\r", "");
                        Message = Message.Replace("\n", "");
                        Message = WordWrap(Message, 60);
                        string MUSKey = Params[2];
                        // The hotel-wide alert needs the key's user to have Level of at least
                        // Settings.ALERT_HOTEL_LEVEL, not just a matching session.
                        if (ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `HKSession` FROM `users` WHERE `HKSession` = '" + ServerEnvironment.MySQL.MySQLProof(MUSKey) + "' AND `Level` >= '" + Settings.ALERT_HOTEL_LEVEL + "'", "HKSession") == "")
                        {
                            return;
                        }
                        ServerEnvironment.Access.SendToSpecificLevel("BKMessage from hotel staff:\r" + Message, 1, true);
                        break;
                    }
                case "POOF":
                    {
                        // The figure and mission are updated through the website session key. Only
                        // the first character of Params[1] counts as the sex. An empty Params[1]
                        // throws here.
                        string Figure = Params[0].Replace("\x0001", "").Replace("\x0002", "").Replace("\r", "").Replace("\n", "");
                        string Sex = Params[1].Substring(0, 1);
                        // The check ignores case, but Sex is stored and sent in the case it
                        // arrived. Any value other than m or f skips the whole update.
                        if (Sex.ToLower() == "m" || Sex.ToLower() == "f")
                        {
                            string Mission = Params[2].Replace("\x0001", "").Replace("\x0002", "").Replace("\r", "").Replace("\n", "");
                            string MUSKey = Params[3];
                            string SafeKey = ServerEnvironment.MySQL.MySQLProof(MUSKey);
                            // This branch checks sitesession, not HKSession.
                            if (ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `sitesession` FROM `users` WHERE `sitesession` = '" + SafeKey + "'", "sitesession") == "")
                            {
                                return;
                            }
                            ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `users` SET `figure` = '" + ServerEnvironment.MySQL.MySQLProof(Figure) + "', `sex` = '" + Sex + "' WHERE `sitesession` = '" + SafeKey + "'", "");
                            // The id is read back by the same key after the update, because this
                            // command carries no user ID.
                            int UserID = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `id` FROM `users` WHERE `sitesession` = '" + SafeKey + "'", "id"));
                            if (ServerEnvironment.Access.GetIsUserLoggedIn(UserID))
                            {
                                ALTEVEX.UserClasses.ALTEVEXUser MyUser = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(UserID);
                                MyUser._Figure = Figure;
                                MyUser._Sex = Sex;
                                MyUser._Mission = Mission;
                                // The user's own client gets the full profile string, with fields
                                // joined by \x0002 and the game ticket count VL64-encoded.
                                MyUser.createMessage("@E" + MyUser._HabboID + "\x0002" + MyUser._Username + "\x0002" + MyUser._Figure + "\x0002" + MyUser._Sex + "\x0002" + MyUser._Mission + "\x0002Hch=" + MyUser._SwimFigure + "\x0002H" + ServerEnvironment.Encoding.encodeVL64(MyUser._GameTickets));
                                if (MyUser._MyRoom != null)
                                {
                                    ALTEVEX.Room.GenericRoomClass MyRoom = MyUser._MyRoom;
                                    // Everyone in the room gets the changed look, keyed by the
                                    // user's in-room ID.
                                    MyRoom.createMessage("DJ" + ServerEnvironment.Encoding.encodeVL64(MyUser._InnerRoomID) + Figure + "\x0002" + Sex + "\x0002" + Mission + "\x0002");
                                }
                            }
                        }
                        break;
                    }
            }
        }
    }
}
