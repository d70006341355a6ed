/*
 * Exercises server startup and two background loops. The first test launches the built Server.exe
 * as a separate process and drives its console through redirected input and output. The other two
 * run loop methods of ServerEnvironment.Access on their own threads against the in-process server
 * that TestServer sets up, then check the database and client sockets for their effects. Each test
 * that changes a static Settings value puts it back in a finally block, because later tests read
 * the same settings.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ALTEVEX.Managers;
using Xunit;

namespace ALTEVEX.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Calling the empty Start runs TestServer's static constructor once, which brings up the
        /// listeners and the database connection every test here relies on.
        /// </summary>
        public StartTests()
        {
            TestServer.Start();
        }

        [Fact]
        public void StartWaitsForTheKeysConnectsReadsTheStaticValuesAndListens()
        {
            // Seeds -1 so that the later check for 0 shows the started server reset the count
            // itself.
            TestServer.Query("UPDATE `static` SET `value` = '-1' WHERE `name` = 'Online_Users'");
            // Runs the server under script with /dev/null as its typescript, so mono gets a
            // terminal for its key prompts instead of plain pipes, while the test still drives
            // input and reads output.
            ProcessStartInfo Info = new ProcessStartInfo("script", "-qefc \"exec mono " + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.exe") + "\" /dev/null");
            Info.UseShellExecute = false;
            Info.RedirectStandardInput = true;
            Info.RedirectStandardOutput = true;
            StringBuilder Output = new StringBuilder();
            using (Process Server = Process.Start(Info))
            {
                // Output lines arrive on another thread, so both appending here and searching in
                // Shown lock the same builder.
                Server.OutputDataReceived += (Sender, Line) => { lock (Output) { Output.AppendLine(Line.Data); } };
                Server.BeginOutputReadLine();
                Func<string, bool> Shown = (Text) => { lock (Output) { return Output.ToString().Contains(Text); } };
                try
                {
                    // Startup gets 20 seconds rather than WaitFor's default 5, and the collected
                    // output becomes the failure message.
                    Assert.True(TestServer.WaitFor(() => Shown("Please press any key to agree..."), 20), Output.ToString());
                    // Half a second with no key pressed must not get past the prompt into setup.
                    Thread.Sleep(500);
                    Assert.False(Shown("Setting up Log system"));
                    Server.StandardInput.Write("a");
                    Server.StandardInput.Flush();
                    Assert.True(TestServer.WaitFor(() => Shown("Please press any key to continue...")));
                    Server.StandardInput.Write("b");
                    Server.StandardInput.Flush();
                    Assert.True(TestServer.WaitFor(() => Shown("Server now running"), 20));
                    // The count is printed after an ANSI colour code and must match the users
                    // table.
                    Assert.True(Shown("Current registered user count\u001b[37m - \"" + TestServer.Query("SELECT COUNT(*) FROM `users`") + "\""));
                    Assert.Equal("0", TestServer.Query("SELECT `value` FROM `static` WHERE `name` = 'Online_Users'"));
                    // The port is read from the static table, so the listener must be bound to the
                    // port stored there, and a new connection must be greeted with an "@@" packet.
                    using (TestClient Client = new TestClient(int.Parse(TestServer.Query("SELECT `value` FROM `static` WHERE `name` = 'Server_Port'")), "127.0.0.1"))
                    {
                        Assert.NotNull(Client.Expect("@@"));
                    }
                }
                finally
                {
                    // Kills only a still-running process, so a failed assertion leaves no server
                    // behind.
                    if (!Server.HasExited) { Server.Kill(); }
                }
            }
        }

        [Fact]
        public void UserPastTheDelayIsDroppedAndHighLevelsGetAnExtraHour()
        {
            using (TestClient User = TestClient.LogIn("hank"))
            using (TestClient Staff = TestClient.LogIn("admin"))
            {
                // Session 1's last packet is 30 minutes old, and the allowed delay is 0. The test
                // expects session 8, hank's, to be dropped and its socket closed, while session 1
                // stays until its age passes an hour.
                ALTEVEXUserManager.GetInstance(1)._TimeLastPacket = DateTime.Now.AddMinutes(-30);
                Settings.MAXIMUM_ALLOWED_DELAY_BETWEEN_MSGS = 0;
                Thread Timeouts = new Thread(ServerEnvironment.Access.ThreadedCheckEachPacketTiming);
                Timeouts.Start();
                try
                {
                    Assert.True(TestServer.WaitFor(() => !ServerEnvironment.Access.GetIsUserLoggedIn(8)));
                    Assert.True(User.Expect("never", 1000) == null && User.Closed);
                    Assert.True(ServerEnvironment.Access.GetIsUserLoggedIn(1));
                    ALTEVEXUserManager.GetInstance(1)._TimeLastPacket = DateTime.Now.AddMinutes(-61);
                    Assert.True(TestServer.WaitFor(() => !ServerEnvironment.Access.GetIsUserLoggedIn(1)));
                }
                finally
                {
                    // Stops the endless loop thread and restores the delay of 5 that TestServer
                    // sets.
                    Timeouts.Abort();
                    Settings.MAXIMUM_ALLOWED_DELAY_BETWEEN_MSGS = 5;
                }
            }
        }

        [Fact]
        public void OnlineCountIsWrittenOnlyWhenItChanges()
        {
            // True when the stored count equals the in-memory number of active user classes.
            Func<bool> Written = () => TestServer.Query("SELECT `value` FROM `static` WHERE `name` = 'Online_Users'") == ALTEVEXUserManager.activeUserClasses.Count.ToString();
            // Users from earlier tests must have logged out first, or the expected count would be
            // stale.
            Assert.True(TestServer.WaitFor(() => ALTEVEXUserManager.activeUserClasses.Count == 0));
            TestServer.Query("UPDATE `static` SET `value` = '-1' WHERE `name` = 'Online_Users'");
            Settings.UPDATE_MYSQL_USERCOUNT = 0;
            Thread Count = new Thread(ServerEnvironment.Access.ThreadedUpdateMySQLUserCount);
            Count.Start();
            try
            {
                Assert.True(TestServer.WaitFor(Written));
                // The marker surviving half a second shows the loop skips the write while the
                // count is unchanged. Carl's login then changes the count, so it must be written
                // again.
                TestServer.Query("UPDATE `static` SET `value` = 'unchanged' WHERE `name` = 'Online_Users'");
                Thread.Sleep(500);
                Assert.Equal("unchanged", TestServer.Query("SELECT `value` FROM `static` WHERE `name` = 'Online_Users'"));
                using (TestClient Client = TestClient.LogIn("carl"))
                {
                    Assert.True(TestServer.WaitFor(Written));
                }
            }
            finally
            {
                Count.Abort();
                Settings.UPDATE_MYSQL_USERCOUNT = 1;
            }
        }
    }
}
