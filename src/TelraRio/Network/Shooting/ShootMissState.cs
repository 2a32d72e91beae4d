/*
 * Base shot message: owner Id, origin, direction and tracer type.
 */
using System;
using UnityEngine;

namespace TelraRio.Network.Shooting
{
  [Serializable]
  public class ShootMissState : IEncodable
  {
    public int ShootOwnerId;
    public Vector3 ShootPosition;
    public Vector3 ShootDirection;
    public TracerType TracerType;
  }
}
