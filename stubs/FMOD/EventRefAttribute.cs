// Stand-in for FMODUnity.EventRefAttribute (FMOD for Unity): an inspector-only marker on a string
// field holding an FMOD event path. No effect here.
using System;

namespace FMODUnity
{
    public class EventRefAttribute : Attribute
    {
    }
}
