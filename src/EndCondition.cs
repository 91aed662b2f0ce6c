using System;

/// <summary>
/// What ends a match; a mode may have several.
/// </summary>
[Flags]
public enum EndCondition
{
    onePlayerLeft = 1 << 0,
    achieveRoundGoal = 1 << 1,
}
