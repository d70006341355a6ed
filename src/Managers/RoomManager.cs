/*
 * Keeps a static table of active rooms keyed by room ID and builds the text replies for room
 * listing and room entry. GetRoomInterests adds a room to the table the first time it is entered,
 * and the other methods read that table, falling back to database queries for rooms not yet in it.
 * Fields in replies are separated by character 2 and messages by character 1, with counts and IDs
 * passed through encodeVL64. GetInstance throws for unknown IDs, so each caller checks the table
 * first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using ALTEVEX.UserClasses;
using ALTEVEX.Room;

namespace ALTEVEX.Managers
{
    class RoomManager
    {
        /// <summary>
        /// Maps room ID to GenericRoomClass; only GetRoomInterests in this class adds entries, and
        /// nothing here removes them.
        /// </summary>
        public static Hashtable activeRoomClasses = new Hashtable();

        internal static string buildRecomendedRooms(int Level)
        {
            Random rnd = new Random();
            StringBuilder SB = new StringBuilder();

            int RandomNumber1 = -1;
            int RandomNumber2 = -1;
            int RandomNumber3 = -1;

            // With fewer than six rooms, the first rooms in enumeration order are used, up to
            // three; with Count 2 the indices are 0 and 1, and the third stays -1 and is skipped.
            if (activeRoomClasses.Count < 6)
            {
                if (activeRoomClasses.Count > 0)
                {
                    RandomNumber1 = 0;
                }
                if (activeRoomClasses.Count > 1)
                {
                    RandomNumber2 = 1;
                }
                if (activeRoomClasses.Count > 2)
                {
                    RandomNumber3 = 2;
                }
            }
            else
            {
                // Draws three distinct indices by redrawing until each differs from the earlier
                // ones, which can finish because at least six rooms exist.
                RandomNumber1 = rnd.Next(0, activeRoomClasses.Count);
                RandomNumber2 = RandomNumber1;
                while (RandomNumber2 == RandomNumber1)
                {
                    RandomNumber2 = rnd.Next(0, activeRoomClasses.Count);
                }
                RandomNumber3 = RandomNumber1;
                while (RandomNumber3 == RandomNumber2 || RandomNumber3 == RandomNumber1)
                {
                    RandomNumber3 = rnd.Next(0, activeRoomClasses.Count);
                }
            }

            // Counts only the rooms actually appended, so the prefix matches the number of entries
            // even when some are skipped.
            int SendEncodedValue = 0;

            for (int i = 0; i < 3; i++)
            {
                int indexshow = -1;
                if (i == 0) indexshow = RandomNumber1;
                if (i == 1) indexshow = RandomNumber2;
                if (i == 2) indexshow = RandomNumber3;
                if (indexshow == -1) continue;

                GenericRoomClass RecommendedRoom = GetIndexRoom(indexshow);

                // Rooms of type 1 are skipped without a replacement, so fewer than three entries
                // can be sent.
                if (RecommendedRoom._RoomType == 1) continue;


                SB.Append(ServerEnvironment.Encoding.encodeVL64(RecommendedRoom._RoomID));
                SB.Append(RecommendedRoom._RoomName);
                SB.Append((char)2);
                // The owner name is looked up only for privileged levels or for rooms that show
                // their owner; otherwise a dash is sent.
                if (Level >= Settings.CAN_VIEW_OWNERS_LEVEL || RecommendedRoom._ShowOwner)
                {
                    SB.Append(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `username` FROM `users` WHERE `ID` = '" + RecommendedRoom.OwnerID + "'", "username"));
                }
                else
                {
                    SB.Append("-");
                }
                SB.Append((char)2);
                SB.Append(RecommendedRoom._CurrentAccessLevel.ToString());
                SB.Append((char)2);
                SB.Append(ServerEnvironment.Encoding.encodeVL64(RecommendedRoom.UserCount));
                SB.Append(ServerEnvironment.Encoding.encodeVL64(RecommendedRoom._MaxUsers));
                SB.Append(RecommendedRoom._RoomDescription);
                SB.Append((char)2);

                SendEncodedValue++;
            }

            return ServerEnvironment.Encoding.encodeVL64(SendEncodedValue) + SB.ToString();
        }

        /// <summary>
        /// Returns the room at a position in the Hashtable's enumeration order, which does not
        /// follow insertion order, or null when Index is past the end.
        /// </summary>
        private static GenericRoomClass GetIndexRoom(int Index)
        {
            int CurrentIndex = 0;
            foreach (GenericRoomClass room in activeRoomClasses.Values)
            {
                if (CurrentIndex == Index) return room;

                CurrentIndex++;
            }

            return null;
        }


        public static string GetRoomInterests(int RoomID, int RoomPart, int RoomType, int Level, ALTEVEXUser UserClass)
        {
            string SendValues = "";

            GenericRoomClass _Generic;

            // A room that is not yet active is created and added without a capacity check, so only
            // existing rooms can be full.
            if (!activeRoomClasses.ContainsKey(RoomID))
            {
                _Generic = new GenericRoomClass(RoomID, RoomPart, RoomType);
                activeRoomClasses.Add(RoomID, _Generic);
            }
            else
            {
                _Generic = GetInstance(RoomID);
                if (Level < Settings.LEVEL_OVERRIDE_ROOMLIMIT)
                {
                    // Example: 25 users with _MaxUsers 25 returns the full message at once,
                    // without the trailing-character trim below.
                    if (_Generic.UserCount >= _Generic._MaxUsers)
                    {
                        SendValues += "@R" + (char)1;
                        SendValues += "BK" + Variables.Error_Messages.ROOM_FULL;
                        return SendValues;
                    }
                }
            }

            // Entry needs an open room or the fuse_enter_locked_rooms right; otherwise only
            // password and closed rooms add a message.
            if (_Generic._CurrentAccessLevel == AccessLevelFlags.open || ServerEnvironment.Access.GetHasFuseRight(UserClass, "fuse_enter_locked_rooms"))
            {
                if (!UserClass.PartTraveling)
                    SendValues += "@S" + (char)1;

                // Type 1 gets a public path with model and RoomPart, and type 0 gets a private
                // path by ID; any other type gets neither.
                if (RoomType == 1 || RoomType == 0)
                {
                    if (RoomType == 1)
                        SendValues += "Bf/client/public/" + _Generic._Model + "/" + RoomPart + (char)1;
                    else
                        SendValues += "Bf/client/private/" + _Generic._RoomID + "/id" + (char)1;
                    SendValues += "AE" + _Generic._Model + " " + _Generic._RoomID + (char)1;
                }

                if (RoomType == 0)
                {
                    // Private rooms also get wallpaper and floor, each read with its own query.
                    SendValues += "@nwallpaper/" + ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `wallpaper` FROM `rooms` WHERE `ID` = '" + RoomID + "'", "wallpaper") + (char)1;
                    SendValues += "@nfloor/" + ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `floor` FROM `rooms` WHERE `ID` = '" + RoomID + "'", "floor") + (char)1;
                }
            }
            else
            {
                switch (_Generic._CurrentAccessLevel)
                {
                    case AccessLevelFlags.password:
                        SendValues += "BKCant Enter closed rooms yet" + (char)1;
                        break;
                    case AccessLevelFlags.closed:
                        SendValues += "BKCant Enter closed rooms yet" + (char)1;
                        break;
                }
            }

            // Removes the final character 1 so the reply does not end in a separator; an empty
            // reply is returned unchanged.
            if (SendValues.Length == 0)
                return SendValues;

            return SendValues.Substring(0, SendValues.Length - 1);
        }

        /// <summary>
        /// Returns Current UserAmmount
        /// </summary>
        /// <returns>Ammount of users IN the room</returns>
        public static int GetCurrentUserAmmount(int RoomID)
        {
            // An inactive room reports the user count of its sibling room when that sibling is
            // active; a sibling ID of 0, an inactive sibling or any exception gives 0.
            if (!activeRoomClasses.ContainsKey(RoomID))
            {
                try
                {
                    int SiblingID = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `siblingid` FROM `rooms` WHERE `ID` = '" + RoomID + "'", "siblingid"));
                    if(SiblingID == 0) return 0;

                    if (!activeRoomClasses.Contains(SiblingID))
                    {
                        return 0;
                    }
                    else
                    {
                        return GetInstance(SiblingID).UserCount;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return GetInstance(RoomID).UserCount;
            }
        }

        /// <summary>
        /// Returns Maximum allowed usercount
        /// </summary>
        public static int GetMaxUserAmmount(int RoomID)
        {
            // Inactive rooms read userlimit from the database; int.Parse throws if the value is
            // not a number, and nothing here catches that.
            if (!activeRoomClasses.ContainsKey(RoomID))
                return int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `userlimit` FROM `rooms` WHERE `ID` = '" + RoomID + "'", "userlimit"));
            else
                return GetInstance(RoomID)._MaxUsers;
        }

        public static GenericRoomClass GetInstance(int RoomID)
        {
            if (activeRoomClasses.ContainsKey(RoomID))
            {
                return (GenericRoomClass)activeRoomClasses[RoomID];
            }
            else
            {
                throw new Exception("ID Doesn't exist");
            }
        }
    }
}
