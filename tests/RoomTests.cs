/*
 * Checks room listing and entry: recommended rooms, user counts and limits, what a client receives
 * on entering, and the refusals for full, closed and password rooms. Clients either use
 * TestClient.Enter or send the raw "@B" entry packet, which carries room ID and two more encoded
 * numbers. Replies are read in order, and Expect("") is used to take the next packet whatever its
 * header, so those tests pin down the send order. Server-side room and user state is read from
 * RoomManager and ALTEVEXUserManager to confirm what the packets show.
 */
using System.Collections.Generic;
using ALTEVEX.Managers;
using Xunit;

namespace ALTEVEX.Tests
{
    public class RoomTests
    {
        public RoomTests()
        {
            TestServer.Start();
        }

        static string Num(int Value)
        {
            return TestClient.Num(Value);
        }

        /// <summary>Reads a recommended rooms reply into room ID and owner field.</summary>
        static Dictionary<int, string> ReadRecommended(string Reply)
        {
            Dictionary<int, string> Rooms = new Dictionary<int, string>();
            // The reply is a two-letter header, a VL64 room count, and then one entry per room.
            // Re-encoding a decoded value with Num gives its width, which is how each VL64 is
            // skipped.
            string Body = Reply.Substring(2);
            int Count = ServerEnvironment.Encoding.decodeVL64(Body);
            Body = Body.Substring(Num(Count).Length);
            for (int i = 0; i < Count; i++)
            {
                int ID = ServerEnvironment.Encoding.decodeVL64(Body);
                // After the ID, an entry holds four fields ended by character 2. Splitting into at
                // most four parts puts the owner in Fields[1] and leaves the last field plus the
                // rest of the body in Fields[3].
                string[] Fields = Body.Substring(Num(ID).Length).Split(new char[] { '\x0002' }, 4);
                Rooms.Add(ID, Fields[1]);
                // Skips past the last field's terminator, so the next entry starts at its ID.
                Body = Fields[3].Substring(Fields[3].IndexOf('\x0002') + 1);
            }
            return Rooms;
        }

        [Fact]
        public void RecommendedRoomsAreThreeDifferentNeverPublicWithOwnerOnlyWhereAllowed()
        {
            using (TestClient Loader = TestClient.LogIn("hank"))
            using (TestClient Admin = TestClient.LogIn("admin"))
            using (TestClient Client = TestClient.LogIn("bob"))
            {
                // Entering these rooms, and room 5 part 1, makes them candidates for
                // recommendation.
                foreach (int RoomID in new int[] { 1, 8, 9, 12, 13 })
                {
                    Loader.Enter(RoomID, 0);
                }
                Loader.Enter(5, 1);
                // Repeats 20 times so that varying selections are all checked: one to three rooms,
                // never of type 1, with bob seeing an owner only for room 1 and admin seeing one
                // for every room.
                for (int i = 0; i < 20; i++)
                {
                    Client.Send("@L", "");
                    Dictionary<int, string> Rooms = ReadRecommended(Client.Expect("E_"));
                    Assert.InRange(Rooms.Count, 1, 3);
                    foreach (KeyValuePair<int, string> Room in Rooms)
                    {
                        Assert.NotEqual(1, RoomManager.GetInstance(Room.Key)._RoomType);
                        Assert.Equal(Room.Key == 1 ? "admin" : "-", Room.Value);
                    }
                    Admin.Send("@L", "");
                    foreach (KeyValuePair<int, string> Room in ReadRecommended(Admin.Expect("E_")))
                    {
                        Assert.NotEqual("-", Room.Value);
                    }
                }
            }
        }

        [Fact]
        public void UserCountOfAnInactiveRoomIsItsActiveSiblingsAndLimitComesFromTheRow()
        {
            using (TestClient Client = TestClient.LogIn("hank"))
            {
                // "@M" asks a room's count and limit. Room 11, with nobody in it, reports 0 users
                // and a limit of 15.
                Client.Send("@M", Num(11));
                Assert.Equal("C_" + Num(0) + Num(15), Client.Expect("C_"));
                Client.Enter(10, 0);
                Client.Send("@M", Num(11));
                // After hank enters room 10, room 11 reports that 1 user as its count but keeps
                // its own limit of 15, while room 10's limit is 20.
                Assert.Equal("C_" + Num(1) + Num(15), Client.Expect("C_"));
                Client.Send("@M", Num(10));
                Assert.Equal("C_" + Num(1) + Num(20), Client.Expect("C_"));
            }
        }

