/*
 * Renders each outgoing message as text for the log. Send prefixes "[Sender] " to what
 * FormatMessage returns, and FormatMessage joins one FormatValue result per argument, recursing
 * into vectors, dictionaries and lists. ServerGS.Send also calls FormatMessage, so online log
 * lines look the same.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The sender used when no ServerGS is present. There is no client in this program, so each message
/// is written to the log as one line: "[Sender] Message(arg1, arg2, ...)".
/// </summary>
public class ServerSenderOffline : ServerSender
{
    protected override void Send(string message, params object[] args)
    {
        Debug.Log("[Sender] " + FormatMessage(message, args));
    }

    /// <summary>
    /// "Message(arg1, arg2, ...)", with collections written compactly: dictionaries as {1:3, 2:0},
    /// lists and arrays as [0,2,1], players by id, snapshots by tick and counts.
    /// </summary>
    public static string FormatMessage(string message, object[] args)
    {
        StringBuilder builder = new StringBuilder(message).Append('(');
        // A null args array gives just "Message()", the same as an empty one.
        for (int i = 0; args != null && i < args.Length; i++)
        {
            if (i > 0)
                builder.Append(", ");
            builder.Append(FormatValue(args[i]));
        }
        return builder.Append(')').ToString();
    }

    private static string FormatValue(object value)
    {
        // Case order matters. string must come before IEnumerable, or a string would print as a
        // list of chars. IDictionary must come before IEnumerable so dictionaries keep their
        // key:value form. The specific types must come before IFormattable, which Vector3 also
        // implements.
        switch (value)
        {
            case null:
                return "null";
            case string text:
                return text;
            case bool flag:
                return flag ? "true" : "false";
            case float number:
                // Prints at most two decimals, with a dot in any locale: 3f gives "3", 2.5f gives
                // "2.5" and 0.126f gives "0.13".
                return number.ToString("0.##", CultureInfo.InvariantCulture);
            case double number:
                return number.ToString("0.##", CultureInfo.InvariantCulture);
            case Vector3 v:
                return "(" + FormatValue(v.x) + ", " + FormatValue(v.y) + ", " + FormatValue(v.z) + ")";
            case Vector2 v:
                return "(" + FormatValue(v.x) + ", " + FormatValue(v.y) + ")";
            case PlayerMatch player:
                return player.PlayerId.ToString(CultureInfo.InvariantCulture);
            case PlayerMatchInfo info:
                return info.PlayerId.ToString(CultureInfo.InvariantCulture);
            case GameSnapshot snapshot:
                return "tick " + snapshot.TickId + ": " + snapshot.Players.Count + " players, "
                    + snapshot.Balls.Count + " balls, " + snapshot.Pickables.Count + " pickables";
            case GameSnapshotDelta delta:
                // BaselineTickId is printed only when HasBaseline is true, otherwise "none"; the
                // removed count sums players, balls and pickables.
                return "tick " + delta.TickId + " from " + (delta.HasBaseline ? delta.BaselineTickId.ToString(CultureInfo.InvariantCulture) : "none")
                    + ": " + delta.Players.Count + " players, " + delta.Balls.Count + " balls, " + delta.Pickables.Count + " pickables changed, "
                    + (delta.RemovedPlayers.Count + delta.RemovedBalls.Count + delta.RemovedPickables.Count) + " removed";
            case IDictionary dictionary:
                return "{" + string.Join(", ", dictionary.Keys.Cast<object>()
                    .Select(key => FormatValue(key) + ":" + FormatValue(dictionary[key]))) + "}";
            case IEnumerable items:
                // Lists use "," with no space, while dictionaries and arguments use ", ", e.g.
                // [0,2,1].
                return "[" + string.Join(",", items.Cast<object>().Select(FormatValue)) + "]";
            case IFormattable formattable:
                // Integers and enums land here; for integers, the invariant culture keeps the
                // output the same on any machine.
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString();
        }
    }
}
