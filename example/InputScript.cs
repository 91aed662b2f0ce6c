using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The scripted player's controller during play. One line per span of ticks, counted from the
/// start of Running (50 ticks a second):
///     FROM[-TO] [X,Y] [kick] [roll] [third]    # comment
/// X,Y is the stick (-1..1, y forward); kick and roll are held over the span: pressed on its first
/// tick, released after its last; third is pressed on the span's first tick. "loop N" replays the
/// script every N ticks. A tick no line covers is the idle controller; where lines overlap, the
/// later one wins.
/// </summary>
public class InputScript
{
    public const string Default = @"# walk, roll and kick, every 8 s
loop 400
0-40      1,0          # walk right
40-80     0,1          # walk forward
80-130    -1,0 roll    # charge a roll, aiming left
130-140   -1,0         # let go: dash
150       third        # press the third button (flippers swing)
170-175   kick         # kick what is in front
200-240   0,-1
240-290   1,0.5 roll
290-300   1,0.5
320-325   kick
340-380   -1,-1
380-385   kick
";

    private struct Span
    {
        public int From, To;
        public Vector2 Stick;
        public bool Kick, Roll;
        public bool Third;
    }

    private readonly List<Span> spans = new List<Span>();
    private int loop;

    /// <summary>
    /// Reads a script; each line it cannot read is reported through warn and skipped, and each
    /// word it does not know is reported and ignored.
    /// </summary>
    public static InputScript Parse(string text, Action<string> warn)
    {
        InputScript script = new InputScript();
        string[] lines = text.Replace("\r", "").Split('\n');
        for (int n = 0; n < lines.Length; n++)
        {
            string line = lines[n];
            int hash = line.IndexOf('#');
            if (hash >= 0)
                line = line.Substring(0, hash);
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            string where = "[Input] line " + (n + 1) + ": ";
            if (words[0] == "loop")
            {
                if (words.Length != 2 || !int.TryParse(words[1], out script.loop) || script.loop <= 0)
                {
                    warn(where + "'loop' needs a tick count (line ignored)");
                    script.loop = 0;
                }
                continue;
            }
            Span span = new Span();
            string[] range = words[0].Split('-');
            if (!int.TryParse(range[0], out span.From) || span.From < 0
                || range.Length > 2 || (range.Length == 2 && (!int.TryParse(range[1], out span.To) || span.To < span.From)))
            {
                warn(where + "'" + words[0] + "' is not a tick or FROM-TO (line ignored)");
                continue;
            }
            if (range.Length == 1)
                span.To = span.From;
            for (int w = 1; w < words.Length; w++)
            {
                string word = words[w].ToLowerInvariant();
                string[] xy = word.Split(',');
                if (word == "kick")
                    span.Kick = true;
                else if (word == "roll")
                    span.Roll = true;
                else if (word == "third")
                    span.Third = true;
                else if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                    span.Stick = Vector2.ClampMagnitude(new Vector2(x, y), 1f);
                else
                    warn(where + "unknown '" + words[w] + "' (ignored)");
            }
            script.spans.Add(span);
        }
        return script;
    }

    private Span At(int tick)
    {
        Span found = new Span();
        if (tick < 0)
            return found;
        if (loop > 0)
            tick %= loop;
        foreach (Span span in spans)
        {
            if (tick >= span.From && tick <= span.To)
                found = span;
        }
        return found;
    }

    /// <summary>
    /// The controller's input on a tick of play: held buttons, and their press and release edges
    /// against the tick before.
    /// </summary>
    public TickInput Input(int tick)
    {
        Span now = At(tick);
        Span before = At(tick - 1);
        return new TickInput
        {
            MoveX = now.Stick.x,
            MoveY = now.Stick.y,
            Move = now.Stick,
            Kick = now.Kick,
            KickDown = now.Kick && !before.Kick,
            KickUp = !now.Kick && before.Kick,
            Roll = now.Roll,
            RollDown = now.Roll && !before.Roll,
            RollUp = !now.Roll && before.Roll,
            ThirdDown = now.Third && !before.Third,
        };
    }
}
