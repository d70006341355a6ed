using System;
using System.Collections;

namespace ALTEVEX.Room.Walking.Pathfinding
{
    /// <summary>
    /// A* over a room's tiles in eight directions, every step costing one. Maps are indexed [y,x];
    /// -1 in the walk map is a tile that can't be stepped on, and no step climbs more than one
    /// height level.
    /// </summary>
    class AStarHabbo
    {
        /// <summary>
        /// Returns the first step of a shortest path from X,Y to GoalX,GoalY, or null when there
        /// is none or the unit is already there.
        /// </summary>
        internal static AStarNode2D calculateNext(int X, int Y, int GoalX, int GoalY, int[,] WalkMap, int[,] Heightmap)
        {
            int SizeY = WalkMap.GetLength(0);
            int SizeX = WalkMap.GetLength(1);
            if ((X == GoalX && Y == GoalY) || !CanStepOn(GoalX, GoalY, SizeX, SizeY, WalkMap)) { return null; }

            ArrayList Open = new ArrayList();
            bool[,] Closed = new bool[SizeY, SizeX];
            Open.Add(new AStarNode2D(X, Y, 0, null));
            while (Open.Count > 0)
            {
                AStarNode2D Best = (AStarNode2D)Open[0];
                foreach (AStarNode2D Node in Open)
                {
                    if (Node.Cost + Distance(Node, GoalX, GoalY) < Best.Cost + Distance(Best, GoalX, GoalY)) { Best = Node; }
                }
                Open.Remove(Best);
                if (Closed[Best.Y, Best.X]) { continue; }
                Closed[Best.Y, Best.X] = true;

                if (Best.X == GoalX && Best.Y == GoalY)
                {
                    while (Best.Parent.Parent != null) { Best = Best.Parent; }
                    return Best;
                }

                for (int NextX = Best.X - 1; NextX <= Best.X + 1; NextX++)
                {
                    for (int NextY = Best.Y - 1; NextY <= Best.Y + 1; NextY++)
                    {
                        if (!CanStepOn(NextX, NextY, SizeX, SizeY, WalkMap) || Closed[NextY, NextX]) { continue; }
                        if (Heightmap[NextY, NextX] - Heightmap[Best.Y, Best.X] > 1) { continue; }
                        Open.Add(new AStarNode2D(NextX, NextY, Best.Cost + 1, Best));
                    }
                }
            }
            return null;
        }

        private static bool CanStepOn(int X, int Y, int SizeX, int SizeY, int[,] WalkMap)
        {
            return X >= 0 && Y >= 0 && X < SizeX && Y < SizeY && WalkMap[Y, X] != -1;
        }

        private static int Distance(AStarNode2D Node, int GoalX, int GoalY)
        {
            return Math.Max(Math.Abs(Node.X - GoalX), Math.Abs(Node.Y - GoalY));
        }
    }
}
