// Starts the game stand-in and the plug-in as their host would, then types each line of standard input into the game.
using System;
using System.IO;

namespace ConsolaCW.Example
{
    public static class Program
    {
        public static void Main()
        {
            Host host = Host.Start(Directory.GetCurrentDirectory(), Host.OtherPlugins);
            host.Run(6f); // the game's loading time: the plug-in's delayed loads wait for 5 s
            string line = "";
            do
            {
                foreach (string l in host.Type(line)) Console.WriteLine(l);
            } while ((line = Console.In.ReadLine()) != null);
        }
    }
}
