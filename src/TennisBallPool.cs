/*
 * Alternates the serving team on each call to GetNextTeamToServe: after Red comes Blue, and any
 * other value is followed by Red.
 */
using UnityEngine;
using DralaLio.BallComponent;

public class TennisBallPool : BallPool
{
    public Team lastTeamServed;

    public Team GetNextTeamToServe()
    {
        if (lastTeamServed == Team.Red)
        {
            lastTeamServed = Team.Blue;
            return Team.Blue;
        }
        else
        {
            lastTeamServed = Team.Red;
            return Team.Red;
        }
    }
}
