using System;

namespace DralaLio.SpecialRules
{
    /// <summary>
    /// Presentation text of a rule announced during a match (extra time, golden goal). It is shown
    /// by clients; the server rules only keep it on their asset.
    /// </summary>
    [Serializable]
    public class RandomRulePresentation
    {
    }
}
