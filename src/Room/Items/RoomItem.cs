/*
 * Holds a placed item's ID, grid x and y, height z and rotation, all set once by the constructor.
 */
namespace ALTEVEX.Room.Items
{
    internal class RoomItem
    {
        internal int ItemID;
        internal int x;
        internal int y;
        internal double z;
        internal int Rotation;

        public RoomItem(int ItemID,int X, int Y, double Z, int Rotation)
        {
            this.ItemID = ItemID;
            x = X;
            y = Y;
            z = Z;
            this.Rotation = Rotation;
        }
    }
}
