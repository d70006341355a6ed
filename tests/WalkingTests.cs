/*
 * Checks walking, room status updates and pathfinding. Most tests log a user in over the wire,
 * enter a room and send walk or action packets. They then match the status lines sent back: "@b",
 * the user's in-room ID, then "x,y,z,head,body" followed by slash-separated actions such as mv,
 * sit, wave or drink. The last three tests call the A* and direction helpers directly on small
 * grids.
 */
using ALTEVEX.Managers;
using ALTEVEX.Room.Walking;
using ALTEVEX.Room.Walking.Pathfinding;
using Xunit;

namespace ALTEVEX.Tests
{
    public class WalkingTests
    {
        /// <summary>
        /// Forces TestServer's static setup before each test.
        /// </summary>
        public WalkingTests()
        {
            TestServer.Start();
        }

        /// <summary>
        /// VL64-encodes numbers for packet bodies.
        /// </summary>
        static string Num(int Value)
        {
            return TestClient.Num(Value);
        }

        [Fact]
        public void UserStepsAroundTheWallOneTileAtATimeAndStaysForAnUnreachableTile()
        {
            using (TestClient Client = TestClient.LogIn("dave"))
            {
                Client.Enter(9, 0);
                string Me = "@b" + ALTEVEXUserManager.GetInstance(10)._InnerRoomID + " ";
                // AK carries the target x and y. Each status line shows the current tile and the
                // next mv step. From 0,2 to 1,3 is +1,+1, direction 3, and from 2,4 to 3,3 is
                // +1,-1, direction 1, matching the direction test below.
                Client.Send("AK", Num(3) + Num(3));
                Assert.NotNull(Client.Expect(Me + "0,2,0,3,3/mv 1,3,0/\r"));
                Assert.NotNull(Client.Expect(Me + "1,3,0,3,3/mv 2,4,0/\r"));
                Assert.NotNull(Client.Expect(Me + "2,4,0,1,1/mv 3,3,0/\r"));
                Assert.NotNull(Client.Expect(Me + "3,3,0,1,1/\r"));
                // Clears stray packets so the null check below sees only what follows the second
                // walk.
                Client.Drain();
                Client.Send("AK", Num(2) + Num(2));
                // 2,2 can't be reached, so no status arrives within a second and the stored X
                // stays 3.
                Assert.Null(Client.Expect(Me, 1000));
                Assert.Equal(3, RoomManager.GetInstance(9).GetInstanceUserValues(ALTEVEXUserManager.GetInstance(10)._InnerRoomID).X);
            }
        }

        [Fact]
        public void WalkingToTheDoorLeavesTheRoom()
        {
            using (TestClient Watcher = TestClient.LogIn("gina"))
            using (TestClient Client = TestClient.LogIn("frank"))
            {
                // Enter returns the watcher's own status line; its text up to the first space is
                // "@b" plus its ID.
                string WatcherLine = Watcher.Enter(8, 0);
                Watcher.Send("AK", Num(4) + Num(4));
                Assert.NotNull(Watcher.Expect(WatcherLine.Substring(0, WatcherLine.IndexOf(' ')) + " 4,4,0,"));
                Client.Enter(8, 0);
                int Inner = ALTEVEXUserManager.GetInstance(6)._InnerRoomID;
                Client.Send("AK", Num(2) + Num(2));
                Assert.NotNull(Client.Expect("@b" + Inner + " 2,2,0,"));
                // Walking back to 0,2, where the other tests' users stand after entering, sends
                // the watcher "@]" with the leaver's in-room ID and clears the user's room.
                Client.Send("AK", Num(0) + Num(2));
                Assert.Equal("@]" + Inner, Watcher.Expect("@]"));
                Assert.Null(ALTEVEXUserManager.GetInstance(6)._MyRoom);
            }
        }

        [Fact]
        public void WalkEndingOnASeatSitsAtItsHeightTurnedItsWay()
        {
            using (TestClient Client = TestClient.LogIn("eve"))
            {
                Client.Enter(1, 0);
                string Me = "@b" + ALTEVEXUserManager.GetInstance(5)._InnerRoomID + " ";
                Client.Send("AK", Num(3) + Num(3));
                // Ending on the seat at 3,3 gives direction 4 and a sit action at height 1.5
                // instead of a plain stand.
                Assert.NotNull(Client.Expect(Me + "3,3,0,4,4/sit 1.5/\r"));
            }
        }

