using System;
using System.Collections;
using System.Text;
using System.Threading;
using ALTEVEX.Debug;
using ALTEVEX.Room.Items;
using ALTEVEX.Room.Walking;
using ALTEVEX.UserClasses;
using ALTEVEX.UserClasses.Bots;
using ALTEVEX.Variables;

namespace ALTEVEX.Room
{
    /// <summary>
    /// One loaded room: its `rooms` row, its model's maps, its furniture, wall items and bots, the
    /// users in it and the walking cycle that moves them. Users and bots share one range of inner
    /// room IDs.
    /// </summary>
    class GenericRoomClass
    {
        internal int _RoomID;
        internal int _RoomType;
        internal string _RoomName;
        internal string _RoomDescription;
        internal int OwnerID;
        internal bool _ShowOwner;
        internal AccessLevelFlags _CurrentAccessLevel;
        internal int _MaxUsers;
        internal string _Model;
        internal int _SiblingID;

        /// <summary>The model's heightmap as the client reads it, each row ending in char 13.</summary>
        internal string _Heightmap;
        internal int _DoorX;
        internal int _DoorY;

        /// <summary>[x,y]: 1 seat, -1 blocking item, 0 otherwise.</summary>
        internal int[,] _PathfindValues;
        /// <summary>[x,y]: the rotation of the item on a tile, which a seat gives its sitter.</summary>
        internal int[,] _RotationCord;
        /// <summary>[x,y]: the height of the item on a tile, which a seat gives its sitter.</summary>
        internal double[,] _ItemHeight;
        /// <summary>[y,x]: the model alone, -1 where it has no tile.</summary>
        int[,] _ModelMap;
        /// <summary>[y,x]: the model's heights.</summary>
        internal int[,] _HeightMap;
        /// <summary>[y,x]: -1 where the model or an item blocks walking.</summary>
        internal int[,] _RealaStarInputMap;
        /// <summary>[y,x]: as _RealaStarInputMap, plus the tiles that units stand on.</summary>
        internal int[,] _aStarInputMap;

        internal FurnitureManager _FurnitureManager;
        internal PosterManager _PosterManager;

        /// <summary>Keyed by inner room ID, with RoomUserValues values.</summary>
        Hashtable _Users = new Hashtable();
        /// <summary>Keyed by inner room ID, with ALTEVEXBot values.</summary>
        Hashtable _Bots = new Hashtable();
        int _LastInnerID = 0;
        Random _Random = new Random();

        internal int UserCount
        {
            get { return _Users.Count; }
        }

