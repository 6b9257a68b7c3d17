// Stand-in for the game, Crowbound.exe, which is not rebuilt here: it prints what
// GameInstallation.Play started it with, and ends.
using System;

static class Game
{
    static void Main(string[] args)
    {
        Console.WriteLine("Crowbound (stand-in) em " + Environment.CurrentDirectory);
        Console.WriteLine("Argumentos: " + String.Join(" ", args));
        Console.WriteLine("CROWNBOUND_LAUNCH_TICKET=" + Environment.GetEnvironmentVariable("CROWNBOUND_LAUNCH_TICKET"));
    }
}
