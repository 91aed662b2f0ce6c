// Stand-in for FMODUnity.RuntimeManager (FMOD for Unity): gives the Studio system. Plain: the
// server plays no audio.
namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem
        {
            get { return default(FMOD.Studio.System); }
        }
    }
}