        [Fact]
        public void WaveShowsForASecondAndDrinkAlternatesThenGoes()
        {
            using (TestClient Client = TestClient.LogIn("hank"))
            {
                // Dropping "@b" and cutting at the first space leaves the in-room ID; the user
                // stands at 0,2 facing 0.
                string Me = "@b" + Client.Enter(12, 0).Substring(2).Split(' ')[0] + " 0,2,0,0,0/";
                // A^ waves; the plain line within 1.5 seconds shows the wave was taken off again.
                Client.Send("A^", "");
                Assert.NotNull(Client.Expect(Me + "wave/\r"));
                Assert.NotNull(Client.Expect(Me + "\r", 1500));
                // AP with 5 carries item 5. With TIMES_TO_DRINK at 2 from TestServer, the lines
                // run carryd, drink, carryd, drink, carryd, then plain, and no further drink
                // follows.
                Client.Send("AP", Num(5));
                for (int i = 0; i < Settings.TIMES_TO_DRINK; i++)
                {
                    Assert.NotNull(Client.Expect(Me + "carryd 5/\r"));
                    Assert.NotNull(Client.Expect(Me + "drink 5/\r"));
                }
                Assert.NotNull(Client.Expect(Me + "carryd 5/\r"));
                Assert.NotNull(Client.Expect(Me + "\r"));
                Assert.Null(Client.Expect(Me + "drink", 1000));
            }
        }

        [Fact]
        public void BotStandsInItsRoomAndWalksToItsTargetThenTurns()
        {
            using (TestClient Client = TestClient.LogIn("ivan"))
            {
                // Enters room 7 by hand rather than through Enter, which waits for two "@\"
                // packets and an "@b" line. The bot packet gives its name, figure, start tile 3 3
                // 0 and speech. Within 40 seconds it stands at 5,4 facing 4.
                Client.Send("@B", Num(7) + Num(0) + Num(0));
                Assert.Equal("@\\i:1\ra:-1\rn:Waiter\rf:hd-180-9\rl:3 3 0\rc:at your service\r", Client.Expect("@\\"));
                Assert.NotNull(Client.Expect("@b1 5,4,0,4,4/\r", 40000));
                TestServer.Query("INSERT INTO `moderationlogs` (`ModID`, `Type`, `Value`) VALUES (99, 'note', '')");
                // Reads the inserted row back through the server's own select helper and expects
                // an empty string in the first cell.
                Assert.Equal("", ServerEnvironment.MySQL.RunSelectStatement(new string[] { "HabboID/Username" }, "moderationlogs", "`ModID` = 99")[0, 0]);
            }
        }

        [Fact]
        public void AStarGoesAroundBlockedTilesDiagonallyAndFindsNoPathWhenWalledIn()
        {
            // An all-zero grid has no blocked tiles and no height changes.
            int[,] Heights = new int[3, 3];
            int[,] Walls = { { 0, -1, 0 }, { 0, -1, 0 }, { 0, 0, 0 } };
            // To reach 2,0 past the -1 tiles, the first step is 0,1, away from the target. On an
            // open grid, the first step toward 2,2 is the diagonal 1,1.
            AStarNode2D Step = AStarHabbo.calculateNext(0, 0, 2, 0, Walls, Heights);
            Assert.Equal(new int[] { 0, 1 }, new int[] { Step.X, Step.Y });
            Step = AStarHabbo.calculateNext(0, 0, 2, 2, new int[3, 3], Heights);
            Assert.Equal(new int[] { 1, 1 }, new int[] { Step.X, Step.Y });
            // A full column of -1 leaves no path, so calculateNext returns null. ReturnNextStep
            // also gives null for target 1,0 in the earlier grid.
            int[,] WalledIn = { { 0, -1, 0 }, { 0, -1, 0 }, { 0, -1, 0 } };
            Assert.Null(AStarHabbo.calculateNext(0, 0, 2, 0, WalledIn, Heights));
            Assert.Null(Pathfinder.ReturnNextStep(0, 0, 1, 0, Walls, Heights));
        }

        [Fact]
        public void AStarClimbsNoMoreThanOneHeightAStep()
        {
            // The target sits two levels above the start, so the first step goes to 1,1, one level
            // up, instead.
            int[,] Heights = { { 0, 2, 0 }, { 0, 1, 0 }, { 0, 0, 0 } };
            AStarNode2D Step = AStarHabbo.calculateNext(0, 0, 1, 0, new int[3, 3], Heights);
            Assert.Equal(new int[] { 1, 1 }, new int[] { Step.X, Step.Y });
        }

        [Fact]
        public void DirectionsRunClockwiseFromNorth()
        {
            // Unit steps per direction: 0 is north, y-1, turning clockwise, so 2 is east, +1,0,
            // and 4 is south, 0,+1. Y grows downward.
            int[,] Steps = { { 0, -1 }, { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { -1, -1 } };
            for (int Direction = 0; Direction < 8; Direction++)
            {
                Assert.Equal(Direction, DirectionCalculations.workDirection(5, 5, 5 + Steps[Direction, 0], 5 + Steps[Direction, 1]));
            }
        }
    }
}
