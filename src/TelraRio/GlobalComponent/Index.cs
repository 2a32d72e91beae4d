using System.Collections.Generic;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// A dictionary used as a lookup table.
    /// </summary>
    public class Index<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
