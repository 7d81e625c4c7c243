/*
 * Holds map metadata for a replay; ToString joins only the name and season, separated by one
 * space.
 */
namespace CoH2ReplayTools.Parser
{
    public class Map
    {
        public string fileName { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public uint width { get; set; }
        public uint height { get; set; }
        public string season { get; set; }
        public override string ToString()
        {
            return $"{name} {season}";
        }
    }
}
