/*
 * Keeps one game client's connection. DataReceived gathers bytes in _Received, cuts them into
 * packets and passes each header and body to HandlePacket, whose cases pull their arguments from
 * _Body with ReadNumber and ReadString in the order the client wrote them. Replies go back through
 * createMessage, each ended by char 1. Log-in (CL) fills the user fields and registers the object
 * in ALTEVEXUserManager.activeUserClasses; until then _HabboID is 0 and every other header is
 * ignored. DropConnection undoes the registrations and, when asked, throws
 * DropConnectionException, which HandlePacket passes on and DataReceived catches to stop reading.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using ALTEVEX.Debug;
using ALTEVEX.Exceptions;
using ALTEVEX.Managers;
using ALTEVEX.Room;

namespace ALTEVEX.UserClasses
{
    /// <summary>
    /// One game client's connection: reads its packets ([3 char B64 length][2 char B64 header]
    /// [body]) and answers them, and after log-in holds the user's values.
    /// </summary>
    class ALTEVEXUser
    {
        /// <summary>Packets handled since the console title was last updated.</summary>
        internal static int CycleValue = 0;

        internal Socket _MySocket;
        internal int _MySocketID;
        internal DateTime _TimeLastPacket;
        byte[] _DataBuffer = new byte[1024];
        string _Received = "";
        string _Body = "";

        internal int _HabboID = 0;
        internal string _Username = "";
        internal string _Figure;
        internal string _Sex;
        internal string _Mission;
        internal string _SwimFigure;
        internal int _GameTickets;
        internal int _Level = 0;
        internal ArrayList _Rights = new ArrayList();
        internal ALTEVEXUserStatus _Status;

        internal GenericRoomClass _MyRoom;
        internal int _InnerRoomID;
        /// <summary>True while entering a room from its sibling part.</summary>
        internal bool PartTraveling = false;

        public ALTEVEXUser(Socket MySocket, int SocketID)
        {
            _MySocket = MySocket;
            _MySocketID = SocketID;
            _TimeLastPacket = DateTime.Now;
            // Registered before the ban check, so a drop right here removes this entry again like
            // any later drop.
            ALTEVEXUserManager.activeSockets[SocketID] = this;
            try
            {
                // The IP ban check uses only the host part of the remote endpoint, the text before
                // its first colon.
                if (ServerEnvironment.Access.GetIsIPBanned(_MySocket.RemoteEndPoint.ToString().Split(':')[0]))
                {
                    DropConnection(false);
                    return;
                }
                // The first message a connection gets, sent before any packet is read.
                createMessage("@@");
                // Starts the receive loop: each DataReceived call starts the next BeginReceive
                // into the same 1024-byte buffer.
                _MySocket.BeginReceive(_DataBuffer, 0, _DataBuffer.Length, SocketFlags.None, new AsyncCallback(DataReceived), null);
            }
            catch (Exception e)
            {
                Log.Error(e);
                DropConnection(false);
            }
        }

        internal void createMessage(string Data)
        {
            try
            {
                // Each message is ended by char 1. Send failures are ignored here; DataReceived
                // drops the connection when a receive fails or returns zero bytes.
                _MySocket.Send(System.Text.Encoding.Default.GetBytes(Data + (char)1));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the socket, leaves the room and forgets the user; with ThrowException it then
        /// throws DropConnectionException so that the handler that called it stops.
        /// </summary>
        internal void DropConnection(bool ThrowException)
        {
            try { _MySocket.Close(); }
            catch { }
            // Leaving tells the room's other users. An error there is logged, so the
            // deregistrations below still run.
            try { if (_MyRoom != null) { _MyRoom.Leave(_InnerRoomID); } }
            catch (Exception e) { Log.Error(e); }
            ALTEVEXUserManager.activeSockets.Remove(_MySocketID);
            // Removed only when the entry for _HabboID is this object, so a connection that never
            // logged in (ID 0), or one whose ID now maps to another session, removes nothing.
            if (ALTEVEXUserManager.activeUserClasses[_HabboID] == this) { ALTEVEXUserManager.activeUserClasses.Remove(_HabboID); }
            SocketManager.activeSockets.Remove(_MySocketID);
            // Thrown last, after all cleanup, so the calling handler stops without leaving the
            // user registered.
            if (ThrowException) { throw new DropConnectionException(); }
        }

        internal void RefreshMyStatus()
        {
            _MyRoom.RefreshUser(_InnerRoomID);
        }

        private void DataReceived(IAsyncResult Result)
        {
            try
            {
                int Bytes = _MySocket.EndReceive(Result);
                // Zero bytes means the client closed the connection.
                if (Bytes == 0)
                {
                    DropConnection(false);
                    return;
                }
                // Bytes are appended, so a packet split over several receives is completed by
                // later ones.
                _Received += System.Text.Encoding.Default.GetString(_DataBuffer, 0, Bytes);
                // Five chars is the shortest packet: three length chars and a two-char header.
                while (_Received.Length >= 5)
                {
                    // The length covers header and body. Example: "@@D" decodes to (0*64+0)*64+4 =
                    // 4, so the packet is the next four chars, a two-char header and a two-char
                    // body.
                    int Length = ServerEnvironment.Encoding.decodeB64(_Received.Substring(0, 3));
                    // An incomplete packet stays in _Received until a later receive completes it.
                    if (_Received.Length < 3 + Length) { break; }
                    string Packet = _Received.Substring(3, Length);
                    _Received = _Received.Substring(3 + Length);
                    HandlePacket(Packet.Substring(0, 2), Packet.Substring(2));
                }
                // Not reached after a DropConnectionException or any other error, so reading ends
                // for this socket.
                _MySocket.BeginReceive(_DataBuffer, 0, _DataBuffer.Length, SocketFlags.None, new AsyncCallback(DataReceived), null);
            }
            catch (DropConnectionException)
            {
            }
            catch (Exception)
            {
                // Any other error, a malformed length among them, drops the connection.
                DropConnection(false);
            }
        }

        private int ReadNumber()
        {
            // Only as many chars are removed as encoding the value takes, which matches the count
            // in its first char. Example: 5 is "QA": 'Q' (81) gives count (81>>3)&7 = 2 and low
            // bits 1, and 'A' adds 1<<2, making 5.
            int Value = ServerEnvironment.Encoding.decodeVL64(_Body);
            _Body = _Body.Substring(ServerEnvironment.Encoding.encodeVL64(Value).Length);
            return Value;
        }

        private string ReadString()
        {
            // Strings carry a two-char B64 length; "@C" gives 3, so the next three chars are the
            // string.
            int Length = ServerEnvironment.Encoding.decodeB64(_Body.Substring(0, 2));
            string Value = _Body.Substring(2, Length);
            _Body = _Body.Substring(2 + Length);
            return Value;
        }

        /// <summary>
        /// One case a client message; the README lists them. Before log-in only the log-in is read.
        /// </summary>
        private void HandlePacket(string Header, string Body)
        {
            // Counted for every packet, even those ignored before log-in.
            CycleValue++;
            _TimeLastPacket = DateTime.Now;
            // ReadNumber and ReadString consume this field, so each case must read its arguments
            // in the client's order.
            _Body = Body;
            // Before log-in _HabboID is 0, and every header but CL is dropped.
            if (_HabboID == 0 && Header != "CL") { return; }
            try
            {
                switch (Header)
                {
                    case "CL": // log in with a ticket
                        {
                            // The query itself excludes an empty ticket, so an empty ticket finds
                            // no row.
                            string[][] Rows = ServerEnvironment.MySQL.RunParameterQuery("SELECT `ID`, `username`, `figure`, `sex`, `Mission`, `level`, `swimfigure`, `gametickets` FROM `users` WHERE `ticket` = ? AND `ticket` <> ''", ReadString());
                            // A second CL on a logged-in connection does nothing.
                            if (Rows.Length == 0 || _HabboID != 0) { return; }
                            // Set before the ban check, which is given this object. A banned user
                            // gets "@c" and DropConnection(true) throws, so the lines below never
                            // run for it.
                            _HabboID = int.Parse(Rows[0][0]);
                            if (ServerEnvironment.Access.GetUserIsBanned(this))
                            {
                                createMessage("@c");
                                DropConnection(true);
                            }
                            _Username = Rows[0][1];
                            _Figure = Rows[0][2];
                            _Sex = Rows[0][3];
                            _Mission = Rows[0][4];
                            _Level = int.Parse(Rows[0][5]);
                            _SwimFigure = Rows[0][6];
                            _GameTickets = int.Parse(Rows[0][7]);
                            // Every fuse right whose level is at or below the user's.
                            foreach (string[] Right in ServerEnvironment.MySQL.RunParameterQuery("SELECT `fuseright` FROM `fuserights` WHERE `level` <= ?", _Level))
                            {
                                _Rights.Add(Right[0]);
                            }
                            // An earlier session for the same ID is dropped first; its
                            // DropConnection removes its activeUserClasses entry before this one
                            // is added.
                            if (ServerEnvironment.Access.GetIsUserLoggedIn(_HabboID)) { ALTEVEXUserManager.GetInstance(_HabboID).DropConnection(false); }
                            ALTEVEXUserManager.activeUserClasses.Add(_HabboID, this);
                            _Status = new ALTEVEXUserStatus(_HabboID);
                            // Fields are separated by char 2; the game tickets go last as VL64.
                            createMessage("@E" + _HabboID + "\x0002" + _Username + "\x0002" + _Figure + "\x0002" + _Sex + "\x0002" + _Mission + "\x0002Hch=" + _SwimFigure + "\x0002H" + ServerEnvironment.Encoding.encodeVL64(_GameTickets));
                            break;
                        }
                    case "@L": // recommended rooms
                        createMessage("E_" + RoomManager.buildRecomendedRooms(_Level));
                        break;
                    case "@M": // a room's users and limit
                        {
                            int RoomID = ReadNumber();
                            createMessage("C_" + ServerEnvironment.Encoding.encodeVL64(RoomManager.GetCurrentUserAmmount(RoomID)) + ServerEnvironment.Encoding.encodeVL64(RoomManager.GetMaxUserAmmount(RoomID)));
                            break;
                        }
                    case "@B": // enter a room
                        {
                            // Three VL64 numbers, read in this order.
                            int RoomID = ReadNumber();
                            int RoomPart = ReadNumber();
                            int RoomType = ReadNumber();
                            if (_MyRoom != null)
                            {
                                // PartTraveling is true only during the GetRoomInterests call
                                // below, and only when the new room is the current room's sibling.
                                PartTraveling = _MyRoom._SiblingID == RoomID;
                                _MyRoom.Leave(_InnerRoomID);
                            }
                            string Reply = RoomManager.GetRoomInterests(RoomID, RoomPart, RoomType, _Level, this);
                            PartTraveling = false;
                            // An empty reply sends nothing; a reply beginning "@R" or "BK" is
                            // sent, but the user does not join.
                            if (Reply == "") { return; }
                            createMessage(Reply);
                            if (Reply.StartsWith("@R") || Reply.StartsWith("BK")) { return; }
                            RoomManager.GetInstance(RoomID).Join(this);
                            break;
                        }
                    case "AK": // walk to x,y
                        {
                            RoomUserValues Me = _MyRoom.GetInstanceUserValues(_InnerRoomID);
                            // A locked walk, as a kick sets, keeps its door goal, and clicks are
                            // ignored.
                            if (Me.WalkingLocked) { return; }
                            Me.GoalX = ReadNumber();
                            Me.GoalY = ReadNumber();
                            // True exactly when the goal is the door tile.
                            Me.ClickedDoor = Me.GoalX == _MyRoom._DoorX && Me.GoalY == _MyRoom._DoorY;
                            break;
                        }
                    case "@t": // say
                        Chat("say", "@X", ReadString());
                        break;
                    case "@w": // shout
                        Chat("shout", "@Z", ReadString());
                        break;
                    case "@x": // whisper: the target's name, a space, the message
                        Chat("whisper", "@Y", ReadString());
                        break;
                    case "A^": // wave
                        _Status.Wave();
                        break;
                    case "AP": // carry a drink
                        _Status.Drink(ReadNumber());
                        break;
                    case "AJ": // use a floor item
                        // C# evaluates arguments left to right, so the item ID is read before the
                        // string.
                        _MyRoom._FurnitureManager.Sign(ReadNumber(), ReadString(), _HabboID);
                        break;
                    case "AC": // pick up an item: its ID, then 1 for a wall item, 0 for a floor item
                        {
                            int ItemID = ReadNumber();
                            // Both numbers are read before the rights check; a user without rights
                            // changes nothing.
                            bool Wall = ReadNumber() == 1;
                            if (!_MyRoom.GotRights(_HabboID)) { return; }
                            if (Wall) { _MyRoom._PosterManager.RemovePoster(ItemID); }
                            else { _MyRoom._FurnitureManager.Pickup(ItemID); }
                            // The table is picked by the wall flag; the row stays but gets room 0.
                            ServerEnvironment.MySQL.RunParameterQuery("UPDATE `" + (Wall ? "posters" : "furniture") + "` SET `roomid` = 0 WHERE `ID` = ?", ItemID);
                            break;
                        }
                    case "AB": // sign a wall item
                        if (!_MyRoom.GotRights(_HabboID)) { return; }
                        // The item ID is read first, then the value, by left-to-right argument
                        // order.
                        _MyRoom._PosterManager.SignPoster(ReadNumber(), ReadNumber());
                        break;
                    case "EW": // dimmer on or off
                        if (!_MyRoom.GotRights(_HabboID)) { return; }
                        _MyRoom._PosterManager.TurnOffRoomDimmer();
                        break;
                    case "EV": // dimmer preset: preset, background, colour, alpha
                        {
                            // Without a dimmer in the room (ID 0), the preset is ignored.
                            if (!_MyRoom.GotRights(_HabboID) || _MyRoom._PosterManager.RoomDimmerID == 0) { return; }
                            int Preset = ReadNumber();
                            int Background = ReadNumber();
                            string Hex = ReadString();
                            int Alpha = ReadNumber();
                            // The on/off state is kept: it is the first comma field of the
                            // dimmer's Custom text.
                            int On = int.Parse(((Room.Items.Poster)_MyRoom._PosterManager.Posters[_MyRoom._PosterManager.RoomDimmerID]).Custom.Split(',')[0]);
                            // Column names are built from Preset; e.g. preset 2 writes Preset2BG,
                            // Preset2Hex and Preset2Alpha and sets Preset to 2.
                            ServerEnvironment.MySQL.RunParameterQuery("UPDATE `roomdimmer` SET `Preset` = ?, `Preset" + Preset + "BG` = ?, `Preset" + Preset + "Hex` = ?, `Preset" + Preset + "Alpha` = ? WHERE `ItemID` = ?", Preset, Background, Hex, Alpha, _MyRoom._PosterManager.RoomDimmerID);
                            _MyRoom._PosterManager.UpdateDimmer(On, Preset, Background, Hex, Alpha);
                            break;
                        }
                    case "EU": // disco for N seconds; 0 stops it
                        {
                            if (!_MyRoom.GotRights(_HabboID)) { return; }
                            int Seconds = ReadNumber();
                            // 0 stops the disco; any other value runs it for that many seconds.
                            if (Seconds == 0) { _MyRoom._PosterManager.StopDisco(); }
                            else { _MyRoom._PosterManager.DiscoDimmer(Seconds); }
                            break;
                        }
                }
            }
            catch (DropConnectionException)
            {
                // Passed on so DataReceived stops reading; other errors are logged and the
                // connection stays.
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Says, shouts or whispers Text to the room and logs it; a moderator's command is run
        /// instead.
        /// </summary>
        private void Chat(string Type, string Header, string Text)
        {
            // A text starting with ':' is spoken normally unless ModerationCommand takes it.
            if (Text.StartsWith(":") && ModerationCommand(Text)) { return; }
            int TargetID = -1;
            if (Type == "whisper")
            {
                // The target name ends at the first space; a whisper without a space sends empty
                // text.
                string[] Parts = Text.Split(new char[] { ' ' }, 2);
                Text = Parts.Length > 1 ? Parts[1] : "";
                TargetID = ServerEnvironment.Access.GetUserID(Parts[0]);
            }
            // The packet is the header, the speaker's inner room ID as VL64, the text, then char
            // 2.
            string Packet = Header + ServerEnvironment.Encoding.encodeVL64(_InnerRoomID) + Text + (char)2;
            if (Type != "whisper")
            {
                _MyRoom.createMessage(Packet);
            }
            else
            {
                ALTEVEXUser Target = ServerEnvironment.Access.GetIsUserLoggedIn(TargetID) ? ALTEVEXUserManager.GetInstance(TargetID) : null;
                // The target gets it only when in the same room; the sender always gets its own
                // copy.
                if (Target != null && Target._MyRoom == _MyRoom) { Target.createMessage(Packet); }
                createMessage(Packet);
            }
            // For whispers, the text is logged with the target name already cut off.
            ChatlogManager.AddToLog(_Username, Type, Text, _MyRoom._RoomID);
        }

        /// <summary>
        /// ":kick name reason", ":ban name hours reason" and ":alert name message", each for a
        /// user with its fuse right. Returns false where Text is no command of this user's.
        /// </summary>
        private bool ModerationCommand(string Text)
        {
            // A ban is split into four parts so its reason keeps its spaces; the others are split
            // into three, the last holding the rest.
            string[] Parts = Text.Split(new char[] { ' ' }, Text.StartsWith(":ban ") ? 4 : 3);
            // The right is named from the command: ":kick" needs "fuse_kick". With too few parts
            // or no right this returns false, and the text is spoken.
            if (Parts.Length < 3 || !ServerEnvironment.Access.GetHasFuseRight(this, "fuse_" + Parts[0].Substring(1))) { return false; }
            string Name = Parts[1];
            switch (Parts[0])
            {
                case ":kick":
                    {
                        int TargetID = ServerEnvironment.Access.GetUserID(Name);
                        ALTEVEXUser Target = ServerEnvironment.Access.GetIsUserLoggedIn(TargetID) ? ALTEVEXUserManager.GetInstance(TargetID) : null;
                        // Returns true even when the target is offline or in no room, so the
                        // command is still not spoken.
                        if (Target == null || Target._MyRoom == null) { return true; }
                        Target._MyRoom.KickUser(Target._InnerRoomID, Parts[2]);
                        ModerationManager.AddTask(_HabboID, Name, "kick", ServerEnvironment.MySQL.MySQLProof(Parts[2]));
                        return true;
                    }
                case ":ban":
                    {
                        // Parts[2] is the hours and Parts[3] the reason; a failed ban records no
                        // moderation task.
                        if (Parts.Length < 4 || !ServerEnvironment.Access.BanUser(Name, Parts[3], int.Parse(Parts[2]))) { return true; }
                        ModerationManager.AddTask(_HabboID, Name, "ban", ServerEnvironment.MySQL.MySQLProof(Parts[2] + " hours: " + Parts[3]));
                        return true;
                    }
                case ":alert":
                    {
                        if (!ServerEnvironment.Access.SendToUser("BK" + Parts[2], Name)) { return true; }
                        ModerationManager.AddTask(_HabboID, Name, "alert", ServerEnvironment.MySQL.MySQLProof(Parts[2]));
                        return true;
                    }
            }
            // A command whose fuse right the user holds but which has no case here is spoken as
            // chat.
            return false;
        }
    }
}
