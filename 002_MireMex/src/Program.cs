/*
 * Entry point: builds the game object and runs its loop until the game exits.
 */
using System;

namespace MireMex
{
    internal static class Program
    {
        private static Game1 game;

        [STAThread]
        private static void Main()
        {
            game = new Game1();
            game.Run();
        }
    }
}
