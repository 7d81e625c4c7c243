using System;
using System.Collections.Generic;
using System.Text;

namespace CoH2ReplayTools.Parser
{
    public class Replay
    {
        /// <summary>
        /// replay file name
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// replay version
        /// </summary>
        public uint version { get; set; }
        /// <summary>
        /// login type
        /// </summary>
        public string gameType { get; set; }
        public string winCondition { get; set; }
        /// <summary>
        /// replay recording date
        /// </summary>
        public string date { get; set; }
        /// <summary>
        /// rage_summer_edition
        /// war_of_the_sovietes
        /// </summary>
        public string modName { get; set; }
        /// <summary>
        /// no. of game ticks
        /// </summary>
        public Int64 tickCount { get; set; }
        /// <summary>
        /// replay map
        /// </summary>
        public Map map { get; protected set; }
        /// <summary>
        /// replay players
        /// </summary>
        public List<Player> Players { get; protected set; }
        /// <summary>
        /// replay commands
        /// </summary>
        public List<Command> commands { get; protected set; }
        public TimeSpan duration
        {
            get {
                // Integer division by 8 happens first, so duration truncates to whole seconds:
                // 1003 ticks gives 125 s, where Command.timeStamp would keep 125.375 s.
                return new TimeSpan((Int64)(tickCount / 8 * 1e7));
            }
        }

        /// <summary>
        /// The collections and map are always created here, so they are never null after
        /// construction.
        /// </summary>
        public Replay()
        {
            Players = new List<Player>();
            commands = new List<Command>();
            map = new Map();
        }

        public Replay(string filename) : this()
        {
            this.fileName = filename;
        }

        /// <summary>
        /// playerId is a byte, so an argument above 255 matches no command.
        /// </summary>
        public List<Command> commandsByPlayerId(uint playerId)
        {
            return commands.FindAll(c=>c.playerId == playerId);
        }

        /// <summary>
        /// Lists only the file name and the map, not players or commands.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine($"{fileName}");
            builder.AppendLine(map.ToString());
            return builder.ToString();
        }
    }
}
