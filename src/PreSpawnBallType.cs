/// <summary>
/// The type of ball a pool spawns.
/// </summary>
public enum PreSpawnBallType
{
    None,
    SpikeBall,
    GoldenBall,
    // TennisSpecialRules requests the golden ball pool as PreSpawnGolden; BallPool registers it as GoldenBall.
    PreSpawnGolden = GoldenBall,
    Rainbow,
    Football,
}
