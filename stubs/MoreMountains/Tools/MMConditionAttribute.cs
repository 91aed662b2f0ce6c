// Stand-in for MoreMountains.Tools.MMConditionAttribute (MoreMountains Tools): an inspector-only
// marker (shows a field only when a named bool is set). No effect here.
using System;

namespace MoreMountains.Tools
{
    public class MMConditionAttribute : Attribute
    {
        public string ConditionBoolean;
        public bool Hidden;

        public MMConditionAttribute(string conditionBoolean, bool hidden = false)
        {
            ConditionBoolean = conditionBoolean;
            Hidden = hidden;
        }
    }
}
