/*
 * Holds one static moderation message text ending in a colon.
 */
namespace ALTEVEX.Variables
{
    internal class Moderation_Variables
    {
        public static string ModKick = "You were kicked by a moderator: ";
    }
}
