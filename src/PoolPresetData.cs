using System;

/// <summary>
/// Ball supply for one player count: how many balls to keep on stage and how long to wait between
/// spawns (seconds of tick time).
/// </summary>
[Serializable]
public class PoolPresetData
{
    public int minBallCount = 2;
    public int targetedBallCount = 4;
    public int maxBallCount = 6;

    public float minDelayBetweenSpawn = 1f;
    public float delayBetweenSpawn = 2f;
    public float maxDelayBetweenSpawn = 4f;
}
