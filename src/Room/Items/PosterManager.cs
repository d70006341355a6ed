/*
 * Keeps a room's wall items in a Hashtable keyed by ID, and broadcasts adds, updates and removals
 * to the room as tab-separated messages. One item with sprite "roomdimmer" is tracked through
 * RoomDimmerID, where 0 means none. Its Custom string holds five comma-separated fields (On,
 * Selected, Background, Hex, Alpha), built by GetDimmerStatus and UpdateDimmer and read back by
 * TurnOffRoomDimmer. Disco mode runs a background thread that pushes a random colour every two
 * seconds. DiscoDimmer starts it through an asynchronous delegate, RunDisco stops it after the
 * given time, and StopDisco or RemovePoster can abort it early; the shared Disco field identifies
 * the current run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using ALTEVEX.Managers;
using System.Threading;
namespace ALTEVEX.Room.Items
{
    class PosterManager
    {
        internal delegate void DiscoDimmerDel(int Time);
        internal GenericRoomClass TheRoom;
        public Hashtable Posters = new Hashtable();
        /// <summary>
        /// Set by AddPoster and cleared by RemovePoster. Only one dimmer is tracked, so adding a
        /// second replaces the first.
        /// </summary>
        internal int RoomDimmerID = 0;
        /// <summary>
        /// Null until the first RunDisco. Calls to Abort on a null field throw
        /// NullReferenceException, which StopDisco and DiscoDimmer catch.
        /// </summary>
        Thread Disco;

        public PosterManager(GenericRoomClass room)
        {
            this.TheRoom = room;
        }

        internal Boolean PosterWithSpriteExists(String Sprite)
        {
            foreach (Poster poster in Posters.Values)
            {
                // Both sides are lowered, so "Poster" matches "poster".
                if (poster.Sprite.ToLower() == Sprite.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
        internal void SignPoster(int ID, int Signing)
        {

            Poster item;
            try
            {
                // The Hashtable indexer returns null for a missing key rather than throwing, so
                // the null check below handles unknown IDs. The catch only covers a failed cast.
                item = (Poster)Posters[ID];
            }
            catch
            {
                return;
            }
            if (item == null) { return; }
            // Items with the exact sprites "poster" or "post.it" are never changed here.
            if (item.Sprite == "poster") { return; }
            if (item.Sprite == "post.it") { return; }
            // The integer is stored in Custom as its decimal string. The broadcast then uses the
            // same layout as ToString.
            item.Custom = Signing.ToString();
            ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `posters` SET `custom` = '" + Signing + "' WHERE `ID` = '" + ID + "'","");



            TheRoom.createMessage("AU" + ID + "\t" + item.Sprite + "\t\t:w=" + item.Width + " l=" + item.Length + " " + item.Rotation + "\t" + item.Custom);
        }
        internal void AddPoster(int ID, String Sprite, string Length, string Width, String Custom, string Rotation)
        {
            String CustomToUse = Custom;
            // Only the exact sprite "roomdimmer" takes its Custom from the database. The lowered
            // check below means a sprite like "RoomDimmer" still becomes the tracked dimmer but
            // keeps the Custom passed in.
            if (Sprite == "roomdimmer") { CustomToUse = GetDimmerStatus(ID); }
            Poster poster = new Poster(ID, Width, Length, CustomToUse, Rotation, Sprite);
            // Add throws on a duplicate ID before any message is sent.
            Posters.Add(ID,poster);
            TheRoom.createMessage("AS" + ID + "\t" + Sprite + "\t\t:w=" + Width + " l=" + Length + " " + Rotation + "\t" + CustomToUse);

            if (Sprite.ToLower() == "roomdimmer")
            {
                RoomDimmerID = ID;
                // After the add message, the room also receives the full preset message, which
                // costs eleven further single-column queries.
                TheRoom.createMessage(RoomdimmerStatus());
            }
        }
        internal String RoomdimmerStatus()
        {
            if (RoomDimmerID == 0) { return "";}
            // Each column is a separate query for the same row, and int.Parse throws on any value
            // that is not a number.
            int On = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `On` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "On"));
            int Preset = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset"));
            int Preset1Background = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset1BG` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset1BG"));
            int Preset2Background = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset2BG` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset2BG"));
            int Preset3Background = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset3BG` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset3BG"));
            string Preset1Hex = ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset1Hex` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset1Hex");
            string Preset2Hex = ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset2Hex` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset2Hex");
            string Preset3Hex = ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset3Hex` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset3Hex");
            int Preset1Alpha = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset1Alpha` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset1Alpha"));
            int Preset2Alpha = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset2Alpha` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset2Alpha"));
            int Preset3Alpha = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset3Alpha` FROM `roomdimmer` WHERE `ItemID` = '" + RoomDimmerID + "'", "Preset3Alpha"));

            // Layout: "EmK", then the VL64 of the selected preset. For each of the three presets
            // there follows a letter (I, J, K), the VL64 background, the hex, char 2, and the VL64
            // alpha.
            return "EmK" + ServerEnvironment.Encoding.encodeVL64(Preset) + "I" + ServerEnvironment.Encoding.encodeVL64(Preset1Background) + Preset1Hex + Convert.ToChar(2) + ServerEnvironment.Encoding.encodeVL64(Preset1Alpha) + "J" + ServerEnvironment.Encoding.encodeVL64(Preset2Background) + Preset2Hex + Convert.ToChar(2) + ServerEnvironment.Encoding.encodeVL64(Preset2Alpha) + "K" + ServerEnvironment.Encoding.encodeVL64(Preset3Background) + Preset3Hex + Convert.ToChar(2) + ServerEnvironment.Encoding.encodeVL64(Preset3Alpha);
        }
        /// <summary>
        /// Only the room is notified. Neither the Posters table nor the database changes.
        /// </summary>
        internal void UpdatePoster(int ID, String Sprite, string Length, string Width, String Custom, string Rotation)
        {
            TheRoom.createMessage("AS" + ID + "\t" + Sprite + "\t\t:w=" + Width + " l=" + Length + " " + Rotation + "\t" + Custom);
        }
        internal void TurnOffRoomDimmer()
        {
            if (RoomDimmerID == 0) { return; }
            
            // Custom must hold five comma-separated fields; fewer throws IndexOutOfRangeException,
            // and fields 1, 2 and 4 must parse as integers.
            Poster TheDimmer = (Poster)Posters[RoomDimmerID];
            string CustomData = TheDimmer.Custom;
            string[] Parsed = CustomData.Split(",".ToCharArray());
            // This toggles On: "2" becomes 1, and any other value becomes 2. Custom
            // "1,3,2,#FF00FF,200" stores On=2 and becomes "2,3,2,#FF00FF,200".
            int ToSwitch = 2;
            if (Parsed[0] == "2") { ToSwitch = 1; }


            // Only the On column is saved; the other four fields come back from memory.
            ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `roomdimmer` SET `On` = '" + ToSwitch + "' WHERE `ItemID` = '" + RoomDimmerID + "'", "");

            UpdateDimmer(ToSwitch, int.Parse(Parsed[1]), int.Parse(Parsed[2]), Parsed[3], int.Parse(Parsed[4]));

        }
        internal String GetDimmerStatus(int ID)
        {
            // The selected preset number picks the column names: Selected 2 reads Preset2BG,
            // Preset2Hex and Preset2Alpha.
            int On = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `On` FROM `roomdimmer` WHERE `ItemID` = '" + ID + "'", "On"));
            int Selected = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset` FROM `roomdimmer` WHERE `ItemID` = '" + ID + "'", "Preset"));
            int Background = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset" + Selected + "BG` FROM `roomdimmer` WHERE `ItemID` = '" + ID + "'", "Preset" + Selected + "BG"));
            String Hex = ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset" + Selected + "Hex` FROM `roomdimmer` WHERE `ItemID` = '" + ID + "'", "Preset" + Selected + "Hex");
            Int32 Alpha = int.Parse(ServerEnvironment.MySQL.RunMySQLQueryFirstResult("SELECT `Preset" + Selected + "Alpha` FROM `roomdimmer` WHERE `ItemID` = '" + ID + "'", "Preset" + Selected + "Alpha"));
            // For example, "1,2,1,#000000,255" is On, Selected, Background, Hex, Alpha.
            return On + "," + Selected + "," + Background + "," + Hex + "," + Alpha;
        }
        internal void UpdateDimmer(int On, int Selected, int Background, String Hex, int Alpha)
        {
            if (RoomDimmerID == 0) { return; }
            Poster TheDimmer = (Poster)Posters[RoomDimmerID];
            // Custom changes only in memory, and the room is sent the updated item with "AU".
            TheDimmer.Custom = On + "," + Selected + "," + Background + "," + Hex + "," + Alpha;
            TheRoom.createMessage("AU" + TheDimmer.ID + "\t" + TheDimmer.Sprite + "\t\t:w=" + TheDimmer.Width + " l=" + TheDimmer.Length + " " + TheDimmer.Rotation + "\t" + TheDimmer.Custom);
        }
        internal void StopDisco()
        {
            try
            {
                // When no disco has started, Abort throws on the null field, the catch swallows
                // it, and the reset below is skipped.
                Disco.Abort();
                UpdateDimmer(1, 1, 1, "#000000", 77);
            }
            catch
            {
            }
        }

        internal void DiscoDimmer(int Time)
        {
            try
            {
                // Any previous run is stopped first. A null field or a failed abort is ignored.
                Disco.Abort();
            }
            catch
            {
            }
            DiscoDimmerDel del = new DiscoDimmerDel(this.RunDisco);
            // Time is given in seconds and passed on as milliseconds, so 30 becomes 30000.
            // RunDisco then runs asynchronously, so the caller does not wait.
            del.BeginInvoke(Time * 1000, null, null);
        }

        private void RunDisco(int Time)
        {
            // The new thread is stored in both the shared field and a local. If another
            // DiscoDimmer replaces the field, this run can see that it is no longer current.
            Thread MyDisco = Disco = new Thread(new ThreadStart(DiscoStart));
            MyDisco.Start();
            Thread.Sleep(Time);
            // A replaced or already-aborted run returns without touching the dimmer, so only the
            // current run resets it.
            if (Disco != MyDisco || !MyDisco.IsAlive) { return; }
            Disco.Abort();
            // Colour cycling ends on On=2 with alpha 255. Two seconds later the dimmer is set to
            // On=1.
            UpdateDimmer(2, 1, 1, "#000000", 255);
            Thread.Sleep(2000);
            UpdateDimmer(1, 1, 1, "#000000", 255);
        }
        private void DiscoStart()
        {
            while (true)
            {
                // A new time-seeded Random is made each loop. The colour number is drawn from 0 to
                // 9999999 and the alpha from 40 to 139, since Next's upper bound is exclusive.
                Random rnd = new Random();
                UpdateDimmer(2, 1, 1, ChatlogManager.GetColourByNumber(rnd.Next(0, 10000000)), rnd.Next(40, 140));
                Thread.Sleep(2000);
            }
        }
        internal void RemovePoster(int ID)
        {
            // An unknown ID gives null here, and reading Sprite then throws
            // NullReferenceException.
            Poster poster = (Poster)Posters[ID];
            if (poster.Sprite.ToLower() == "roomdimmer")
            {
                RoomDimmerID = 0;
                // A running disco thread is aborted, followed by a 100 ms pause before the dimmer
                // update.
                if (Disco != null)
                {
                    if (Disco.IsAlive)
                    {
                        Disco.Abort();
                        Thread.Sleep(100);
                        UpdateDimmer(1, 1, 1, "#000000", 77);
                    }
                }
            }
            // Removing a missing key is a no-op, but the removal is still broadcast with "AT".
            Posters.Remove(ID);
            TheRoom.createMessage("AT" + ID);
        }
        /// <summary>
        /// Writes one record per poster, ended by "\r", in the same field layout as the "AS" and
        /// "AU" messages. Records follow Hashtable order.
        /// </summary>
        public override String ToString()
        {
            StringBuilder Posters = new StringBuilder();
            foreach (Poster poster in this.Posters.Values)
            {
                Posters.Append(poster.ID);
                Posters.Append("\t");
                Posters.Append(poster.Sprite);
                Posters.Append("\t\t");
                Posters.Append(":w=");
                Posters.Append(poster.Width);
                Posters.Append(" l=");
                Posters.Append(poster.Length);
                Posters.Append(" ");
                Posters.Append(poster.Rotation);
                Posters.Append("\t");
                Posters.Append(poster.Custom);
                Posters.Append("\r");
            }
            return Posters.ToString();
        }
    }
}