        public GenericRoomClass(int RoomID, int RoomPart, int RoomType)
        {
            _RoomID = RoomID;
            _RoomType = RoomType;
            string[] Room = ServerEnvironment.MySQL.RunParameterQuery("SELECT `name`, `description`, `ownerid`, `showowner`, `state`, `userlimit`, `model`, `siblingid` FROM `rooms` WHERE `ID` = ?", RoomID)[0];
            _RoomName = Room[0];
            _RoomDescription = Room[1];
            OwnerID = int.Parse(Room[2]);
            _ShowOwner = Room[3] == "1";
            _CurrentAccessLevel = (AccessLevelFlags)int.Parse(Room[4]);
            _MaxUsers = int.Parse(Room[5]);
            _Model = Room[6];
            _SiblingID = int.Parse(Room[7]);

            string[] Model = ServerEnvironment.MySQL.RunParameterQuery("SELECT `heightmap`, `doorx`, `doory` FROM `roommodels` WHERE `model` = ?", _Model)[0];
            string[] Rows = Model[0].Replace("\r", "").Split('\n');
            _DoorX = int.Parse(Model[1]);
            _DoorY = int.Parse(Model[2]);
            _Heightmap = string.Join("\r", Rows) + "\r";
            int SizeX = Rows[0].Length;
            int SizeY = Rows.Length;
            _PathfindValues = new int[SizeX, SizeY];
            _RotationCord = new int[SizeX, SizeY];
            _ItemHeight = new double[SizeX, SizeY];
            _ModelMap = new int[SizeY, SizeX];
            _HeightMap = new int[SizeY, SizeX];
            _RealaStarInputMap = new int[SizeY, SizeX];
            _aStarInputMap = new int[SizeY, SizeX];
            for (int y = 0; y < SizeY; y++)
            {
                for (int x = 0; x < SizeX; x++)
                {
                    bool Tile = x < Rows[y].Length && Char.IsDigit(Rows[y][x]);
                    _ModelMap[y, x] = _RealaStarInputMap[y, x] = _aStarInputMap[y, x] = Tile ? 0 : -1;
                    _HeightMap[y, x] = Tile ? Rows[y][x] - '0' : 0;
                }
            }

            _FurnitureManager = new FurnitureManager(this);
            foreach (string[] Item in ServerEnvironment.MySQL.RunParameterQuery("SELECT `ID`, `x`, `y`, `z`, `rotation`, `sprite`, `colour`, `status`, `pathfindvalue`, `length`, `width`, `teleportid` FROM `furniture` WHERE `roomid` = ? ORDER BY `z`", RoomID))
            {
                int X = int.Parse(Item[1]), Y = int.Parse(Item[2]), Rotation = int.Parse(Item[4]), Pathfind = int.Parse(Item[8]), Length = int.Parse(Item[9]), Width = int.Parse(Item[10]);
                double Z = double.Parse(Item[3]);
                _FurnitureManager.AddItem(int.Parse(Item[0]), X, Y, Z, Rotation, Item[5], Item[6], Item[7], Pathfind, Length, Width, int.Parse(Item[11]));
                SetItemTiles(X, Y, Rotation, Length, Width, Pathfind, Z, true);
            }

            _PosterManager = new PosterManager(this);
            foreach (string[] Poster in ServerEnvironment.MySQL.RunParameterQuery("SELECT `ID`, `sprite`, `length`, `width`, `custom`, `rotation` FROM `posters` WHERE `roomid` = ?", RoomID))
            {
                _PosterManager.AddPoster(int.Parse(Poster[0]), Poster[1], Poster[2], Poster[3], Poster[4], Poster[5]);
            }

            foreach (string[] Bot in ServerEnvironment.MySQL.RunParameterQuery("SELECT `ID`, `name`, `figure`, `motto`, `x`, `y`, `direction` FROM `bots` WHERE `roomid` = ?", RoomID))
            {
                ALTEVEXBot NewBot = new ALTEVEXBot(RoomID, Bot[1], Bot[2], Bot[3], int.Parse(Bot[4]), int.Parse(Bot[5]), int.Parse(Bot[0]), int.Parse(Bot[6]));
                NewBot.Setup(++_LastInnerID);
                _Bots.Add(NewBot._InnerRoomID, NewBot);
                _aStarInputMap[NewBot.Y, NewBot.X] = -1;
            }

            Thread WalkingCycle = new Thread(new ThreadStart(WalkCycle));
            WalkingCycle.IsBackground = true;
            WalkingCycle.Start();
        }

        /// <summary>Sends Data to every user in the room.</summary>
        internal void createMessage(string Data)
        {
            foreach (RoomUserValues User in ((Hashtable)_Users.Clone()).Values)
            {
                User._UserClass.createMessage(Data);
            }
        }

        internal RoomUserValues GetInstanceUserValues(int InnerID)
        {
            return (RoomUserValues)_Users[InnerID];
        }

        /// <summary>Sends the status line of a user or a bot to the room.</summary>
        internal void RefreshUser(int InnerID)
        {
            createMessage("@b" + StatusLine(InnerID));
        }

        internal void RefreshUser(ALTEVEXBot Bot)
        {
            RefreshUser(Bot._InnerRoomID);
        }

        private string StatusLine(int InnerID)
        {
            RoomUserValues User = GetInstanceUserValues(InnerID);
            if (User != null)
            {
                return InnerID + " " + User.X + "," + User.Y + "," + User.Height.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + User.HeadDirection + "," + User.BodyDirection + "/" + User._UserClass._Status + "\r";
            }
            ALTEVEXBot Bot = (ALTEVEXBot)_Bots[InnerID];
            return Bot == null ? "" : InnerID + " " + Bot.X + "," + Bot.Y + "," + Bot.Height + "," + Bot._Direction + "," + Bot._Direction + "/" + Bot._Status + "\r";
        }

