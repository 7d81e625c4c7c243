/*
 * xUnit tests for loading and finding blueprints, command-type groups, decoding and formatting raw
 * commands, and the Replay container. Data writes definition lines to a temporary file for
 * BluePrints.load, and it builds raw command bytes with an id and an optional location block that
 * the Command tests decode. Tests that need names load their own definitions, because each load
 * replaces the shared static table.
 */
using System;
using System.IO;
using Xunit;

// BluePrints holds static state, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoH2ReplayTools.Parser.Tests
{
    /// <summary>
    /// Writes definitions to a temp file and builds raw command bytes.
    /// </summary>
    static class Data
    {
        /// <summary>
        /// Writes each string as one line of a temporary file, loads it into the static BluePrints
        /// table, then removes the file.
        /// </summary>
        public static void load(params string[] lines)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllLines(fileName, lines);
            try
            {
                BluePrints.load(fileName);
            }
            finally
            {
                // This sits in finally, so the file is deleted even when load throws, as the
                // bad-line tests make it do.
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// length bytes of the given type, id at byte 12, and where marker is not negative a 0x02
        /// there followed by the floats 1.5, 2.5, -3.
        /// </summary>
        public static byte[] raw(CommandType type, int length, ushort id = 0, int marker = -1)
        {
            byte[] data = new byte[length];
            data[0] = (byte)type;
            // A ushort at offset 12 needs bytes 12 and 13, so arrays of 13 bytes or fewer keep id
            // 0, and the 13-byte id case relies on this.
            if (length > 13)
                BitConverter.GetBytes(id).CopyTo(data, 12);
            if (marker >= 0)
            {
                // The marker is written after the id, so a marker at 12 overwrites the id bytes;
                // the marker and three floats need marker + 13 bytes.
                data[marker] = 0x02;
                BitConverter.GetBytes(1.5f).CopyTo(data, marker + 1);
                BitConverter.GetBytes(2.5f).CopyTo(data, marker + 5);
                BitConverter.GetBytes(-3f).CopyTo(data, marker + 9);
            }
            return data;
        }
    }

    /// <summary>
    /// Load definitions and name a command.
    /// </summary>
    public class BluePrintsTests
    {
        [Fact]
        public void loadsAndFinds()
        {
            Data.load("42;112;sbps;german;Rifle Team");
            BluePrint item = BluePrints.find(CommandType.CMD_BuildSquad, 42);
            Assert.Equal("Rifle Team", item.ToString());
            Assert.Equal(CommandType.CMD_BuildSquad, item.type);
            Assert.Equal(Faction.Ostheer, item.faction);
        }

        [Fact]
        public void matchesByGroupFirstLoadedWinsAndUnknownPrintsUnknown()
        {
            // Both lines use id 7 and group upgrade, yet Armor is expected, so the earlier line
            // wins, and both upgrade command types find it.
            Data.load("7;113;upgrade;x;Armor", "7;113;upgrade;x;Later Armor");
            Assert.Equal("Armor", BluePrints.find(CommandType.CMD_Upgrade, 7).text);
            Assert.Equal("Armor", BluePrints.find(CommandType.SCMD_Upgrade, 7).text);
            Assert.Equal("<UNKNOWN>", BluePrints.find(CommandType.CMD_BuildSquad, 7).ToString());
            Assert.Equal("<UNKNOWN>", BluePrints.find(CommandType.CMD_Upgrade, 8).ToString());
        }

        [Fact]
        public void factionIgnoresCaseAndFallsBackToGlobal()
        {
            Data.load("1;112;sbps;GERMAN;a", "2;112;sbps;Soviet;b", "3;112;sbps;british;c");
            Assert.Equal(Faction.Ostheer, BluePrints.find(CommandType.CMD_BuildSquad, 1).faction);
            Assert.Equal(Faction.Soviet, BluePrints.find(CommandType.CMD_BuildSquad, 2).faction);
            Assert.Equal(Faction.Global, BluePrints.find(CommandType.CMD_BuildSquad, 3).faction);
        }

        [Fact]
        public void badLinesThrowAndSecondLoadReplaces()
        {
            // A line with four fields throws some exception, and a non-numeric id throws
            // FormatException.
            Assert.ThrowsAny<Exception>(() => Data.load("1;112;sbps;german"));
            Assert.Throws<FormatException>(() => Data.load("x;112;sbps;german;a"));
            Data.load("1;112;sbps;german;a");
            // The second load replaces the first instead of adding to it, so id 1 is no longer
            // found.
            Data.load("2;112;sbps;german;b");
            Assert.Equal("<UNKNOWN>", BluePrints.find(CommandType.CMD_BuildSquad, 1).text);
            Assert.Equal("b", BluePrints.find(CommandType.CMD_BuildSquad, 2).text);
        }
    }

    /// <summary>
    /// Map command types to groups.
    /// </summary>
    public class CommandTypeMapTests
    {
        [Fact]
        public void mapsTypesAndGroups()
        {
            Assert.Equal("commander", CommandTypeMap.byKey(CommandType.PCMD_SetCommander));
            Assert.Equal(CommandType.PCMD_ConstructStructure, CommandTypeMap.byValue("ebps"));
        }

        [Fact]
        public void emptyGroupFirstTypeAndUnknownGroup()
        {
            Assert.Equal(string.Empty, CommandTypeMap.byKey(CommandType.SCMD_Move));
            Assert.Equal(CommandType.CMD_Upgrade, CommandTypeMap.byValue("upgrade"));
            Assert.Equal(CommandType.SCMD_Ability, CommandTypeMap.byValue("abilities"));
            Assert.Equal(CommandType.DBG_Pause, CommandTypeMap.byValue("nothing"));
        }
    }

    /// <summary>
    /// Decode a raw command and describe it.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void decodesHeader()
        {
            // Per the asserts: byte 0 is the type (112), 0x80 in byte 1 sets queued, bytes 3, 4
            // and 6 hold player, index and category, bytes 8 and 9 (7, 1) give object id 0x107,
            // and bytes 12 and 13 give id 42.
            byte[] data = { 112, 0x80, 0, 2, 5, 0, 0x10, 0, 7, 1, 0, 0, 0x2a, 0 };
            Command command = new Command(1003, 4, data);
            Assert.Equal(CommandType.CMD_BuildSquad, command.type);
            Assert.True(command.queued);
            Assert.Equal(2, command.playerId);
            Assert.Equal(5, command.index);
            Assert.Equal(0x10, command.category);
            Assert.Equal(0x107, command.objectId);
            Assert.Equal(42, command.id);
            // Tick 1003 at eight ticks per second gives 125.375 seconds.
            Assert.Equal(TimeSpan.FromSeconds(125.375), command.timeStamp);
            Assert.False(command.hasLocation);
        }

        [Fact]
        public void idOffsetFollowsCategory()
        {
            byte[] data = Data.raw(CommandType.CMD_BuildSquad, 20);
            // With category 1 the id is read one byte later, so 0x33 at byte 13 becomes the id
            // instead of 0x3300.
            data[6] = 1;
            data[13] = 0x33;
            Assert.Equal(0x33, new Command(0, 0, data).id);
        }

        [Fact]
        public void idSpecialValues()
        {
            // 0xc3 under CMD_Upgrade and 2001 under SCMD_Ability both read as 314, but 2001 under
            // CMD_Upgrade is kept, so the type decides.
            Assert.Equal(314, new Command(0, 0, Data.raw(CommandType.CMD_Upgrade, 14, 0xc3)).id);
            Assert.Equal(314, new Command(0, 0, Data.raw(CommandType.SCMD_Ability, 14, 2001)).id);
            Assert.Equal(2001, new Command(0, 0, Data.raw(CommandType.CMD_Upgrade, 14, 2001)).id);
            // A 13-byte command has no room for a two-byte id at 12 and reads as 0xFFFF.
            Assert.Equal(0xFFFF, new Command(0, 0, Data.raw(CommandType.CMD_Upgrade, 13)).id);
        }

        [Fact]
        public void locationAfterFirstValidMarker()
        {
            // Marker 12 fills 25 bytes exactly; markers at 16 and 17 must still give the same
            // three floats.
            Command atTwelve = new Command(0, 0, Data.raw(CommandType.SCMD_Move, 25, 0, 12));
            Assert.True(atTwelve.hasLocation);
            Assert.Equal((1.5f, 2.5f, -3f), (atTwelve.X, atTwelve.Y, atTwelve.Z));
            Command atSixteen = new Command(0, 0, Data.raw(CommandType.SCMD_Move, 29, 0, 16));
            Assert.Equal((1.5f, 2.5f, -3f), (atSixteen.X, atSixteen.Y, atSixteen.Z));
            Command ability = new Command(0, 0, Data.raw(CommandType.SCMD_Ability, 30, 0, 17));
            Assert.Equal((1.5f, 2.5f, -3f), (ability.X, ability.Y, ability.Z));
            Assert.False(new Command(0, 0, Data.raw(CommandType.SCMD_Move, 29)).hasLocation);
        }

        [Fact]
        public void describesNamedAndUnnamedCommands()
        {
            Data.load("42;112;sbps;german;Rifle Team");
            byte[] data = { 112, 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0x2a, 0 };
            Command named = new Command(1003, 0, data);
            Assert.Equal("Rifle Team", named.text);
            // The expected line holds the timestamp (tick 1003 is 00:02:05), the player, the
            // padded type, the hex id in parentheses and the text, then each raw byte as uppercase
            // hex after an apostrophe.
            Assert.Equal($"00:02:05; 2; {"CMD_BuildSquad",-37} ;'(2a);Rifle Team;'70 ;'00 ;'00 ;'02 ;'00 ;'00 ;'00 ;'00 ;'00 ;'00 ;'00 ;'00 ;'2A ;'00",
                named.ToString());
            Command move = new Command(8, 0, new byte[] { 78, 0, 0, 1, 0, 0, 0, 0, 0, 0 });
            Assert.Equal(string.Empty, move.text);
            // Tick 8 is 00:00:01; with no blueprint the id and text fields stay empty.
            Assert.Equal($"00:00:01; 1; {"SCMD_Move",-37};;;'4E ;'00 ;'00 ;'01 ;'00 ;'00 ;'00 ;'00 ;'00 ;'00", move.ToString());
        }
    }

    /// <summary>
    /// Hold a replay.
    /// </summary>
    public class ReplayTests
    {
        [Fact]
        public void holdsMapPlayersAndCommands()
        {
            Replay replay = new Replay("game.rec");
            replay.map.name = "Hills";
            replay.map.season = "winter";
            replay.Players.Add(new Player());
            replay.tickCount = 1003;
            replay.commands.Add(new Command(0, 0, Data.raw(CommandType.SCMD_Move, 10)));
            byte[] data = Data.raw(CommandType.SCMD_Move, 10);
            data[3] = 1;
            replay.commands.Add(new Command(8, 1, data));
            Assert.Single(replay.Players);
            // tickCount 1003 gives a whole 125 seconds, not the 125.375 of a command at that tick.
            Assert.Equal(TimeSpan.FromSeconds(125), replay.duration);
            Assert.Single(replay.commandsByPlayerId(1));
            Assert.Equal(8u, replay.commandsByPlayerId(1)[0].tick);
            // The expected string is the file name, then the map name and season, each followed by
            // a newline.
            Assert.Equal($"game.rec{Environment.NewLine}Hills winter{Environment.NewLine}", replay.ToString());
        }
    }
}
