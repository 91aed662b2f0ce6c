// Stand-in for MoreMountains.Tools.MMInformationAttribute (MoreMountains Tools): an inspector-only
// marker (shows a help box above a field in the Unity editor). No effect here.
using System;

namespace MoreMountains.Tools
{
    public class MMInformationAttribute : Attribute
    {
        public enum InformationType { Info }

        public string Message;
        public InformationType Type;
        public bool MessageAfterProperty;

        public MMInformationAttribute(string message, InformationType type, bool messageAfterProperty)
        {
            Message = message;
            Type = type;
            MessageAfterProperty = messageAfterProperty;
        }
    }
}
