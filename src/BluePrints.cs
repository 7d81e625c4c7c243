/*
 * Reads semicolon-separated records from a definition file into one static list and answers
 * lookups by command type and id. load must run before find, because the list stays null until
 * then.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CoH2ReplayTools.Parser
{
    /// <summary>
    /// static class for id - name mapping
    /// </summary>
    public static class BluePrints
    {
        private static List<BluePrint> items;

        public static void load(string defFileName)
        {           
            // Each load replaces all earlier records rather than adding to them.
            items = new List<BluePrint>();
            
            using StreamReader reader = new StreamReader(defFileName);
            string line;
            while( (line = reader.ReadLine()) != null)
            {
                // A line needs at least five fields: id, numeric type, group text, faction and
                // display text; fewer fields or a non-numeric id throws.
                string[] parts = line.Split(';');
                BluePrint item = new BluePrint();
                item.id = UInt32.Parse(parts[0]);
                item.type = (CommandType) UInt32.Parse(parts[1]);
                item.typeText = parts[2].Trim();

                // Only "german" and "soviet" (any case, trimmed) pick a faction; every other value
                // falls back to Global.
                switch (parts[3].Trim().ToLower())
                {
                    case "german":
                        item.faction = Faction.Ostheer;
                        break;

                    case "soviet":
                        item.faction = Faction.Soviet;
                        break;

                    default:
                        item.faction = Faction.Global;
                        break;
                }

                item.text = parts[4].Trim();

                items.Add(item);
            }
        }

        public static BluePrint find(CommandType type, uint commandId)
        {
            // Matching uses the group text, not the stored type, so CMD_Upgrade and SCMD_Upgrade
            // both map to "upgrade" and find the same records.
            BluePrint blueprint = items.Find(cd => cd.typeText == CommandTypeMap.byKey(type) && cd.id == commandId);
            return blueprint != null ? blueprint : new BluePrint();
        }

        private static int compareDefinitions(BluePrint cd1, BluePrint cd2)
        {
            int i = cd1.typeText.CompareTo(cd2.typeText);

            if (i == 0)
            {
               // Unsigned subtraction wraps, e.g. ids 3 and 5 give -2 after the cast, then sign
               // -1.
               int k = (int)(cd1.id - cd2.id);
                return k == 0 ? k : k / Math.Abs(k);
            }

            return i;
        }
    }
}
