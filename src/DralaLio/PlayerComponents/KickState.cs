/*
 * Names the stages of a kick: none, preparing, aim and release.
 */
namespace DralaLio.PlayerComponents
{
    public enum KickState
    {
        None,
        PreparingToKick,
        Aim,
        Release
    }
}
