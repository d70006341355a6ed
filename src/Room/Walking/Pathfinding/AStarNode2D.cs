namespace ALTEVEX.Room.Walking.Pathfinding
{
    /// <summary>
    /// One tile of a search: its place, the steps taken to reach it and the tile it came from.
    /// </summary>
    class AStarNode2D
    {
        internal int X;
        internal int Y;
        internal int Cost;
        internal AStarNode2D Parent;

        public AStarNode2D(int X, int Y, int Cost, AStarNode2D Parent)
        {
            this.X = X;
            this.Y = Y;
            this.Cost = Cost;
            this.Parent = Parent;
        }
    }
}
