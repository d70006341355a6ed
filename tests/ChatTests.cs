/*
 * Checks room chat and moderator chat commands by driving clients through TestServer and
 * TestClient, with no mocking. Each test logs named users in and puts them in room 8. It then
 * compares the exact packets other clients receive and the rows left in the chatlogs,
 * moderationlogs and habbobans tables. Expected replies are built from a two-letter header, the
 * speaker's in-room number from Inner, and text ended by character 2. Inner reads live server
 * state, so it only gives a meaningful value after that user has entered a room.
 */
using ALTEVEX.Managers;
using Xunit;

namespace ALTEVEX.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// Runs before every test, because xUnit builds a new instance of the class for each test.
        /// </summary>
        public ChatTests()
        {
            TestServer.Start();
        }

        /// <summary>
        /// Takes the in-room ID of the given user from the server-side user instance and encodes it
        /// as TestClient.Num does. The tests pass 2 wherever bob is the speaker.
        /// </summary>
        static string Inner(int UserID)
        {
            return TestClient.Num(ALTEVEXUserManager.GetInstance(UserID)._InnerRoomID);
        }

        [Fact]
        public void SayAndShoutReachTheRoomWhisperOnlyItsTargetAndAllAreLogged()
        {
            using (TestClient Speaker = TestClient.LogIn("bob"))
            using (TestClient Target = TestClient.LogIn("carl"))
            using (TestClient Other = TestClient.LogIn("gina"))
            {
                Speaker.Enter(8, 0);
                Target.Enter(8, 0);
                Other.Enter(8, 0);
                // "@t" is ordinary talk. Another listener gets it as "@X" with the angle brackets
                // unchanged, while the log check below expects them escaped as HTML entities.
                Speaker.Send("@t", TestClient.Str("hello <all>"));
                Assert.Equal("@X" + Inner(2) + "hello <all>\x0002", Other.Expect("@X"));
                // "@w" is a shout, which arrives under "@Z".
                Speaker.Send("@w", TestClient.Str("HEY"));
                Assert.Equal("@Z" + Inner(2) + "HEY\x0002", Target.Expect("@Z"));
                // Whisper text starts with the target's name. The reply drops that name and goes
                // to both the target and the speaker.
                Speaker.Send("@x", TestClient.Str("carl psst"));
                Assert.Equal("@Y" + Inner(2) + "psst\x0002", Target.Expect("@Y"));
                Assert.Equal("@Y" + Inner(2) + "psst\x0002", Speaker.Expect("@Y"));
                // Waits up to 1000 ms and expects nothing, so a third user in the same room must
                // not receive the whisper.
                Assert.Null(Other.Expect("@Y", 1000));

                string Log = TestServer.Query("SELECT `Value` FROM `chatlogs` WHERE `RoomID` = 8");
                // The anchored pattern requires the whisper entry at the very start of the stored
                // value, ahead of the earlier shout and say entries.
                Assert.Matches("^\\[\\w+ [\\d:]+\\]  <i><span style=\"color: #[0-9A-F]{6}\"><strong>bob</strong></span> Whispered: psst</i><br />", Log);
                Assert.Contains("\">bob</span> Shouted: HEY</strong><br />", Log);
                Assert.Contains("<strong>bob</strong></span> Said: hello &lt;all&gt;<br />", Log);
                // Closes the shared connector first. The following QueryExists must still run and
                // return false, since no row has room ID -1.
                MySQLFunctions.MySQL_Connector.Close();
                Assert.False(ServerEnvironment.MySQL.QueryExists("SELECT `RoomID` FROM `chatlogs` WHERE `RoomID` = -1", "RoomID"));
            }
        }

        [Fact]
        public void ModeratorKicksAndAlertsByNameAndEachIsLogged()
        {
            using (TestClient Moderator = TestClient.LogIn("admin"))
            using (TestClient Target = TestClient.LogIn("frank"))
            {
                Moderator.Enter(8, 0);
                Target.Enter(8, 0);
                // A moderator's ":alert name text" said as talk makes the target receive a "BK"
                // alert holding only the message.
                Moderator.Send("@t", TestClient.Str(":alert frank behave please"));
                Assert.Equal("BKbehave please", Target.Expect("BK"));
                Moderator.Send("@t", TestClient.Str(":kick frank too loud"));
                // A kick alert is the ModKick text followed by the given reason.
                Assert.Equal("BK" + Variables.Moderation_Variables.ModKick + "too loud", Target.Expect("BK"));
                // Polls until user 6 has no room, because the kick is seen from the server side
                // rather than by a packet here.
                Assert.True(TestServer.WaitFor(() => ALTEVEXUserManager.GetInstance(6)._MyRoom == null));
                // The command text must not be spoken into the room, so the moderator receives no
                // "@X" within 500 ms.
                Assert.Null(Moderator.Expect("@X", 500));
                // The kick log row stores the target's user ID, 6, in the HabboID/Username column,
                // with the moderator's ID 1.
                Assert.Equal("6", TestServer.Query("SELECT `HabboID/Username` FROM `moderationlogs` WHERE `ModID` = 1 AND `Type` = 'kick' AND `Value` = 'too loud'"));
                Assert.NotNull(TestServer.Query("SELECT `Value` FROM `moderationlogs` WHERE `ModID` = 1 AND `Type` = 'alert' AND `Value` = 'behave please'"));
            }
        }

        [Fact]
        public void ModeratorBansByNameAndTheOnlineUserIsDropped()
        {
            using (TestClient Moderator = TestClient.LogIn("admin"))
            using (TestClient Target = TestClient.LogIn("dave"))
            try
            {
                Moderator.Enter(8, 0);
                // The command carries the name, a number and then the reason, which may contain
                // spaces.
                Moderator.Send("@t", TestClient.Str(":ban dave 2 bad words"));
                Assert.Equal("@cbad words", Target.Expect("@c"));
                // Waits for a header that never comes, so the client has time to be dropped before
                // Closed is checked.
                Assert.Null(Target.Expect("never", 1000));
                Assert.True(Target.Closed);
                Assert.Equal("bad words", TestServer.Query("SELECT `Reason` FROM `habbobans` WHERE `HabboID` = 10"));
                // The ban's moderation log row is polled for rather than read once.
                Assert.True(TestServer.WaitFor(() => TestServer.Query("SELECT `HabboID/Username` FROM `moderationlogs` WHERE `Type` = 'ban'") == "10"));
            }
            finally
            {
                // Runs even when an assertion fails, so the ban on user 10 does not block later
                // logins of dave.
                TestServer.Query("DELETE FROM `habbobans` WHERE `HabboID` = 10");
            }
        }

        [Fact]
        public void CommandsWithoutTheRightOrForAnUnknownNameDoNothing()
        {
            using (TestClient Moderator = TestClient.LogIn("admin"))
            using (TestClient User = TestClient.LogIn("bob"))
            using (TestClient Target = TestClient.LogIn("carl"))
            {
                Moderator.Enter(8, 0);
                User.Enter(8, 0);
                Target.Enter(8, 0);
                // bob lacks the right, so the command is not acted on and is relayed to the room
                // as ordinary talk, word for word.
                User.Send("@t", TestClient.Str(":kick carl no right"));
                Assert.Equal("@X" + Inner(2) + ":kick carl no right\x0002", Target.Expect("@X"));
                // An unknown name, or a known user who is not online (dave), must produce no
                // alert, kick or ban.
                Moderator.Send("@t", TestClient.Str(":kick nobody gone"));
                Moderator.Send("@t", TestClient.Str(":alert nobody hi"));
                Moderator.Send("@t", TestClient.Str(":alert dave hi"));
                Moderator.Send("@t", TestClient.Str(":ban nobody 1 gone"));
                Assert.Null(Target.Expect("BK", 1000));
                // User 3 (carl) must still be in a room after the refused kick.
                Assert.NotNull(ALTEVEXUserManager.GetInstance(3)._MyRoom);
                // None of the refused commands may leave a moderation log row or a ban row.
                Assert.Null(TestServer.Query("SELECT `Value` FROM `moderationlogs` WHERE `Value` IN ('no right', 'gone', 'hi')"));
                Assert.Null(TestServer.Query("SELECT `Reason` FROM `habbobans` WHERE `Reason` = 'gone'"));
            }
        }
    }
}
