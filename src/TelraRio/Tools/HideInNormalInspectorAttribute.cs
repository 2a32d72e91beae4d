using System;

namespace TelraRio.Tools
{
    /// <summary>
    /// Hides a serialized field from the normal inspector view; no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInNormalInspectorAttribute : Attribute
    {
    }
}
