using System;
using UnityEngine;

/// <summary>
/// The server clock. TimeMs counts the milliseconds of the engine's clock (Time) since Init, so it
/// follows the simulated frames; the tick length is fixed at TickRateMs.
/// </summary>
public class TimeData
{
    /// <summary>
    /// Length of one server tick in milliseconds.
    /// </summary>
    public const uint TickRateMs = 20;

    /// <summary>
    /// Length of one server tick in seconds.
    /// </summary>
    public static float TickRate => TickRateMs / 1000f;

    private double startTime;
    private bool running;

    /// <summary>
    /// Milliseconds since Init; 0 before Init and after Clear.
    /// </summary>
    public uint TimeMs
    {
        get
        {
            if (!running)
                return 0;
            return (uint)Math.Round((Time.timeAsDouble - startTime) * 1000.0);
        }
    }

    public void Init()
    {
        startTime = Time.timeAsDouble;
        running = true;
    }

    public void Clear()
    {
        startTime = 0;
        running = false;
    }
}
