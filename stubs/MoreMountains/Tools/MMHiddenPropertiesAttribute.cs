// Stand-in for MoreMountains.Tools.MMHiddenPropertiesAttribute (MoreMountains Tools): an
// inspector-only marker (hides the named inherited fields in the Unity editor). No effect here.
using System;

namespace MoreMountains.Tools
{
    public class MMHiddenPropertiesAttribute : Attribute
    {
        public string[] PropertiesNames;

        public MMHiddenPropertiesAttribute(params string[] propertiesNames)
        {
            PropertiesNames = propertiesNames;
        }
    }
}
