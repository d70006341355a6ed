/*
 * Holds two shared hashtables; GetInstance looks up an ALTEVEXUser by integer key in
 * activeUserClasses and throws a general Exception when the key is missing.
 */
using System;
using System.Collections;
using ALTEVEX;
using ALTEVEX.UserClasses;

namespace ALTEVEX.Managers
{
    public static class ALTEVEXUserManager
    {
        internal static ALTEVEXUser GetInstance(int HabboID)
        {
            if (activeUserClasses.ContainsKey(HabboID))
            {
                return (ALTEVEXUser)activeUserClasses[HabboID];
            }
            else
            {
                throw new Exception("ID Doesn't exist");
            }
        }

        public static Hashtable activeSockets = new Hashtable();
        public static Hashtable activeUserClasses = new Hashtable();
    }
}
