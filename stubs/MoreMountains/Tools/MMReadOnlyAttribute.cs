// Stand-in for MoreMountains.Tools.MMReadOnlyAttribute (MoreMountains Tools): an inspector-only
// marker (shows a field read-only in the Unity editor). No effect here.
using System;

namespace MoreMountains.Tools
{
    public class MMReadOnlyAttribute : Attribute
    {
    }
}
