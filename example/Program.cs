/*
 * Reads console lines into one Round until input ends or a command returns false.
 */
using System;

namespace LethalMoose.Example
{
    public static class Program
    {
        public static void Main()
        {
            var round = new Round();
            string line;
            while ((line = Console.ReadLine()) != null)
                if (!round.Run(line)) break;
        }
    }
}
