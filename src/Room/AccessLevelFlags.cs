/*
 * Room access levels as integers 0 through 3, with open as the default.
 */
namespace ALTEVEX.Room
{
    public enum AccessLevelFlags
    {
        open = 0,
        closed = 1,
        password = 2,
        HCOnly = 3
    }
}
