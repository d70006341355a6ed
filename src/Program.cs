/*
 * Beeps three times, shows the managed heap size in KB in the console title, runs
 * ServerEnvironment.init, then keeps the main thread alive forever.
 */
using System;

namespace ALTEVEX
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Beep(1000,1000);
            Console.Beep(500,100);
            Console.Beep(1000,100);
            
            Console.Title = "Zorin's Asyncronous Socket Environment [Memory Usage: " + (GC.GetTotalMemory(false) / 1024).ToString() + "KB]";
            
            ServerEnvironment.init();
            while (true)
            {
                // Reads keys and discards them; the loop never ends, so the process keeps running
                // while the listener and background threads work.
                Console.ReadKey(true);
            }
        }
    }
}
