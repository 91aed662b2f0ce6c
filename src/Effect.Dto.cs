using DralaLio;

/// <summary>
/// Effect Base class
/// </summary>
public partial class Effect
{
    /// <summary>
    /// The base effect has no DTO and returns null.
    /// </summary>
    public virtual EffectDTO GetEffectDTO() { return null; }
}
