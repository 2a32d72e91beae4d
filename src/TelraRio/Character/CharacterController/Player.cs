/*
 * Drives a player avatar. Each CharacterInput frame turns the avatar, sets its velocity, and
 * passes weapon switch, reload, attack, grenade and ability requests to the controllers cached in
 * Awake. Offline the avatar becomes the local player in Awake; online it does so in Start, and
 * only when AvatarManager reports it as local. Death takes at most one pooled ragdoll, which
 * Initialization returns to the pool. The entity id comes from AvatarManager's NPlayers map.
 */
using TelraRio.GlobalComponent;
using TelraRio.MiniMap;
using TelraRio.Network;
using TelraRio.Vehicle;
using TelraRio.Weapon;
using TelraRio.Enemy;
using UnityEngine;
using UnityEngine.AI;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// A player's avatar: moves by CharacterInput frames, holds weapons, and leaves a ragdoll on
    /// death.
    /// </summary>
    public class Player : Human
    {
        /// <summary>
        /// -1 means the layer has not been looked up yet, and Start resolves it once for each
        /// instance.
        /// </summary>
        protected int smallDynamicLayerNumber = -1;

        public string NickName;
        public float Speed = 5f;
        public float SprintSpeed = 8f;
        public bool WalkByDefault;
        public bool IsUnderWater;
        public float LastDamage;
        public float LastHighlightTime;
        public PlayerInteractVehicleStatus InteractVehicleStatus;
        public GameObject NetworkCollider;
        public GameObject RagdollPrefab;
        public WakeUper CurWakeUper;
        public AvatarMiniMapMark MiniMapMark;

        public Transformer TransformerController;
        public WeaponController weaponController;
        public InventoryController InventoryController;
        public CharacterAnimationController animController;
        public NavMeshAgent agent;

        private GameObject currentRagdoll;
        private bool lastHitIsHeadShot;
        private int lastSwitchWeapon;

        private void Awake()
        {
            TransformerController = GetComponent<Transformer>();
            weaponController = GetComponent<WeaponController>();
            InventoryController = GetComponent<InventoryController>();
            animController = GetComponent<CharacterAnimationController>();
            agent = GetComponent<NavMeshAgent>();
            if (!ClientManager.IsNetworkActiv)
                PlayerInteractionsManager.LocalPlayer = this;
        }

        protected override void Start()
        {
            if (smallDynamicLayerNumber == -1)
                smallDynamicLayerNumber = LayerMask.NameToLayer("SmallDynamic");

            MiniMapMark = GetComponentInChildren<AvatarMiniMapMark>();
            if (ClientManager.IsNetworkActiv && AvatarManager.Instance.IsLocal(this))
                PlayerInteractionsManager.LocalPlayer = this;
            base.Start();
        }

        public override ushort GetEntityId()
        {
            NPlayer nPlayer;
            // 0 stands for no id. A missing AvatarManager and a player absent from NPlayers both
            // give 0, and OnDie then skips the kill count.
            return AvatarManager.Instance && AvatarManager.Instance.NPlayers.TryGetValue(this, out nPlayer) ? nPlayer.Id : (ushort)0;
        }

        public override TelraRio.Weapon.Weapon GetCurrentWeapon()
        {
            return weaponController ? weaponController.CurrentWeapon : null;
        }

        public override void Initialization()
        {
            base.Initialization();
            // The old ragdoll goes back to the pool before the reference is cleared, so a
            // resurrected player can take a new one when it next dies.
            if (currentRagdoll)
                PoolManager.Instance.ReturnToPool(currentRagdoll);
            currentRagdoll = null;
        }

        public void Resurrect()
        {
            Initialization();
        }

        public override void OnHit(DamageType type, HitEntity owner, float damage, Vector3 hitPos, Vector3 hitVector, bool isHeadShot = false, TelraRio.Weapon.Weapon weapon = null)
        {
            // The flag is kept so that OnDie can report whether the last hit was a head shot.
            lastHitIsHeadShot = isHeadShot;
            base.OnHit(type, owner, damage, hitPos, hitVector, isHeadShot, weapon);
        }

        protected override void OnDie(HitEntity killer = null, TelraRio.Weapon.Weapon weapon = null)
        {
            base.OnDie(killer, weapon);
            // The server counts the kill for the scoreboard and the round's rewards.
            if (ClientManager.IsServer && global::Assets.Network.StatisticsManager.Instance && GetEntityId() != 0)
                global::Assets.Network.StatisticsManager.Instance.Fragged(killer as Player, GetEntityId(), lastHitIsHeadShot, weapon);
            // No ragdoll is taken without a prefab, or while one is already held, so a second
            // death call never spawns a second ragdoll.
            if (!RagdollPrefab || currentRagdoll)
                return;

            // The ragdoll takes the avatar's position and rotation but is not parented to it.
            currentRagdoll = PoolManager.Instance.GetFromPool(RagdollPrefab);
            currentRagdoll.transform.position = transform.position;
            currentRagdoll.transform.rotation = transform.rotation;
        }

        public GameObject GetCurrentRagdoll()
        {
            return currentRagdoll;
        }

        public Transform GetRagdollHips()
        {
            // The first Rigidbody on the ragdoll or its children serves as the hips. The result is
            // null when there is no ragdoll or no body.
            var hips = currentRagdoll ? currentRagdoll.GetComponentInChildren<Rigidbody>() : null;
            return hips ? hips.transform : null;
        }

        /// <summary>
        /// Marks the player as having just fired, e.g. to reveal it on the minimap.
        /// </summary>
        public void AvatarHighlighted()
        {
            LastHighlightTime = Time.time;
        }

        public bool GrenadeIsAvaible()
        {
            // Needs a weapon controller, a grenade weapon and at least one grenade.
            return weaponController && weaponController.Grenades && weaponController.Grenades.AmmoCount > 0;
        }

        /// <summary>
        /// Applies one input frame: facing, movement, weapon switch, reload, attack and ability.
        /// </summary>
        public void ProceedAction(CharacterInput input)
        {
            // Dead players, and players with any vehicle status other than OutVehicle, ignore the
            // input.
            if (IsDead || InteractVehicleStatus != PlayerInteractVehicleStatus.OutVehicle)
                return;

            // The height is dropped so the avatar turns only around the vertical axis. A zero
            // vector keeps the current rotation instead of handing LookRotation a zero direction.
            var look = new Vector3(input.LookPos.x, 0, input.LookPos.z);
            if (look != Vector3.zero)
                transform.rotation = Quaternion.LookRotation(look);

            // Movement follows facing. For example, MoveInput (1, 0) with sprint at the default
            // speeds gives 8 units per second along transform.right.
            var move = (transform.right * input.MoveInput.x + transform.forward * input.MoveInput.y) * (input.Sprint ? SprintSpeed : Speed);
            var body = GetComponent<Rigidbody>();
            // With a Rigidbody only the horizontal velocity is replaced, and the vertical part is
            // kept. Without one, the position moves by the fixed time step, which fits one call
            // per physics step.
            if (body)
                body.velocity = new Vector3(move.x, body.velocity.y, move.z);
            else
                transform.position += move * Time.fixedDeltaTime;

            // Without a weapon controller, the ability step below is skipped as well.
            if (!weaponController)
                return;
            // A switch repeated until it is confirmed is taken once, in the first input that asks for it.
            if (input.SwitchWeapon != 0 && lastSwitchWeapon == 0 && weaponController.Weapons.Length > 0)
                weaponController.InitWeapon((weaponController.currentWeaponIndex + input.SwitchWeapon + weaponController.Weapons.Length) % weaponController.Weapons.Length);
            // The value is stored every frame, so another switch needs an input with SwitchWeapon
            // 0 in between.
            lastSwitchWeapon = input.SwitchWeapon;

            var ranged = weaponController.CurrentWeapon as RangedWeapon;
            // Reload applies only to ranged weapons, because the as cast gives null for any other
            // weapon.
            if (input.Recharge && ranged)
                ranged.RechargeCall(true);
            // The attack is aimed at LookPos and happens only when the animation state allows
            // shooting.
            if (input.Attack && animController.CanShootInCurrentState)
                weaponController.Attack(input.LookPos);
            if (input.Grenade && GrenadeIsAvaible())
                weaponController.Grenades.Attack(this, input.LookPos);

            // A client's ability starts with the server's AbilityState (AbilityStateProcessor), not with its input, so it
            // ends no sooner than the server's.
            var abilityController = GetComponent<AbilityController>();
            if (input.DoAbility && abilityController && abilityController.CanUse() && (!ClientManager.IsNetworkActiv || ClientManager.IsServer))
                abilityController.UseAbility();
        }
    }
}
