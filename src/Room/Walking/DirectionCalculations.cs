/*
 * Turns a one-step move into one of eight directions numbered clockwise. 0 is y falling, 2 is x
 * rising, 4 is y rising, 6 is x falling, and the odd numbers are the diagonals between them.
 */
namespace ALTEVEX.Room.Walking
{
    class DirectionCalculations
    {
        public static int workDirection(int oldx, int oldy, int newx, int newy)
        {
            // Equal points also give 0, because oldy < newy fails.
            if (oldx == newx)
            {
                if (oldy < newy)
                {
                    return 4;
                }
                else
                {
                    return 0;
                }
            }
            else if (oldx > newx)
            {
                if (oldy == newy)
                {
                    return 6;
                }
                else if (oldy < newy)
                {

                    return 5;
                }
                else
                {

                    return 7;
                }
            }
            else if (oldx < newx)
            {
                if (oldy == newy)
                {
                    return 2;
                }
                else if (oldy < newy)
                {

                    // Example: (3,3) to (4,4) raises both x and y and gives 3.
                    return 3;
                }
                else
                {
                    return 1;
                }
            }
            return 0;
        }
    }
}
