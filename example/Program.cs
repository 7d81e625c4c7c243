/*
 * Loads definitions from the first argument, turns each later TICK:HEX argument into a Command in
 * a new Replay, then prints every command, its location when present, the replay duration and a
 * command count per player.
 */
using System;
using System.Linq;

namespace CoH2ReplayTools.Parser
{
    /// <summary>
    /// Decodes TICK:HEX commands into a replay and prints them, named from a definitions file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- DEFINITIONS TICK:HEX [TICK:HEX ...]");
                return 1;
            }

            BluePrints.load(args[0]);
            Replay replay = new Replay();
            for (int i = 1; i < args.Length; i++)
            {
                string[] parts = args[i].Split(':');
                // Text before the colon is the tick and text after it is the hex bytes; the
                // sequence number counts from 0 over the command arguments.
                Command command = new Command(UInt32.Parse(parts[0]), (uint)(i - 1), Convert.FromHexString(parts[1]));
                replay.commands.Add(command);
                // tickCount ends as the largest tick given, not the last one, so the arguments may
                // come in any order.
                replay.tickCount = Math.Max(replay.tickCount, command.tick);
            }

            foreach (Command command in replay.commands)
            {
                Console.WriteLine(command);
                if (command.hasLocation)
                    Console.WriteLine($"{command.X} {command.Y} {command.Z}");
            }

            Console.WriteLine($"duration {replay.duration}");
            foreach (byte playerId in replay.commands.Select(c => c.playerId).Distinct())
                Console.WriteLine($"player {playerId}: {replay.commandsByPlayerId(playerId).Count} commands");
            return 0;
        }
    }
}
