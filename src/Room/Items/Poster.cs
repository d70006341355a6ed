/*
 * Holds one poster item's ID and its placement and look values, copied in by the constructor.
 */
namespace ALTEVEX.Room.Items
{
    class Poster
    {
        internal int ID;
        internal string Width;
        internal string Length;
        internal string Custom;
        internal string Rotation;
        internal string Sprite;

        /// <summary>
        /// Only ID is numeric; the other values are kept as the strings given.
        /// </summary>
        public Poster(int ID, string Width, string Length, string Custom, string Rotation, string Sprite)
        {
            this.ID = ID;
            this.Width = Width;
            this.Length = Length;
            this.Custom = Custom;
            this.Rotation = Rotation;
            this.Sprite = Sprite;
        }
    }
}
