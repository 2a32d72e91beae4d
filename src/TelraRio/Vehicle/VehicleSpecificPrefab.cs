using System;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// What kind of vehicle a prefab is.
    /// </summary>
    [Serializable]
    public class VehicleSpecificPrefab
    {
        public VehicleList Name;
    }
}
