using TelraRio.Enemy;
using UnityEngine;
using TelraRio.Character.CharacterController;

namespace TelraRio.Network.Shooting
{
    /// <summary>
    /// A proxy collider of a shootable entity: an exact hit box, or a larger target box that
    /// triggers the lag compensation before the real test.
    /// </summary>
    public class NetworkHitBox : MonoBehaviour
    {
        public HitEntity HitEntity;
        public float DamageMultipler = 1f;
        public bool IsHead;
        public BodyPartDamageReciever DamageReciever;
        public bool IsHitCollider;
    }
}
