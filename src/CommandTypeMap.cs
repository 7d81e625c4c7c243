/*
 * Maps each command type that carries a blueprint id to the group name stored in definition
 * records, with reverse lookup by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoH2ReplayTools.Parser
{
    /// <summary>
    /// command - bluePrint group mapping
    /// </summary>
    public static class CommandTypeMap
    {
        static Dictionary<CommandType, string> map = new Dictionary<CommandType, string>()
        {
            {CommandType.CMD_BuildSquad, "sbps"},
            {CommandType.CMD_Upgrade, "upgrade"},
            {CommandType.SCMD_Upgrade, "upgrade"},
            {CommandType.SCMD_Ability, "abilities"},
            {CommandType.PCMD_SetCommander, "commander"},
            {CommandType.PCMD_Ability, "abilities"},
            {CommandType.PCMD_ConstructStructure, "ebps"}
        };

        public static string byKey(CommandType ct)
        {
            // Types missing from the table yield an empty string.
            return map.TryGetValue(ct, out string result) ? result : String.Empty;
        }

        public static CommandType byValue(string value)
        {
            // Returns the first matching pair enumerated, so a shared group such as "abilities"
            // gives one of its two types; unknown names yield default(CommandType).
            return map.FirstOrDefault(kv => kv.Value == value).Key;
        }
    }
}
