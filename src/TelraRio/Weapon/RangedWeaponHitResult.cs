using System;
using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// What the crosshair of a ranged weapon points at.
    /// </summary>
    [Serializable]
    public class RangedWeaponHitResult
    {
        public RaycastHit Hit;
        public bool IsHit;
        public Vector3 HitPoint;
        public HitEntity HitEntity;
    }
}
