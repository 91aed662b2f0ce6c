// Stand-in for MoreMountains.Feedbacks.MMCameraShakeEvent (MoreMountains Feedbacks): asks the
// cameras to shake. The server has no camera, so Trigger does nothing. It takes the two forms the
// code calls: (duration, amplitude, frequency) and (..., infinite, channel).
namespace MoreMountains.Feedbacks
{
    public struct MMCameraShakeEvent
    {
        public static void Trigger(float duration, float amplitude, float frequency, bool infinite = false, int channel = 0)
        {
        }
    }
}