        [Fact]
        public void OpenRoomLetsTheUserInOnTheDoorWithTheRoomsContents()
        {
            using (TestClient Watcher = TestClient.LogIn("bob"))
            using (TestClient Client = TestClient.LogIn("carl"))
            {
                Watcher.Enter(1, 0);
                Client.Send("@B", Num(1) + Num(0) + Num(0));
                // For an open private room the packets come in this order: "@S", the room path,
                // the model and room ID, wallpaper, floor, the height map, then the floor items.
                Assert.Equal("@S", Client.Expect(""));
                Assert.Equal("Bf/client/private/1/id", Client.Expect(""));
                Assert.Equal("AEmodel_a 1", Client.Expect(""));
                Assert.Equal("@nwallpaper/201", Client.Expect(""));
                Assert.Equal("@nfloor/110", Client.Expect(""));
                Assert.Equal("@_xxxxxx\rx00002\r000000\rx00000\rx00000\r", Client.Expect(""));
                Assert.Equal("@^" + Num(1) + "10\x0002chair\x0002" + Num(3) + Num(3) + Num(1) + Num(1) + Num(4) + "1.5\x00020,0,0\x0002\x0002H\x0002", Client.Expect(""));
                string Posters = Client.Expect("@m");
                Assert.Contains("30\troomdimmer\t\t:w=3 l=2 l\t1,1,0,#000000,255\r", Posters);
                Assert.Contains("31\tposter\t\t:w=3 l=4 r\t5\r", Posters);
                Assert.NotNull(Client.Expect("EmK"));
                Assert.Contains("n:bob\r", Client.Expect("@\\"));
                int Inner = ALTEVEXUserManager.GetInstance(3)._InnerRoomID;
                // The watcher sees carl join at "l:0 2 0" and then receives his status at the same
                // position.
                Assert.Equal("@\\i:" + Inner + "\ra:3\rn:carl\rf:hd-200-3\rs:M\rl:0 2 0\rc:\r", Watcher.Expect("@\\i:" + Inner));
                Assert.Equal("@b" + Inner + " 0,2,0,0,0/\r", Watcher.Expect("@b" + Inner));
            }
        }

        [Fact]
        public void PublicRoomSendsItsModelAndPart()
        {
            using (TestClient Client = TestClient.LogIn("hank"))
            {
                // Entering public room 5 with 2 in the middle field makes the path use the model
                // name and 2 instead of the private room path.
                Client.Send("@B", Num(5) + Num(2) + Num(1));
                Assert.Equal("Bf/client/public/model_a/2", Client.Expect("Bf"));
                Assert.Equal("AEmodel_a 5", Client.Expect(""));
                Assert.NotNull(Client.Expect("@_"));
            }
        }

        [Fact]
        public void FullRoomRefusesUnlessTheLevelOverridesTheLimit()
        {
            using (TestClient First = TestClient.LogIn("hank"))
            using (TestClient Client = TestClient.LogIn("bob"))
            using (TestClient Admin = TestClient.LogIn("admin"))
            {
                First.Enter(4, 0);
                Client.Send("@B", Num(4) + Num(0) + Num(0));
                // Room 4 is full with one user, so bob gets "@R", then the ROOM_FULL alert, and
                // never the height map. admin's level lets a second user in.
                Assert.Equal("@R", Client.Expect(""));
                Assert.Equal("BK" + Variables.Error_Messages.ROOM_FULL, Client.Expect(""));
                Assert.Null(Client.Expect("@_", 1000));
                Assert.NotNull(Admin.Enter(4, 0));
                Assert.Equal(2, RoomManager.GetInstance(4).UserCount);
            }
        }

        [Fact]
        public void ClosedAndPasswordRoomsRefuseUnlessTheUserMayEnterLockedRooms()
        {
            using (TestClient Client = TestClient.LogIn("bob"))
            using (TestClient Admin = TestClient.LogIn("admin"))
            {
                foreach (int RoomID in new int[] { 2, 3 })
                {
                    // Clears packets left over from the previous iteration, so the "@S" and "@_"
                    // checked below belong to this entry.
                    Admin.Drain();
                    Client.Send("@B", Num(RoomID) + Num(0) + Num(0));
                    Assert.Equal("BKCant Enter closed rooms yet", Client.Expect(""));
                    Assert.Null(Client.Expect("@_", 500));
                    Admin.Send("@B", Num(RoomID) + Num(0) + Num(0));
                    Assert.NotNull(Admin.Expect("@S"));
                    Assert.NotNull(Admin.Expect("@_"));
                }
            }
        }

        [Fact]
        public void EnteringTheSiblingPartSkipsTheOpeningPacket()
        {
            using (TestClient Client = TestClient.LogIn("hank"))
            {
                Client.Enter(5, 1);
                // Moving from room 5 part 1 to room 6 part 1 sends "@b" and then the path, with no
                // "@S". Entering private room 8 afterwards gets "@S" again.
                Client.Send("@B", Num(6) + Num(0) + Num(1));
                Client.Expect("@b");
                Assert.Equal("Bf/client/public/model_a/0", Client.Expect(""));
                Client.Drain();
                Client.Send("@B", Num(8) + Num(0) + Num(0));
                Client.Expect("@b");
                Assert.Equal("@S", Client.Expect(""));
            }
        }

        [Fact]
        public void EnteringAnotherRoomLeavesTheOldOneAndTheOthersAreTold()
        {
            using (TestClient Watcher = TestClient.LogIn("gina"))
            using (TestClient Client = TestClient.LogIn("frank"))
            {
                Watcher.Enter(8, 0);
                Client.Enter(8, 0);
                int Inner = ALTEVEXUserManager.GetInstance(6)._InnerRoomID;
                Client.Enter(9, 0);
                // Entering room 9 tells the watcher in room 8 that the old in-room ID left, under
                // "@]", and the server moves user 6 to room 9.
                Assert.Equal("@]" + Inner, Watcher.Expect("@]"));
                Assert.Same(RoomManager.GetInstance(9), ALTEVEXUserManager.GetInstance(6)._MyRoom);
            }
        }
    }
}
