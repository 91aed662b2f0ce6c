// Stand-in for FMOD.Studio.System (FMOD Studio API): the Studio system that holds global
// parameters. The server plays no audio, so setting a parameter does nothing and returns OK.
namespace FMOD.Studio
{
    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return RESULT.OK;
        }
    }
}
