/*
 * Keeps a room's floor items in a Hashtable keyed by item ID, and serializes them into the item
 * list for the room. Changing an item's status updates the object, the furniture table and the
 * room. For "c" and "o", it also updates the room's _aStarInputMap, _RealaStarInputMap and
 * _PathfindValues. Pickup clears the item from the room's height map before removing it and
 * broadcasting the removal. A delayed status change goes through an asynchronous delegate that
 * sleeps and then calls Sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using ALTEVEX.Managers;
using ALTEVEX.UserClasses;
using System.Threading;
namespace ALTEVEX.Room.Items
{
    class FurnitureManager
    {
        internal GenericRoomClass TheRoom;
        /// <summary>
        /// Keys are item IDs. AddItem uses Hashtable.Add, so adding an ID twice throws
        /// ArgumentException.
        /// </summary>
        public Hashtable Items = new Hashtable();
        public FurnitureManager(GenericRoomClass room)
        {
            this.TheRoom = room;
        }
        /// <summary>
        /// Each record is written as: ID, char 2, sprite, char 2, then VL64 values of x, y, length,
        /// width and rotation with no separators. After them come z, char 2, colour, char 2, an
        /// empty field closed by char 2, status and char 2. The whole list is prefixed with the
        /// VL64 item count, and records follow Hashtable order.
        /// </summary>
        internal String GetFurnitureString()
        {
            StringBuilder FurnitureItems = new StringBuilder();
            foreach (Furniture Furniture in this.Items.Values)
            {

                FurnitureItems.Append(Furniture.ID);
                FurnitureItems.Append(Convert.ToChar(2));
                FurnitureItems.Append(Furniture.sprite);
                FurnitureItems.Append(Convert.ToChar(2));
                FurnitureItems.Append(ServerEnvironment.Encoding.encodeVL64(Furniture.x));
                FurnitureItems.Append(ServerEnvironment.Encoding.encodeVL64(Furniture.y));
                FurnitureItems.Append(ServerEnvironment.Encoding.encodeVL64(Furniture.length));
                FurnitureItems.Append(ServerEnvironment.Encoding.encodeVL64(Furniture.width));
                FurnitureItems.Append(ServerEnvironment.Encoding.encodeVL64(Furniture.rotation));
                // The invariant culture keeps the decimal point as '.', so 1.5 never becomes "1,5"
                // on other server locales.
                FurnitureItems.Append(Furniture.z.ToString(System.Globalization.CultureInfo.InvariantCulture));
                FurnitureItems.Append(Convert.ToChar(2));
                FurnitureItems.Append(Furniture.Colour);
                FurnitureItems.Append(Convert.ToChar(2));
                FurnitureItems.Append(Convert.ToChar(2));
                FurnitureItems.Append(Furniture.Status);
                FurnitureItems.Append(Convert.ToChar(2));
            }
            return ServerEnvironment.Encoding.encodeVL64(Items.Count) + FurnitureItems.ToString();
        }
        internal void AddItem(Int32 ItemID, Int32 x, Int32 y, Double z, Int32 rotation, String sprite, String colour, String status, Int32 pathfindvalue, Int32 length, Int32 width, Int32 teleportID)
        {
            Furniture furni = new Furniture(ItemID, x, y, z, rotation, pathfindvalue, sprite, status, colour, length, width, teleportID);
            Items.Add(ItemID, furni);
        }
        internal Boolean IsSeat(Int32 x, Int32 y)
        {

            // A tile is a seat when its _PathfindValues entry is 1. This array is indexed [x, y],
            // while the A* maps in Sign use [y, x].
            if (TheRoom._PathfindValues[x, y] == 1) { return true; }
            return false;
        }

        internal void Pickup(Int32 ItemID)
        {
            Furniture Stuff = (Furniture)this.Items[ItemID];
            // The footprint is cleared from the item's own fields, so this must run before the
            // item is removed from Items.
            TheRoom.NullItemHeightmap(Stuff.x, Stuff.y, Stuff.rotation, Stuff.length, Stuff.width, true);
            Items.Remove(ItemID);
            TheRoom.createMessage("A^" + ItemID);
        }

        internal void Sign(Int32 ItemID, String Signing, Int32 HabboID)
        {
            Furniture Stuff = (Furniture)this.Items[ItemID];
            // IndexOf is case-sensitive. Only a sprite that contains "present_gen" and also starts
            // with it is left unchanged. Substring(0, 11) is safe here because the match proves
            // the sprite has at least 11 characters.
            if (Stuff.sprite.IndexOf("present_gen") != -1)
            {
                if (Stuff.sprite.ToLower().Substring(0, 11) == "present_gen"){ return;}
            }
            // "c" and "o", in any case, need room rights and also change the path maps. Any other
            // status can be set by any caller.
            if (Signing.ToLower() == "c" || Signing.ToLower() == "o")
            {
                if (!TheRoom.GotRights(HabboID)) { return; }
                if (Signing.ToLower() == "c")
                {
                    // An item that is already -1 ends the method here, so neither the status nor
                    // the broadcast changes.
                    if (TheRoom._RealaStarInputMap[Stuff.y, Stuff.x] == -1) { return; }
                    // The A* maps are indexed [y, x] and _PathfindValues is indexed [x, y], so all
                    // three point at the same tile.
                    TheRoom._aStarInputMap[Stuff.y, Stuff.x] = -1;
                    TheRoom._RealaStarInputMap[Stuff.y, Stuff.x] = -1;
                    TheRoom._PathfindValues[Stuff.x, Stuff.y] = -1;
                    Stuff.Pathfindvalue = -1;
                    ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `furniture` SET `pathfindvalue` = '-1' WHERE `ID` = '" + ItemID + "'", "");
                }
                if (Signing.ToLower() == "o")
                {
                    // "o" has no early exit and always rewrites the maps to 0.
                    TheRoom._aStarInputMap[Stuff.y, Stuff.x] = 0;
                    TheRoom._RealaStarInputMap[Stuff.y, Stuff.x] = 0;
                    TheRoom._PathfindValues[Stuff.x, Stuff.y] = 0;
                    Stuff.Pathfindvalue = 0;
                    ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `furniture` SET `pathfindvalue` = '0' WHERE `ID` = '" + ItemID + "'", "");
                }
            }
            // Signing is stored in its original case, and escaped only for the database write.
            Stuff.Status = Signing;
            ServerEnvironment.MySQL.RunMySQLQuery("UPDATE `furniture` SET `status` = '" + ServerEnvironment.MySQL.MySQLProof(Signing) + "' WHERE `ID` = '" + ItemID + "'", "");
            TheRoom.createMessage("AX" + ItemID + "\u0002" + Signing + "\u0002");
        }

        delegate void SIP(String Sign, Int32 ID, Int32 Time, Int32 HabboID);
        /// <summary>
        /// BeginInvoke runs Signitem asynchronously, so the caller returns at once, before the
        /// delay and the status change.
        /// </summary>
        private void SignItemPause(String Sign, Int32 ID, Int32 Time, Int32 HabboID)
        {
            SIP sip = new SIP(this.Signitem);
            sip.BeginInvoke(Sign, ID, Time, HabboID, null, null);
        }
        private void Signitem(String Signing, Int32 ID, Int32 Time, Int32 HabboID)
        {
            // Time is in milliseconds, and it blocks only the asynchronous worker.
            Thread.Sleep(Time);
            Sign(ID, Signing, HabboID);
        }
    }
}
