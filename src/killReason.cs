/// <summary>
/// Why a player died.
/// </summary>
public enum killReason
{
    outOfMap,
    hole,
    // HolesManager kills a player who falls into a hole with HOLE; LevelManagerServer keeps that body in place for hole.
    HOLE = hole,
    fallHole,
    fallVoid,
    goal,
    woodPole,
    SpikeBallKill,
    Explosion,
    Ghost,
    Flippkill,
    Knockback,
}
