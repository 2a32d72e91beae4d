using System;

namespace Network.BitUtils
{
    /// <summary>
    /// The axes a vector or rotation encoding writes.
    /// </summary>
    [Flags]
    public enum EncodeAngleAxis
    {
        X = 1,
        Y = 2,
        Z = 4,
        XY = X | Y,
        XZ = X | Z,
        YZ = Y | Z,
        XYZ = X | Y | Z
    }
}
