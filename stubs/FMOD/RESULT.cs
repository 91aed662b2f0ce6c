// Stand-in for FMOD.RESULT (FMOD Studio API): the result code of FMOD calls. Only OK is returned.
namespace FMOD
{
    public enum RESULT
    {
        OK
    }
}
