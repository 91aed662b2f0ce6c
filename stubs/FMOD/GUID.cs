// Stand-in for FMOD.GUID (FMOD Studio API): the id of an FMOD event. The server plays no audio,
// so it carries nothing.
namespace FMOD
{
    public struct GUID
    {
    }
}
