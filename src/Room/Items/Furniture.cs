/*
 * Holds one piece of furniture's position, facing, size, sprite, colour and state text. Reading
 * Status adds a prefix that depends on TeleportID.
 */
using System.Text;

namespace ALTEVEX.Room.Items
{
    internal class Furniture
    {
        internal int x;
        internal int y;
        internal double z;
        internal int rotation;
        internal int Pathfindvalue;
        internal string sprite;
        private string status;
        internal int TeleportID;
        internal string Status
        {
            // With TeleportID 0 the prefix is "H"; otherwise it is TeleportID passed through
            // encodeVL64.
            get
            {
                if(TeleportID == 0)
                    return "H" + this.status;
                return ServerEnvironment.Encoding.encodeVL64(this.TeleportID) + this.status;
            }
            // The raw text is stored, so a value read back carries a prefix the setter did not
            // receive.
            set
            {
                status = value;
            }
        }
        internal string Colour;
        internal int ID;
        internal int length;
        internal int width;

        public Furniture(int ID,int x,int y, double z,int rotation, int pathfind,string sprite,string status,string colour,int length, int width, int teleportID)
        {
            this.ID = ID;
            this.x = x;
            this.y = y;
            this.z = z;
            this.rotation = rotation;
            this.Pathfindvalue = pathfind;
            this.sprite = sprite;
            // Setting Status before TeleportID is harmless because the setter ignores TeleportID.
            this.Status = status;
            this.Colour = colour;
            this.length = length;
            this.width = width;
            this.TeleportID = teleportID;
        }
    }
}
