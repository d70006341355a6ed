/*
 * Checks furniture and wall-item packets in rooms 12 and 13, comparing users with and without
 * rights in room 12. Each test sends client packets whose item IDs and values are encoded with
 * Num. It then checks three things: what other clients in the room receive, the server room's
 * in-memory pathfinding maps read through RoomManager, and the furniture, posters and roomdimmer
 * rows. State changes are checked in pairs: once for a user without rights, where nothing must
 * change, and once for bob, where the change must reach the room, memory and the database.
 */
using ALTEVEX.Managers;
using ALTEVEX.Room;
using Xunit;

namespace ALTEVEX.Tests
{
    /// <summary>Room 12 belongs to admin and bob has rights there; carl has none.</summary>
    public class ItemTests
    {
        public ItemTests()
        {
            TestServer.Start();
        }

        static string Num(int Value)
        {
            return TestClient.Num(Value);
        }

        [Fact]
        public void UsingAFloorItemTellsTheRoomAndStoresTheStateButNotForAPresent()
        {
            using (TestClient Client = TestClient.LogIn("carl"))
            {
                Client.Enter(12, 0);
                // "AJ" uses an item: item ID, then the new state as a string. Item 14 with state
                // "1" is broadcast as "AX" and stored in its status column.
                Client.Send("AJ", Num(14) + TestClient.Str("1"));
                Assert.Equal("AX14\x00021\x0002", Client.Expect("AX"));
                Assert.Equal("1", TestServer.Query("SELECT `status` FROM `furniture` WHERE `ID` = 14"));
                // Item 13 is the present in this room, so using it sends no "AX".
                Client.Send("AJ", Num(13) + TestClient.Str("1"));
                Assert.Null(Client.Expect("AX", 1000));
            }
        }

        [Fact]
        public void ClosingAGateBlocksItsTileOnlyForAUserWithRights()
        {
            using (TestClient Carl = TestClient.LogIn("carl"))
            using (TestClient Bob = TestClient.LogIn("bob"))
            {
                Carl.Enter(12, 0);
                Bob.Enter(12, 0);
                GenericRoomClass Room = RoomManager.GetInstance(12);
                // carl has no rights, so closing the gate is ignored and its tile at [4, 2] stays
                // walkable (0).
                Carl.Send("AJ", Num(12) + TestClient.Str("c"));
                Assert.Null(Carl.Expect("AX", 1000));
                Assert.Equal(0, Room._aStarInputMap[4, 2]);
                // bob's close is broadcast and blocks the tile (-1) both in memory and in the
                // pathfindvalue column.
                Bob.Send("AJ", Num(12) + TestClient.Str("c"));
                Assert.Equal("AX12\x0002c\x0002", Carl.Expect("AX"));
                Assert.Equal(-1, Room._aStarInputMap[4, 2]);
                Assert.Equal("-1", TestServer.Query("SELECT `pathfindvalue` FROM `furniture` WHERE `ID` = 12"));
                // Opening again restores the tile to 0.
                Bob.Send("AJ", Num(12) + TestClient.Str("o"));
                Assert.Equal("AX12\x0002o\x0002", Carl.Expect("AX"));
                Assert.Equal(0, Room._aStarInputMap[4, 2]);
            }
        }

        [Fact]
        public void PickingUpNeedsRightsAndFreesTheTilesAndTheRow()
        {
            using (TestClient Carl = TestClient.LogIn("carl"))
            using (TestClient Bob = TestClient.LogIn("bob"))
            {
                Carl.Enter(12, 0);
                Bob.Enter(12, 0);
                GenericRoomClass Room = RoomManager.GetInstance(12);
                // "AC" picks up: item ID, then a number that is 0 here for floor item 11 and 1
                // below for poster 37. carl's attempt is ignored and tile [1, 3] stays blocked.
                Carl.Send("AC", Num(11) + Num(0));
                Assert.Null(Carl.Expect("A^", 1000));
                Assert.Equal(-1, Room._RealaStarInputMap[1, 3]);
                Bob.Send("AC", Num(11) + Num(0));
                Assert.Equal("A^11", Carl.Expect("A^"));
                // After bob's pickup, both tiles item 11 covered, [1, 2] and [1, 3], read 0 in
                // _RealaStarInputMap.
                Assert.Equal(0, Room._RealaStarInputMap[1, 2]);
                Assert.Equal(0, Room._RealaStarInputMap[1, 3]);
                // The row's roomid becomes 0, and this is polled for rather than read once.
                Assert.True(TestServer.WaitFor(() => TestServer.Query("SELECT `roomid` FROM `furniture` WHERE `ID` = 11") == "0"));
                Bob.Send("AC", Num(37) + Num(1));
                // A wall item's removal is announced under "AT" rather than "A^".
                Assert.Equal("AT37", Carl.Expect("AT"));
                Assert.True(TestServer.WaitFor(() => TestServer.Query("SELECT `roomid` FROM `posters` WHERE `ID` = 37") == "0"));
            }
        }