        private string UnitString(int InnerID)
        {
            RoomUserValues User = GetInstanceUserValues(InnerID);
            if (User != null)
            {
                ALTEVEXUser Person = User._UserClass;
                return "i:" + InnerID + "\ra:" + Person._HabboID + "\rn:" + Person._Username + "\rf:" + Person._Figure + "\rs:" + Person._Sex + "\rl:" + User.X + " " + User.Y + " " + User.Height.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\rc:" + Person._Mission + "\r";
            }
            ALTEVEXBot Bot = (ALTEVEXBot)_Bots[InnerID];
            return "i:" + InnerID + "\ra:-1\rn:" + Bot._Username + "\rf:" + Bot._Figure + "\rl:" + Bot.X + " " + Bot.Y + " " + Bot.Height + "\rc:" + Bot._Motto + "\r";
        }

        /// <summary>
        /// Puts a user who was let in on the door: it gets the room's heightmap, furniture, wall
        /// items and units, and the room sees it.
        /// </summary>
        internal void Join(ALTEVEXUser User)
        {
            RoomUserValues Values = new RoomUserValues(User);
            Values.X = Values.GoalX = _DoorX;
            Values.Y = Values.GoalY = _DoorY;
            Values.Height = _HeightMap[_DoorY, _DoorX];
            User._InnerRoomID = Interlocked.Increment(ref _LastInnerID);
            User._MyRoom = this;
            User.createMessage("@_" + _Heightmap);
            User.createMessage("@^" + _FurnitureManager.GetFurnitureString());
            User.createMessage("@m" + _PosterManager.ToString());
            if (_PosterManager.RoomDimmerID != 0) { User.createMessage(_PosterManager.RoomdimmerStatus()); }

            StringBuilder Units = new StringBuilder();
            StringBuilder Statuses = new StringBuilder();
            ArrayList InnerIDs = new ArrayList(((Hashtable)_Users.Clone()).Keys);
            InnerIDs.AddRange(_Bots.Keys);
            foreach (int InnerID in InnerIDs)
            {
                Units.Append(UnitString(InnerID));
                Statuses.Append(StatusLine(InnerID));
            }
            User.createMessage("@\\" + Units);
            User.createMessage("@b" + Statuses);

            _Users.Add(User._InnerRoomID, Values);
            _aStarInputMap[_DoorY, _DoorX] = -1;
            createMessage("@\\" + UnitString(User._InnerRoomID));
            RefreshUser(User._InnerRoomID);
        }

        /// <summary>Takes a user out of the room; the others are told and its statuses go.</summary>
        internal void Leave(int InnerID)
        {
            RoomUserValues User = GetInstanceUserValues(InnerID);
            if (User == null) { return; }
            User._UserClass._Status.Clear();
            _Users.Remove(InnerID);
            _aStarInputMap[User.Y, User.X] = _RealaStarInputMap[User.Y, User.X];
            User._UserClass._MyRoom = null;
            createMessage("@]" + InnerID);
        }

        /// <summary>The user is alerted, then walks to the door locked and leaves there.</summary>
        internal void KickUser(int InnerID, string Message)
        {
            RoomUserValues User = GetInstanceUserValues(InnerID);
            User._UserClass.createMessage("BK" + Moderation_Variables.ModKick + Message);
            User.WalkingLocked = true;
            User.GoalX = _DoorX;
            User.GoalY = _DoorY;
            if (User.X == _DoorX && User.Y == _DoorY) { Leave(InnerID); }
        }

        /// <summary>The owner, or a user with a `roomrights` row for this room.</summary>
        internal bool GotRights(int UserID)
        {
            return UserID == OwnerID || ServerEnvironment.MySQL.RunParameterQuery("SELECT `userid` FROM `roomrights` WHERE `roomid` = ? AND `userid` = ?", _RoomID, UserID).Length > 0;
        }

        /// <summary>
        /// The tiles that an item covered go back to the model; IncludeUnitMap frees them in the
        /// map with units too.
        /// </summary>
        internal void NullItemHeightmap(int X, int Y, int Rotation, int Length, int Width, bool IncludeUnitMap)
        {
            SetItemTiles(X, Y, Rotation, Length, Width, 0, 0, IncludeUnitMap);
        }

