// Stand-in for PathCreation.EndOfPathInstruction (Sebastian Lague's Path Creator): what a query
// past either end of a path does: Loop wraps around, Reverse goes back and forth, Stop clamps.
namespace PathCreation
{
    public enum EndOfPathInstruction
    {
        Loop,
        Reverse,
        Stop
    }
}
