namespace DralaLio
{
    /// <summary>
    /// Network form of an effect (Effect.GetEffectDTO); the base effect has none.
    /// </summary>
    public class EffectDTO
    {
    }
}
