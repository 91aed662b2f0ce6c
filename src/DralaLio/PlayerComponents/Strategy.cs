/*
 * Lists the strategies that can be selected and the kinds of target they aim at: ball, player,
 * spike, idol, hide or none.
 */
namespace DralaLio.PlayerComponents
{
    public enum Strategy
    {
        None,
        Attack,
        PinkBall,
        EscapeIdol,
        EscapeJinx,
        Wander,
        Spike,
        Annoy,
        DefenseFootball,
        DefenseTennis
    }

    public enum TargetType
    {
        Ball,
        Player,
        Spike,
        Idol,
        None,
        Hide
    }
}
