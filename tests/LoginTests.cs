/*
 * Checks connection handling, ticket login, and housekeeping messages sent to TestServer's Mus
 * port. Every accepted connection is expected to receive "@@" first. "CL" with a ticket string
 * logs a user in, answered by an "@E" user packet. Housekeeping messages are fields joined by
 * character 2 with a key last, and the key's user must have the needed level. Several tests change
 * shared state (bans, habbobans rows, Settings.MAXIMUM_CONNECTIONS) and put it back afterwards so
 * the other tests see the usual setup.
 */
using System;
using ALTEVEX.Managers;
using Xunit;

namespace ALTEVEX.Tests
{
    public class LoginTests
    {
        public LoginTests()
        {
            TestServer.Start();
        }

        [Fact]
        public void BannedAddressIsDroppedAndExpiredBansAreDeleted()
        {
            // One ban ends an hour from now and one ended an hour ago. Both Expire values are
            // written with DateTime.ToString in local time.
            TestServer.Query("INSERT INTO `bans` (`IP`, `Expire`) VALUES ('127.0.0.5', ?), ('127.0.0.6', ?)", DateTime.Now.AddHours(1).ToString(), DateTime.Now.AddHours(-1).ToString());
            using (TestClient Banned = new TestClient(Settings.SERVER_PORT, "127.0.0.5"))
            using (TestClient Expired = new TestClient(Settings.SERVER_PORT, "127.0.0.6"))
            {
                // The banned address gets no greeting and is closed. The expired one is greeted
                // and its ban row is gone.
                Assert.Null(Banned.Expect("@@"));
                Assert.True(Banned.Closed);
                Assert.NotNull(Expired.Expect("@@"));
                Assert.Null(TestServer.Query("SELECT `IP` FROM `bans` WHERE `IP` = '127.0.0.6'"));
            }
        }

        [Fact]
        public void TicketLogsInWithUserPacketAndFuseRights()
        {
            using (TestClient Client = new TestClient())
            {
                Assert.NotNull(Client.Expect("@@"));
                Client.Send("CL", TestClient.Str("ticket-admin"));
                // The "@E" fields are ID, name, figure, sex and mission, followed by two encoded
                // values.
                Assert.Equal("@E1\x0002admin\x0002hd-180-1\x0002M\x0002staff\x0002Hch=\x0002HH", Client.Expect("@E"));
                // The user's rights list is loaded at login, including fuse_kick for admin.
                Assert.True(ALTEVEXUserManager.GetInstance(1)._Rights.Contains("fuse_kick"));
            }
        }

        [Fact]
        public void BannedUserGetsBanPacketAndIsDropped()
        {
            using (TestClient Client = new TestClient())
            {
                Client.Send("CL", TestClient.Str("ticket-dora"));
                // dora's login gets the ban packet "@c" instead of "@E", the connection closes,
                // and user 4 is not marked as logged in.
                Assert.NotNull(Client.Expect("@c"));
                Assert.Null(Client.Expect("@E", 1000));
                Assert.True(Client.Closed);
                Assert.False(ServerEnvironment.Access.GetIsUserLoggedIn(4));
            }
        }

        [Fact]
        public void UnknownTicketDoesNotLogIn()
        {
            using (TestClient Client = new TestClient())
            {
                Client.Send("CL", TestClient.Str("no-such-ticket"));
                // "@L" asks for recommended rooms. Without a login neither "@E" nor "E_" may come
                // back.
                Client.Send("@L", "");
                Assert.Null(Client.Expect("@E", 1000));
                Assert.Null(Client.Expect("E_", 500));
            }
        }

