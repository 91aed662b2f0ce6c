// Stand-in for FMODUnity.EventReference (FMOD for Unity): a serialized reference to an FMOD event,
// read for its Guid. Plain: the server plays no audio.
using System;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public FMOD.GUID Guid;
    }
}
