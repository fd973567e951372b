/*
 * Creates the game, runs its loop, and disposes it when the loop ends.
 */
using System;

namespace Scavenger
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