        /// <summary>An item covers Length tiles along x and Width along y, swapped at rotation 2 and 6.</summary>
        private void SetItemTiles(int X, int Y, int Rotation, int Length, int Width, int Pathfind, double Height, bool IncludeUnitMap)
        {
            if (Rotation == 2 || Rotation == 6)
            {
                int Swap = Length;
                Length = Width;
                Width = Swap;
            }
            for (int x = X; x < X + Length && x < _ModelMap.GetLength(1); x++)
            {
                for (int y = Y; y < Y + Width && y < _ModelMap.GetLength(0); y++)
                {
                    _PathfindValues[x, y] = Pathfind;
                    _RotationCord[x, y] = Rotation;
                    _ItemHeight[x, y] = Height;
                    _RealaStarInputMap[y, x] = Pathfind == -1 ? -1 : _ModelMap[y, x];
                    if (IncludeUnitMap) { _aStarInputMap[y, x] = _RealaStarInputMap[y, x]; }
                }
            }
        }

        private void WalkCycle()
        {
            while (true)
            {
                Thread.Sleep(100);
                try
                {
                    foreach (RoomUserValues User in ((Hashtable)_Users.Clone()).Values)
                    {
                        WalkUser(User);
                    }
                    foreach (ALTEVEXBot Bot in _Bots.Values)
                    {
                        WalkBot(Bot);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// One step towards the goal; a walk that ends on a seat sits, and a goal that can't be
        /// reached is given up (a locked walk then leaves the room).
        /// </summary>
        private void WalkUser(RoomUserValues User)
        {
            if (User.Walking) { return; }
            ALTEVEXUserStatus Status = User._UserClass._Status;
            if (User.X == User.GoalX && User.Y == User.GoalY)
            {
                if (_PathfindValues[User.X, User.Y] == 1 && !Status.Contains("sit")) { Status.Add("sit", _ItemHeight[User.X, User.Y].ToString(System.Globalization.CultureInfo.InvariantCulture)); }
                return;
            }
            int[] Next = Pathfinder.ReturnNextStep(User.X, User.Y, User.GoalX, User.GoalY, _aStarInputMap, _HeightMap);
            if (Next == null)
            {
                if (User.WalkingLocked) { Leave(User._UserClass._InnerRoomID); }
                User.GoalX = User.X;
                User.GoalY = User.Y;
                Status.Remove("mv");
                return;
            }
            _aStarInputMap[User.Y, User.X] = _RealaStarInputMap[User.Y, User.X];
            _aStarInputMap[Next[1], Next[0]] = -1;
            User.HeadDirection = User.BodyDirection = DirectionCalculations.workDirection(User.X, User.Y, Next[0], Next[1]);
            Status.RemoveNoRefresh("sit");
            Status.Add("mv", Next[0] + "," + Next[1] + "," + _HeightMap[Next[1], Next[0]]);
            User.X = Next[0];
            User.Y = Next[1];
            User.Height = _HeightMap[User.Y, User.X];
            User.PauseWalking();
        }

        /// <summary>An idle bot now and then takes one of its walk targets; else as WalkUser.</summary>
        private void WalkBot(ALTEVEXBot Bot)
        {
            if (Bot.Walking) { return; }
            if (Bot.GoalX == -1 || (Bot.X == Bot.GoalX && Bot.Y == Bot.GoalY))
            {
                string Cords = _Random.Next(0, 50) == 0 ? Bot.GetRandomWalkCords() : "";
                if (Cords == "") { return; }
                string[] Goal = Cords.Split(' ');
                Bot.GoalX = int.Parse(Goal[0]);
                Bot.GoalY = int.Parse(Goal[1]);
            }
            int[] Next = Pathfinder.ReturnNextStep(Bot.X, Bot.Y, Bot.GoalX, Bot.GoalY, _aStarInputMap, _HeightMap);
            if (Next == null)
            {
                Bot.GoalX = -1;
                Bot.PauseWalking();
                return;
            }
            _aStarInputMap[Bot.Y, Bot.X] = _RealaStarInputMap[Bot.Y, Bot.X];
            _aStarInputMap[Next[1], Next[0]] = -1;
            Bot._Direction = DirectionCalculations.workDirection(Bot.X, Bot.Y, Next[0], Next[1]);
            Bot._Status.Add("mv", Next[0] + "," + Next[1] + "," + _HeightMap[Next[1], Next[0]]);
            Bot.X = Next[0];
            Bot.Y = Next[1];
            Bot.Height = _HeightMap[Bot.Y, Bot.X];
            Bot.PauseWalking();
        }
    }
}
