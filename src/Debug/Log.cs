/*
 * Sends log messages to the console, to an appended ./Log.txt file, or to both, depending on three
 * static settings that the setters change and every writer reads. Status and both Error overloads
 * first check the output setting, then pass console text to ConsoleWriteLine and append
 * timestamped lines to the file themselves. Each ConsoleWriteLine and ConsoleWrite overload drops
 * messages below the minimum importance. It then needs the Console or Both destination and the All
 * or Normal output setting before it prints a timestamp, a colored caller name and the quoted
 * message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ALTEVEX.Debug
{
    public static class Log
    {
        /// <summary>
        /// Destination choice: Console and Both turn on console output, while TextFile and Both
        /// turn on the file.
        /// </summary>
        static LogLevelFlags LogLevelFlag;
        /// <summary>
        /// Decides which kinds of message pass: Status needs All or StatusOnly, Error needs All or
        /// ErrorsOnly, and the console writers need All or Normal. Status and Error send console
        /// text through ConsoleWriteLine, so their console lines appear only under All; under
        /// StatusOnly or ErrorsOnly only the file receives them.
        /// </summary>
        static LogConsoleOutputFlags OutputFlag;
        /// <summary>
        /// Threshold compared with &lt; on the enum's underlying values; every console writer drops
        /// a message whose importance orders before it.
        /// </summary>
        static LogImportanceFlags MinimumImportanceFlag;

        /// <summary>
        /// Spin flag, 0 when free and 1 while a console write is in progress, so one call's
        /// timestamp, colored caller name and message are not interleaved with another's in the
        /// overloads that take it.
        /// </summary>
        static int AlreadyWriting = 0;

        /// <summary>
        /// Each setter stores its value and echoes it straight to Console without any filter, so
        /// the change shows even when console logging is off.
        /// </summary>
        internal static void SetLogLevel(LogLevelFlags Level)
        {
            LogLevelFlag = Level;
            Console.WriteLine("Set LogLevelFlag to '" + Level.ToString() + "'");
        }

        internal static void SetOutputFlag(LogConsoleOutputFlags Flg)
        {
            OutputFlag = Flg;
            Console.WriteLine("Set ConsoleOutputFlag to '" + Flg.ToString() + "'");
        }

        internal static void SetMinimumImportanceFlag(LogImportanceFlags Flg)
        {
            MinimumImportanceFlag = Flg;
            Console.WriteLine("Set MinimumImportanceFlag to '" + Flg.ToString() + "'");
        }

        /// <summary>
        /// The console path uses ConsoleWriteLine(string) at Standard importance; stack frame 1
        /// there is Status, so the printed caller is ALTEVEX.Debug.Log.Status, not the method that
        /// called Status.
        /// </summary>
        internal static void Status(object s)
        {
            if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.StatusOnly)
            {
                if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
                    Log.ConsoleWriteLine(s.ToString());

                if (LogLevelFlag == LogLevelFlags.TextFile || LogLevelFlag == LogLevelFlags.Both)
                {
                    // Opens in append mode relative to the process's current directory and creates
                    // the file if it is missing; the writer is closed after one line, so the file
                    // stays closed between calls.
                    TextWriter tw = new StreamWriter("./Log.txt", true);
                    tw.WriteLine(DateTime.Now + " : " + s.ToString());
                    tw.Close();
                }
            }
        }

        /// <summary>
        /// The console shows only the message while the file gets the exception's type, message
        /// and stack trace.
        /// </summary>
        internal static void Error(Exception ex)
        {
            if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.ErrorsOnly)
            {
                if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
                {
                    // Marked Important and printed in red; the caller shown is
                    // ALTEVEX.Debug.Log.Error.
                    Log.ConsoleWriteLine(ex.Message, LogImportanceFlags.Important, ConsoleColor.Red);
                }

                if (LogLevelFlag == LogLevelFlags.TextFile || LogLevelFlag == LogLevelFlags.Both)
                {
                    TextWriter tw = new StreamWriter("./Log.txt", true);
                    // Concatenating ex calls its ToString(), and the ##ERROR prefix sets these
                    // lines apart from Status lines in the same file.
                    tw.WriteLine("##ERROR " + DateTime.Now + " : " + ex);
                    tw.Close();
                }
            }
        }

        /// <summary>
        /// Plain-text variant: the text reaches the console at BelowStandard importance and goes to
        /// the file unchanged.
        /// </summary>
        internal static void Error(string ex)
        {
            if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.ErrorsOnly)
            {
                if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
                {
                    Log.ConsoleWriteLine(ex, LogImportanceFlags.BelowStandard, ConsoleColor.Red);
                }

                if (LogLevelFlag == LogLevelFlags.TextFile || LogLevelFlag == LogLevelFlags.Both)
                {
                    TextWriter tw = new StreamWriter("./Log.txt", true);
                    tw.WriteLine("##ERROR " + DateTime.Now + " : " + ex);
                    tw.Close();
                }
            }
        }

        /// <summary>
        /// Prints TraceFrom as the caller label instead of reading the stack; the color applies
        /// only to that label and is then set back to Gray.
        /// </summary>
        internal static void ConsoleWriteLine(string output, LogImportanceFlags Flg, ConsoleColor clr, string TraceFrom)
        {
            if (Flg < MinimumImportanceFlag)
                return;

            if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
            {
                if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.Normal)
                {
                    Console.Write(" [" + DateTime.Now + "] :: ");

                    Console.ForegroundColor = clr;
                    Console.Write(TraceFrom);
                    Console.ForegroundColor = ConsoleColor.Gray;

                    Console.WriteLine(" - \"" + output + "\"");
                }
            }
        }

        /// <summary>
        /// The caller label comes from stack frame 1, the method that called this overload, written
        /// as its reflected type's full name plus the method name in color clr.
        /// </summary>
        internal static void ConsoleWriteLine(string output, LogImportanceFlags Flg, ConsoleColor clr)
        {
            if (Flg < MinimumImportanceFlag)
                return;

            if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
            {
                if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.Normal)
                {
                    Console.Write(" [" + DateTime.Now + "] :: ");

                    Console.ForegroundColor = clr;
                    StackTrace st = new StackTrace();
                    StackFrame stFrame = st.GetFrame(1);
                    Console.Write(stFrame.GetMethod().ReflectedType.FullName + "." + stFrame.GetMethod().Name);
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine(" - \"" + output + "\"");
                }
            }
        }

        /// <summary>
        /// Works like the three-argument form with a fixed DarkCyan label, but holds AlreadyWriting
        /// for the whole write.
        /// </summary>
        internal static void ConsoleWriteLine(string output, LogImportanceFlags Flg)
        {
            if (Flg < MinimumImportanceFlag)
                return;

            if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
            {
                if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.Normal)
                {
                    // Busy-waits until no other write holds the flag; the check and the set are
                    // one step, so only one thread passes.
                    while (Interlocked.CompareExchange(ref AlreadyWriting, 1, 0) != 0) { }
                    
                    Console.Write(" [" + DateTime.Now + "] :: ");

                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                    StackTrace st = new StackTrace();
                    StackFrame stFrame = st.GetFrame(1);
                    Console.Write(stFrame.GetMethod().ReflectedType.FullName + "." + stFrame.GetMethod().Name);
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine(" - \"" + output + "\"");

                    // Resets the flag to 0 so a thread spinning in any overload that takes the
                    // flag can enter.
                    Interlocked.Exchange(ref AlreadyWriting, 0);
                }
            }
        }

        /// <summary>
        /// Importance is fixed at Standard, so a message is dropped only when MinimumImportanceFlag
        /// orders above Standard; Status depends on this overload.
        /// </summary>
        internal static void ConsoleWriteLine(string output)
        {
            LogImportanceFlags Flg = LogImportanceFlags.Standard;

            if (Flg < MinimumImportanceFlag)
                return;

            if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
            {
                if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.Normal)
                {
                    while (Interlocked.CompareExchange(ref AlreadyWriting, 1, 0) != 0) { }
                    
                    Console.Write(" [" + DateTime.Now + "] :: ");

                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                    StackTrace st = new StackTrace();
                    StackFrame stFrame = st.GetFrame(1);
                    Console.Write(stFrame.GetMethod().ReflectedType.FullName + "." + stFrame.GetMethod().Name);
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine(" - \"" + output + "\"");

                    Interlocked.Exchange(ref AlreadyWriting, 0);
                }
            }
        }

        /// <summary>
        /// Works like ConsoleWriteLine but leaves out the newline, so whatever is written next
        /// continues on the same console line.
        /// </summary>
        internal static void ConsoleWrite(string output , LogImportanceFlags Flg)
        {
            if (Flg < MinimumImportanceFlag)
                return;

            if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
            {
                if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.Normal)
                {
                    while (Interlocked.CompareExchange(ref AlreadyWriting, 1, 0) != 0) { }
                    
                    Console.Write(" [" + DateTime.Now + "] :: ");

                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                    StackTrace st = new StackTrace();
                    StackFrame stFrame = st.GetFrame(1);
                    Console.Write(stFrame.GetMethod().ReflectedType.FullName + "." + stFrame.GetMethod().Name);
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.Write(" - \"" + output + "\"");

                    Interlocked.Exchange(ref AlreadyWriting, 0);
                }
            }
        }

        internal static void ConsoleWrite(string output)
        {
            LogImportanceFlags Flg = LogImportanceFlags.Standard;

            if (Flg < MinimumImportanceFlag)
                return;

            if (LogLevelFlag == LogLevelFlags.Console || LogLevelFlag == LogLevelFlags.Both)
            {
                if (OutputFlag == LogConsoleOutputFlags.All || OutputFlag == LogConsoleOutputFlags.Normal)
                {
                    while (Interlocked.CompareExchange(ref AlreadyWriting, 1, 0) != 0) { }
                    
                    Console.Write(" [" + DateTime.Now + "] :: ");

                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                    StackTrace st = new StackTrace();
                    StackFrame stFrame = st.GetFrame(1);
                    Console.Write(stFrame.GetMethod().ReflectedType.FullName + "." + stFrame.GetMethod().Name);
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.Write(" - \"" + output + "\"");

                    Interlocked.Exchange(ref AlreadyWriting, 0);
                }
            }
        }
    }
}
