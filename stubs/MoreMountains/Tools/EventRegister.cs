// Stand-in for MoreMountains.Tools.EventRegister (MoreMountains Tools, MMEventManager.cs): the
// extension methods a listener uses to register with and leave MMEventManager. They serve both
// forms the code uses: this.MMEventStartListening<T>() and EventRegister.MMEventStartListening(this).
namespace MoreMountains.Tools
{
    public static class EventRegister
    {
        public static void MMEventStartListening<T>(this MMEventListener<T> caller) where T : struct
        {
            MMEventManager.AddListener<T>(caller);
        }

        public static void MMEventStopListening<T>(this MMEventListener<T> caller) where T : struct
        {
            MMEventManager.RemoveListener<T>(caller);
        }
    }
}
