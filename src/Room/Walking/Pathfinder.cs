/*
 * Turns the next A* node toward the goal into an {X, Y} pair, or returns null when
 * AStarHabbo.calculateNext finds no node.
 */
using ALTEVEX.Room.Walking.Pathfinding;
namespace ALTEVEX.Room.Walking
{
    class Pathfinder
    {
        public static int[] ReturnNextStep(int X, int Y, int GoalX, int GoalY, int[,] WalkMap, int[,] Heightmap)
        {
            AStarNode2D TmpNode = AStarHabbo.calculateNext(X, Y, GoalX, GoalY, WalkMap, Heightmap);
            int[] Return = new int[2];
            if(TmpNode != null)
            {
                Return[0] = TmpNode.X;
                Return[1] = TmpNode.Y;
            }
            else
            {
                // Callers must check for null before using the step.
                Return = null;
            }
            return Return;
        }
    }
}
