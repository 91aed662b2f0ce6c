/// <summary>
/// Kind of a ball modifier (ModifierData.bmType), listed on the ball and sent with its model.
/// </summary>
public enum BallModifierType
{
    None,
    Neutral,
    Spike,
    SpikeBall,
    NeutralSpike,
    // The hot potato a ball carries from its holder (the HotPotato modifier data's bmType).
    HotPotato
}