        [Fact]
        public void SigningAWallItemIsStoredButNotForAPosterOrAPostIt()
        {
            using (TestClient Bob = TestClient.LogIn("bob"))
            {
                Bob.Enter(12, 0);
                // "AB" signs a wall item with a value. Items 33 and 34 are the poster and the
                // post-it, so neither produces an "AU". The first "AU" expected is therefore item
                // 32's.
                Bob.Send("AB", Num(33) + Num(9));
                Bob.Send("AB", Num(34) + Num(9));
                Bob.Send("AB", Num(32) + Num(5));
                Assert.Equal("AU32\twallsign\t\t:w=3 l=5 r\t5", Bob.Expect("AU"));
                // Signing an ID the room lacks (99) must not disturb the rows checked next.
                RoomManager.GetInstance(12)._PosterManager.SignPoster(99, 5);
                Assert.Equal("5", TestServer.Query("SELECT `custom` FROM `posters` WHERE `ID` = 32"));
                // Item 33 still holds 5, so its sign with 9 was not stored.
                Assert.Equal("5", TestServer.Query("SELECT `custom` FROM `posters` WHERE `ID` = 33"));
            }
        }

        [Fact]
        public void DimmerTogglesAndTakesAPresetOnlyWithRights()
        {
            using (TestClient Carl = TestClient.LogIn("carl"))
            using (TestClient Bob = TestClient.LogIn("bob"))
            {
                Carl.Enter(12, 0);
                Bob.Enter(12, 0);
                // "EW" toggles the room dimmer. carl lacks rights, so no "AU" follows.
                Carl.Send("EW", "");
                Assert.Null(Carl.Expect("AU", 1000));
                Bob.Send("EW", "");
                // The first payload field goes from 1 to 2 on toggle, and the On column holds the
                // same 2.
                Assert.Equal("AU35\troomdimmer\t\t:w=3 l=2 l\t2,1,0,#000000,255", Carl.Expect("AU"));
                Assert.Equal("2", TestServer.Query("SELECT `On` FROM `roomdimmer` WHERE `ItemID` = 35"));
                // "EV" sets a preset: preset number 2, then 1, then colour and alpha. These become
                // fields two to five of the payload, 2,2,1,#FF0000,200, and are stored in the
                // Preset2 columns.
                Bob.Send("EV", Num(2) + Num(1) + TestClient.Str("#FF0000") + Num(200));
                Assert.Equal("AU35\troomdimmer\t\t:w=3 l=2 l\t2,2,1,#FF0000,200", Carl.Expect("AU"));
                Assert.Equal("#FF0000", TestServer.Query("SELECT `Preset2Hex` FROM `roomdimmer` WHERE `ItemID` = 35 AND `Preset` = 2 AND `Preset2Alpha` = 200"));
                Bob.Send("EW", "");
                // Toggling again sets only the first field back to 1, keeping the preset just set.
                Assert.Equal("AU35\troomdimmer\t\t:w=3 l=2 l\t1,2,1,#FF0000,200", Carl.Expect("AU"));
            }
        }

        [Fact]
        public void DiscoChangesColoursUntilStopped()
        {
            using (TestClient Bob = TestClient.LogIn("bob"))
            {
                Bob.Enter(13, 0);
                // In room 13, "EU" with 30 starts the disco: the dimmer item 36 is sent with some
                // six-digit colour and a number in place of alpha.
                Bob.Send("EU", Num(30));
                Assert.Matches("^AU36\troomdimmer\t\t:w=3 l=2 l\t2,1,1,#[0-9A-F]{6},\\d+$", Bob.Expect("AU"));
                // "EU" with 0 stops it with a fixed state, after which no state starting with 2
                // may follow within 2500 ms.
                Bob.Send("EU", Num(0));
                Assert.NotNull(Bob.Expect("AU36\troomdimmer\t\t:w=3 l=2 l\t1,1,1,#000000,77"));
                Assert.Null(Bob.Expect("AU36\troomdimmer\t\t:w=3 l=2 l\t2,", 2500));
            }
        }
    }
}
