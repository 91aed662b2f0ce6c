/*
 * Reads the command line into MatchOptions, runs one match through MatchHost.Run with
 * Console.WriteLine as its output, and turns the outcome into an exit code: 0 when the match
 * reached game over, 1 when it did not, and 2 for a bad argument or an unreadable input file.
 */
using System;
using System.IO;

/// <summary>
/// dotnet run --project example -- MODE [--players N] [--bots N] [--seed S] [--input SCRIPT]
///     [--max-score N] [--time S] [--random] [--bot-level Easy|Medium|Hard] [--snapshots] [--online] [--max-frames N]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        MatchOptions options = new MatchOptions();
        try
        {
            // The mode must come first; an argument starting with "-" here is treated as a
            // misplaced option.
            if (args.Length == 0 || args[0].StartsWith("-"))
                throw new ArgumentException("the first argument is the mode");
            options.Mode = args[0];
            for (int i = 1; i < args.Length; i++)
            {
                // Value moves i onto the value it consumes, so the loop then skips it; an option
                // at the end of args throws.
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                // args[i - 1] names the option because Value has already advanced i; for "--bots
                // x" the message names --bots.
                int Number() => int.TryParse(Value(), out int n) ? n : throw new ArgumentException(args[i - 1] + " needs a number");
                switch (args[i])
                {
                    case "--players": options.Players = Number(); break;
                    case "--bots": options.Bots = Number(); break;
                    case "--seed": options.Seed = Number(); break;
                    case "--max-score": options.MaxScore = Number(); break;
                    case "--time": options.Time = Number(); break;
                    case "--random": options.Random = true; break;
                    case "--max-frames": options.MaxFrames = Number(); break;
                    case "--input": options.InputScript = File.ReadAllText(Value()); break;
                    // Parsing ignores case, so "hard" gives Hard; an unknown level throws an
                    // ArgumentException, which the catch below reports.
                    case "--bot-level": options.BotLevel = Enum.Parse<BotLevel>(Value(), true); break;
                    case "--snapshots": options.Snapshots = true; break;
                    case "--online": options.Online = true; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            MatchResult result = MatchHost.Run(options, Console.WriteLine);
            return result.GameOver ? 0 : 1;
        }
        catch (Exception e) when (e is ArgumentException || e is IOException)
        {
            // Only argument and I/O errors land here (a missing --input file is an IOException);
            // any other exception from the match is not caught.
            Console.Error.WriteLine("error: " + e.Message);
            Console.Error.WriteLine("usage: dotnet run --project example -- MODE [--players N] [--bots N] [--seed S] [--input SCRIPT]"
                + " [--max-score N] [--time S] [--random] [--bot-level Easy|Medium|Hard] [--snapshots] [--online] [--max-frames N]");
            return 2;
        }
    }
}
