/*
 * Starts the server in a fixed order and keeps the encoding, access-control and database helpers
 * in static fields that other classes reach through ServerEnvironment. init creates the helpers
 * and starts a separate listener on port 1338. It then shows a notice and waits for key presses,
 * sets up logging, connects to MySQL (exiting on failure) and loads four settings from the
 * `static` table. Finally it starts three threads on the access-control object and creates the
 * SocketListener.
 */
using System;
using System.Text;
using System.Threading;
using ALTEVEX.Debug;
using ALTEVEX.Access;
using ALTEVEX.Sockets;
using ALTEVEX.Encoding;

namespace ALTEVEX
{
    class ServerEnvironment
    {
        internal static MySQLFunctions MySQL;
        internal static AccessControl Access;
        internal static HabboEncoding Encoding;
        
        public static void init()
        {
            Encoding = new HabboEncoding();
            Access = new AccessControl();

            // A different listener type from the SocketListener created at the end; it gets the
            // fixed port 1338 rather than a setting.
            MUS_Server.Sockets.SocketListener.init(1338);

            try
            {
                Console.WindowWidth = 120;
            }
            catch (NotSupportedException)
            {
                // Mono's terminal driver can't set the window width.
            }
            Console.WriteLine();
            Console.CursorVisible = false;
            Console.WriteLine(" ##############################################################################\n");
            Console.WriteLine(" Zorin's Asyncronous Socket Environment Version 1.0 Copyright 2007 Sam Rivers");
            Console.WriteLine(" ALTEVEX comes with ABSOLUTELY NO WARRANTY for details see file LICENSE.txt ");
            Console.WriteLine(" This is free software, and you are welcome to redistribute it");
            Console.WriteLine(" under certain conditions; see LICENSE.txt for details.\n");
            Console.WriteLine(" ##############################################################################");
            Console.WriteLine(" ");
            Console.WriteLine("Please press any key to agree...");
            // Blocks until a key is pressed, so start-up cannot go on without someone at the
            // console.
            Console.ReadKey(false);
            Console.Clear();

            Console.WriteLine("Setting up Log system...");
            Log.SetOutputFlag(LogConsoleOutputFlags.Normal);
            Log.SetLogLevel(LogLevelFlags.Console);
            Log.SetMinimumImportanceFlag(LogImportanceFlags.Standard);
            Console.WriteLine("Initiating server using ALTEVEX Log system");
            Console.WriteLine("");
            Console.WriteLine("Please press any key to continue...");
            Console.ReadKey(false);
            Console.Clear();

            Log.ConsoleWriteLine("Setting up mysql connection...");
            try
            {
                // MySQLFunctions throws if the connection fails. The catch waits for a key and
                // exits with code 0, because everything below needs MySQL.
                MySQL = new MySQLFunctions();
            }
            catch
            {
                Console.ReadKey();
                Environment.Exit(0);
            }

            string[] Columns = new string[2] { "ID", "Username" };
            // RunSelectStatement counts rows through ServerEnvironment.MySQL, so it can only run
            // after the assignment above.
            string[,] Results = MySQL.RunSelectStatement(Columns, "users", @"`Mission` = 'status: faggot'");
            
            Log.ConsoleWriteLine(MySQL.CountRows("ID", "users").ToString(), LogImportanceFlags.Important, ConsoleColor.DarkCyan, "Current registered user count");

            Log.ConsoleWriteLine("Setting up static variables...");

            // A missing row makes RunMySQLQueryFirstResult return "", and int.Parse then throws
            // FormatException, stopping init. SocketListener binds to Settings.SERVER_PORT, so
            // these settings must be loaded before it is created.
            Settings.MAXIMUM_CONNECTIONS = int.Parse(MySQL.RunMySQLQueryFirstResult("SELECT `value` FROM `static` WHERE `name` = 'Maximum_Connections'", "value"));
            Settings.MAXIMUM_ALLOWED_DELAY_BETWEEN_MSGS = int.Parse(MySQL.RunMySQLQueryFirstResult("SELECT `value` FROM `static` WHERE `name` = 'Maximum_Delay_between_Packets'", "value"));
            Settings.UPDATE_MYSQL_USERCOUNT = int.Parse(MySQL.RunMySQLQueryFirstResult("SELECT `value` FROM `static` WHERE `name` = 'UPDATE_MYSQL_USERCOUNT'", "value"));
            Settings.SERVER_PORT = int.Parse(MySQL.RunMySQLQueryFirstResult("SELECT `value` FROM `static` WHERE `name` = 'Server_Port'", "value"));

            Log.ConsoleWriteLine("Static variables setup.");

            Log.ConsoleWriteLine("Creating threads...");

            Thread PacketTime;
            Thread UpdateMySQLUserCount;
            Thread ConsoleTitle;

            // The threads are not set as background threads, so they keep the process running; two
            // of them run at the lowest priority.
            PacketTime = new Thread(new ThreadStart(Access.ThreadedCheckEachPacketTiming));
            PacketTime.Start();

            UpdateMySQLUserCount = new Thread(new ThreadStart(Access.ThreadedUpdateMySQLUserCount));
            UpdateMySQLUserCount.Priority = ThreadPriority.Lowest;
            UpdateMySQLUserCount.Start();

            ConsoleTitle = new Thread(new ThreadStart(Access.ThreadedConsoleTitleUpdate));
            ConsoleTitle.Priority = ThreadPriority.Lowest;
            ConsoleTitle.Start();

            Log.ConsoleWriteLine("Threads created");

            Log.ConsoleWriteLine("Setting up Listener...");

            // The instance is not stored; its accept loop continues through the BeginAccept
            // callback it registers.
            new SocketListener();
        }   
    }
}
