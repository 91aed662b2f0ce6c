// Stand-in for MoreMountains.Tools.MMEventListener<T> (MoreMountains Tools, MMEventManager.cs):
// the interface a listener implements to receive events of type T from MMEventManager.
namespace MoreMountains.Tools
{
    public interface MMEventListener<T>
    {
        void OnMMEvent(T eventType);
    }
}
