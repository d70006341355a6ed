/*
 * Holds a room bot's identity, position, facing and walk targets. The constructor loads the bot's
 * walk points from the botwalking table as "x y" strings, and GetRandomWalkCords picks one. Setup
 * must run before PauseWalking because it creates the status object that WalkingPause uses.
 * PauseWalking sets Walking and clears it 400 ms later on a thread-pool thread; at its goal or
 * with no goal, the bot drops its move status, turns to its end direction and is refreshed by the
 * room manager.
 */
using System;
using System.Collections.Generic;
using ALTEVEX.Managers;

namespace ALTEVEX.UserClasses.Bots
{
    class ALTEVEXBot
    {
        internal BotStatusClass _Status;
        internal int RoomID;

        internal string _Username;
        internal string _Figure;
        internal string _Motto;
        internal int BotID;
        internal string[] WalkToCords;
        /// <summary>
        /// -1 means no goal; WalkingPause treats that the same as having arrived.
        /// </summary>
        internal int GoalX = -1;
		internal int GoalY = -1;
        internal int X = 0;
        internal int Y = 0;

		internal int _InnerRoomID = 0;
        internal int _Direction = 0;
        internal int _EndDirection = 0;

        internal int Height = 0;
        internal bool Walking = false;

        public ALTEVEXBot(int RoomID, string username, string figure, string motto, int x, int y, int BotID, int Direction)
        {
            this._Username = username;
            this._Figure = figure;
            this._Motto = motto;
            this.RoomID = RoomID;
            this.X = x;
            this.Y = y;
            this.BotID = BotID;
			this._EndDirection = Direction;

            string[] Columns = new string[2] { "x", "y" };
            // Results has one row per walk point, so rows (3,4) and (5,6) give {"3 4","5 6"}.
            string[,] Results = ServerEnvironment.MySQL.RunSelectStatement(Columns, "botwalking", "`ID` = '"+BotID+"'");

            WalkToCords = new string[Results.GetLength(0)];

            for (int i = 0; i < Results.GetLength(0); i++)
            {
                WalkToCords[i] = Results[i,0] + " " + Results[i,1];
            }
        }

        internal string GetRandomWalkCords()
        {
            // Checked first because Next(0, 0) returns 0, and index 0 of an empty array would
            // throw.
            if (WalkToCords.Length == 0)
                return "";

            Random Rand = new Random();
            // The upper bound is exclusive, so the index is always from 0 to Length - 1.
            int RandomSelection = Rand.Next(0, WalkToCords.Length);

            return WalkToCords[RandomSelection];
        }

		internal void Setup(int InnerRoomID)
        {
			this._InnerRoomID = InnerRoomID;
            this._Status = new BotStatusClass(this._InnerRoomID, this.RoomID);
        }

        internal void PauseWalking()
        {
            this.Walking = true;
            WalkingPauseDelegate TheDelegate = new WalkingPauseDelegate(WalkingPause);
            TheDelegate.BeginInvoke(null, null);
        }

        private delegate void WalkingPauseDelegate();       

        private void WalkingPause()
        {
            System.Threading.Thread.Sleep(400);
            this.Walking = false;

			if ((X == GoalX && Y == GoalY) || GoalX == -1)
            {
                _Status.Remove("mv");
				// Turning to the end direction happens only on arrival, so a bot still walking
				// keeps the facing of its last step.
				_Direction = _EndDirection;
                ALTEVEX.Managers.RoomManager.GetInstance(RoomID).RefreshUser(this);
            }
        }
    }
}