        [Fact]
        public void ClosedConnectionFreesSlotLeavesRoomAndGoesOffline()
        {
            // Not in a using block: it is disposed below, after Client, so that both leaving
            // users' cleanup is checked together.
            TestClient Other = TestClient.LogIn("hank");
            Other.Enter(8, 0);
            int SocketID = ALTEVEXUserManager.GetInstance(8)._MySocketID;
            // The user instance and the socket registry must hold the same socket object for this
            // slot.
            Assert.Same(ALTEVEXUserManager.GetInstance(8)._MySocket, SocketManager.GetInstance(SocketID));
            using (TestClient Client = TestClient.LogIn("gina"))
            {
                Client.Enter(8, 0);
                Assert.Equal(2, RoomManager.GetInstance(8).UserCount);
            }
            Other.Dispose();
            // Once both clients are gone the room empties, the slot is removed from both socket
            // maps, and users 7 and 8 are offline.
            Assert.True(TestServer.WaitFor(() => RoomManager.GetInstance(8).UserCount == 0));
            Assert.False(SocketManager.activeSockets.ContainsKey(SocketID));
            Assert.False(ALTEVEXUserManager.activeSockets.ContainsKey(SocketID));
            Assert.False(ServerEnvironment.Access.GetIsUserLoggedIn(7));
            Assert.False(ServerEnvironment.Access.GetIsUserLoggedIn(8));
        }

        [Fact]
        public void FullServerClosesANewClientAndAcceptsAgainWhenASlotFrees()
        {
            // Two free slots below the limit, whatever slots other tests' connections still hold.
            TestServer.WaitFor(() => SocketManager.activeSockets.Count == 0, 2);
            // Counts upward from 1, skipping IDs held in activeSockets, until two free IDs are
            // seen, and Limit ends one past the second. With no sockets held it ends at 3; with ID
            // 1 held it counts 2 and 3 and ends at 4.
            int Limit = 1;
            for (int Free = 0; Free < 2; Limit++)
            {
                if (!SocketManager.activeSockets.ContainsKey(Limit)) { Free++; }
            }
            Settings.MAXIMUM_CONNECTIONS = Limit;
            try
            {
                using (TestClient First = new TestClient())
                using (TestClient Second = new TestClient())
                using (TestClient Rejected = new TestClient())
                {
                    Assert.NotNull(First.Expect("@@"));
                    Assert.NotNull(Second.Expect("@@"));
                    // The third connection over the limit gets no greeting and is closed.
                    Assert.Null(Rejected.Expect("@@"));
                    Assert.True(Rejected.Closed);
                    int Held = SocketManager.activeSockets.Count;
                    First.Dispose();
                    // Polls until the disposed connection's slot is released, before trying a new
                    // client.
                    Assert.True(TestServer.WaitFor(() => SocketManager.activeSockets.Count < Held));
                    using (TestClient Next = new TestClient())
                    {
                        Assert.NotNull(Next.Expect("@@"));
                    }
                }
            }
            finally
            {
                // Runs even if an assertion fails, so later tests get the usual limit of 100.
                Settings.MAXIMUM_CONNECTIONS = 100;
            }
        }

        [Fact]
        public void HousekeepingAlertReachesTheUserOnlyWithAValidKey()
        {
            using (TestClient Client = TestClient.LogIn("bob"))
            {
                // Fields are the user ID 2, the text and the key. A wrong key must produce
                // nothing, so the only "BK" expected is the second message.
                TestServer.Mus("ALRT\x00022\x0002wrong key\x0002no-such-key");
                TestServer.Mus("ALRT\x00022\x0002hello bob\x0002hk-admin");
                Assert.Equal("BKhello bob", Client.Expect("BK"));
                // Words of 60 characters or more are cut into lines of 60, none lost or repeated.
                TestServer.Mus("ALRT\x00022\x0002" + new string('A', 60) + "EEEEEEEEEE " + new string('B', 60) + new string('C', 60) + "DDDDDDDDDD\x0002hk-admin");
                Assert.Equal("BK" + new string('A', 60) + "\rEEEEEEEEEE " + new string('B', 60) + "\r" + new string('C', 60) + "\rDDDDDDDDDD", Client.Expect("BK"));
            }
        }

