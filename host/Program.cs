/*
 * Starts a game that writes to the console, then feeds it each input line until Execute returns
 * false, input ends or the engine quits.
 */
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var game = new Game(Console.Out);
            game.Start();
            string line;
            while (!Engine.IsQuitting && (line = Console.ReadLine()) != null && game.Execute(line))
            {
            }
            Console.Out.WriteLine(Engine.IsQuitting ? "Application quit." : "Bye.");
        }
    }
}
