namespace CoH2ReplayTools.Parser
{
    /// <summary>
    /// faction of a blueprint or command; Global is the default
    /// </summary>
    public enum Faction
    {
        Global,
        Ostheer,
        Soviet
    }
}
