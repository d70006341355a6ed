/*
 * Builds HTML chat log lines and adds them to the front of one chatlogs row per room, so the
 * newest line comes first. Each line has a three-letter day, an unpadded time, the username in a
 * colour derived from the name, and the message with angle brackets escaped. GetColourByName turns
 * the name into a number. GetColourByNumber uses that number to seed Random, so within one process
 * a given name always gets the same colour.
 */
using System;
using System.Drawing;

namespace ALTEVEX.Managers
{
    class ChatlogManager
    {
        /// <summary>
        /// Holds the day as three letters, such as "Mon".
        /// </summary>
        internal static string CurrentDay = DateTime.Now.DayOfWeek.ToString().Substring(0, 3);
        public static void AddToLog(string Username, string Type, string Message, int RoomID)
        {
            // Escaping keeps user text from adding tags to the HTML log.
            Message = Message.Replace("<", "&lt;");
            Message = Message.Replace(">", "&gt;");
            // The full day name never equals the three-letter value, so this refreshes CurrentDay
            // on every call.
            if (DateTime.Now.DayOfWeek.ToString() != CurrentDay) { CurrentDay = DateTime.Now.DayOfWeek.ToString().Substring(0, 3); }
            string Colour = GetColourByName(Username);
            string Logged = "";
            // A Type other than these three leaves Logged empty, and the empty string is still
            // stored.
            switch (Type.ToLower())
            {
                case "shout":
                    // Time parts are not padded, so 9:05:03 is written as "9:5:3".
                    Logged = "[" + CurrentDay + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "]" + "  <strong><span style=\"color: " + Colour + "\">" + Username + "</span> Shouted: " + Message + "</strong><br />";
                    break;
                case "say":
                    Logged = "[" + CurrentDay + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "]" + "  <span style=\"color: " + Colour + "\"><strong>" + Username + "</strong></span> Said: " + Message + "<br />";
                    break;
                case "whisper":
                    Logged = "[" + CurrentDay + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "]" + "  <i><span style=\"color: " + Colour + "\"><strong>" + Username + "</strong></span> Whispered: " + Message + "</i><br />";
                    break;
            }
            Logged = ServerEnvironment.MySQL.MySQLProof(Logged);
            // The first line for a room creates that room's row.
            if (!ServerEnvironment.MySQL.QueryExists("SELECT `RoomID` FROM `chatlogs` WHERE `RoomID` = '" + RoomID + "'", "RoomID"))
            {
                ServerEnvironment.MySQL.RunMySQLQuery("INSERT INTO `chatlogs` (`RoomID`, `Value`) VALUES ('" + RoomID + "', '" + Logged + "')", "");
                return;
            }
            string OldValue = ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Value` FROM `chatlogs` WHERE `RoomID` = '" + RoomID + "'", "Value");
            // The stored value is read back and passed through MySQLProof again before it is
            // joined after the new line.
            ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `chatlogs` SET `Value` = '" + Logged + ServerEnvironment.MySQL.MySQLProof(OldValue) + "', `LastUpdated` = CURRENT_TIMESTAMP WHERE `ROOMID` = '" + RoomID + "'", "");
        }
        internal static string GetColourByName(string Username)
        {
            char[] NameArray = Username.ToCharArray();
            int NameCount = 0;
            for (int i = 0; i < NameArray.Length; i++)
            {
                if (i == 0)
                {
                    // The first character is XORed with 2, and each later character with the one
                    // before it. For "ab": 97^2 = 99, and 98^97 = 3, giving 102. An empty name
                    // gives 0.
                    NameCount = NameCount + (NameArray[i] ^ 2);
                    continue;
                }
                NameCount = NameCount + (NameArray[i] ^ NameArray[i - 1]);

            }
            return GetColourByNumber(NameCount);
        }
        internal static string GetColourByNumber(int Number)
        {
            Random MyRandom = new Random(Number);
            // Next excludes its upper bound, so alpha falls in 30–254 and each colour channel in
            // 0–254. ToHtml writes only red, green and blue as #RRGGBB, so the alpha draw only
            // moves the random sequence forward.
            int CorA = MyRandom.Next(30, 255);
            int CorR = MyRandom.Next(0, 255);
            int CorG = MyRandom.Next(0, 255);
            int CorB = MyRandom.Next(0, 255);

            return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(CorA, CorR, CorG, CorB));
        }
    }
}
