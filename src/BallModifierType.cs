/// <summary>
/// Kind of a ball modifier (ModifierData.bmType), listed on the ball and sent with its model.
/// </summary>
public enum BallModifierType
{
    None,
    Neutral,
    Spike,
    SpikeBall,
    NeutralSpike
}
