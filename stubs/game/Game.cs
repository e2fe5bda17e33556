// Stand-in for the game (bribedex.exe), which can't be had here: it writes the command line it
// was started with to bribedex.txt beside itself and exits.
using System;
using System.IO;
using System.Reflection;

class Game
{
    static void Main()
    {
        File.WriteAllText(Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".txt"), Environment.CommandLine);
    }
}