        [Fact]
        public void HousekeepingFromAnotherAddressIsClosed()
        {
            using (TestClient Client = TestClient.LogIn("bob"))
            using (TestClient Mus = new TestClient(TestServer.MusPort, "127.0.0.2"))
            {
                // Sends raw bytes from 127.0.0.2. The Mus listener is expected to close this
                // connection without a reply and deliver no alert.
                Mus.Socket.Send(System.Text.Encoding.Default.GetBytes("ALRT\x00022\x0002hello\x0002hk-admin"));
                Assert.Null(Mus.Expect("never"));
                Assert.True(Mus.Closed);
                Assert.Null(Client.Expect("BK", 1000));
            }
        }

        [Fact]
        public void HousekeepingKickTakesTheUserOutOfItsRoom()
        {
            using (TestClient Client = TestClient.LogIn("frank"))
            {
                Client.Enter(8, 0);
                // KICK carries user ID 6, the reason and the key. The user gets the ModKick text
                // plus the reason, and the room is left.
                TestServer.Mus("KICK\x00026\x0002go away\x0002hk-admin");
                Assert.Equal("BK" + Variables.Moderation_Variables.ModKick + "go away", Client.Expect("BK"));
                Assert.True(TestServer.WaitFor(() => ALTEVEXUserManager.GetInstance(6)._MyRoom == null));
            }
        }

        [Fact]
        public void HousekeepingBanWritesARowAndDropsTheUser()
        {
            using (TestClient Client = TestClient.LogIn("eve"))
            {
                // BANU carries user ID 5, the reason, a number and the key. Like a chat ban, it
                // sends "@c", drops the client and writes a habbobans row.
                TestServer.Mus("BANU\x00025\x0002spam\x00021\x0002hk-admin");
                Assert.Equal("@cspam", Client.Expect("@c"));
                Assert.Null(Client.Expect("never", 1000));
                Assert.True(Client.Closed);
                Assert.Equal("spam", TestServer.Query("SELECT `Reason` FROM `habbobans` WHERE `HabboID` = 5"));
            }
            // Removes the ban so later logins of eve work. This is not in a finally, so a failed
            // assertion leaves the row.
            TestServer.Query("DELETE FROM `habbobans` WHERE `HabboID` = 5");
        }

        [Fact]
        public void HotelAlertNeedsTheKeysUserToHaveTheLevel()
        {
            using (TestClient Client = TestClient.LogIn("carl"))
            {
                // The hk-bob key's user lacks the level, so only admin's hotel alert arrives,
                // prefixed with the staff heading and a carriage return.
                TestServer.Mus("HTLA\x0002from bob\x0002hk-bob");
                TestServer.Mus("HTLA\x0002from admin\x0002hk-admin");
                Assert.Equal("BKMessage from hotel staff:\rfrom admin", Client.Expect("BK"));
            }
        }

        [Fact]
        public void FigureChangeIsStoredAndSentToUserAndRoom()
        {
            using (TestClient Watcher = TestClient.LogIn("gina"))
            using (TestClient Client = TestClient.LogIn("ivan"))
            {
                Watcher.Enter(8, 0);
                Client.Enter(8, 0);
                // POOF carries figure, sex, mission and the user's key. It refreshes the user's
                // own "@E", is sent to the room as "DJ" with the in-room ID, and is stored in the
                // users table.
                TestServer.Mus("POOFhd-999-1\x0002F\x0002new mission\x0002site-ivan");
                Assert.Equal("@E9\x0002ivan\x0002hd-999-1\x0002F\x0002new mission\x0002Hch=\x0002HH", Client.Expect("@E"));
                Assert.Equal("DJ" + TestClient.Num(ALTEVEXUserManager.GetInstance(9)._InnerRoomID) + "hd-999-1\x0002F\x0002new mission\x0002", Watcher.Expect("DJ"));
                Assert.Equal("hd-999-1", TestServer.Query("SELECT `figure` FROM `users` WHERE `ID` = 9"));
            }
        }
    }
}
