/*
 * Bot states for holding the idol (holding, stolen, free) and for being jinxed.
 */
namespace DralaLio.PlayerComponents
{
    public enum BotIdolState
    {
        Holding,
        Stolen,
        Free
    }

    public enum BotJinxState
    {
        None,
        Jinxed,
        Other
    }
}
