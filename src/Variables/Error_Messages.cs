/*
 * Holds fixed error texts shown to users. The \n in the two login messages splits each of them
 * onto a second line.
 */
namespace ALTEVEX.Variables
{
    class Error_Messages
    {
        public static string NO_SSO_LOGIN_ERROR = "SSO Login has been disabled\n please contact the site administrator";
        public static string NO_NONSSO_LOGIN_ERROR = "Only SSO Login is enabled\n please contact the site administrator";
        public static string ROOM_FULL = "Room is full";
        public static string STAFF_ONLY = "Sorry only technicians are currently allowed to login to the server";
    }
}
