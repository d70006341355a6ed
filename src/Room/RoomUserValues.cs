/*
 * Holds one user's room state: grid position, height, head and body facing, walk goal, and trade
 * fields, tied to that user's object.
 */
using System;
using System.Collections.Generic;

namespace ALTEVEX.Room
{
    internal class RoomUserValues
    {
        internal ALTEVEX.UserClasses.ALTEVEXUser _UserClass;

        internal int X;
        internal int Y;
        internal double Height;
        internal int HeadDirection;
        internal int BodyDirection;
        internal int GoalX;
        internal int GoalY;

        internal int WalkTries = 0;


        internal bool Walking = false;
        internal bool WalkingLocked = false;
        internal bool ClickedDoor = false;

        internal int TradePartnerID = -1;
        internal bool TradeTickValue = false;
        internal int[] TradeItems = new int[100];
        internal int TradeItemCount = 0;
        internal bool ClickedOwn = false;
        internal bool Trading = false;
        internal bool FromSpecialCord = true;

        public RoomUserValues(ALTEVEX.UserClasses.ALTEVEXUser uc)
        {
            this._UserClass = uc;
        }
        
        /// <summary>
        /// Marks the user as walking, then runs WalkingPause on a thread-pool thread through
        /// BeginInvoke, so the caller does not wait out the pause.
        /// </summary>
        internal void PauseWalking()
        {
            Walking = true;
            WalkingPauseDelegate TheDelegate = new WalkingPauseDelegate(WalkingPause);
            TheDelegate.BeginInvoke(null, null);
        }
        private delegate void  WalkingPauseDelegate();

        /// <summary>
        /// After 400 ms it clears Walking. If the user has reached the goal, it removes the "mv"
        /// status and refreshes it. If walking was locked or the door was clicked, the user then
        /// leaves the room.
        /// </summary>
        private void WalkingPause()
        {
            System.Threading.Thread.Sleep(400);
            Walking = false;
            if (X == GoalX && Y == GoalY)
            {
                _UserClass._Status.Remove("mv");
                _UserClass.RefreshMyStatus();

                if (WalkingLocked || ClickedDoor)
                    _UserClass._MyRoom.Leave(_UserClass._InnerRoomID);
            }
        }
    }
}
