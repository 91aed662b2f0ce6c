/*
 * Keeps the level's bouncers in a list, adding each one at most once and emptying it on Reset.
 * GetBouncers hands back the stored list itself rather than a copy.
 */
using System.Collections.Generic;

public class BouncersManager
{
    public List<Bouncer> Bouncers;
    private LevelManagerServer levelManager;

    public BouncersManager(LevelManagerServer levelManager)
    {
        this.levelManager = levelManager;
        this.Bouncers = new List<Bouncer>();
    }

    public void AddBouncer(Bouncer bouncer)
    {
        if (!Bouncers.Contains(bouncer))
        {
            Bouncers.Add(bouncer);
        }
    }

    public void RemoveBouncer(Bouncer bouncer)
    {
        if (Bouncers.Contains(bouncer))
        {
            Bouncers.Remove(bouncer);
        }
    }

    public List<Bouncer> GetBouncers()
    {
        return Bouncers;
    }

    public void Reset()
    {
        Bouncers.Clear();
    }
}
