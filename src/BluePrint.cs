/*
 * Holds one lookup record pairing a numeric id and blueprint group with a faction and display
 * text; ToString returns only the text.
 */
namespace CoH2ReplayTools.Parser
{
    /// <summary>
    /// id - name mapping entry
    /// </summary>
    public class BluePrint
    {
        public uint id;
        public CommandType type;
        public string typeText;

        public override string ToString()
        {
            return $"{text}";
        }

        public Faction faction = Faction.Global;
        /// <summary>
        /// A lookup that finds no matching record returns a fresh instance, so this default text is
        /// what unmatched commands display.
        /// </summary>
        public string text = "<UNKNOWN>";

        public BluePrint()
        {
        }
    }
}
