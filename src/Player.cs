namespace CoH2ReplayTools.Parser
{
    /// <summary>
    /// replay player
    /// </summary>
    public class Player
    {
    }
}
