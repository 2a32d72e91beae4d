/*
 * Syncs a player's ability use. GetEntity reports the ability's progress, whether it is in use or
 * about to be triggered by input, and a rising increment. ApplyEntity on the receiver drops stale
 * states, aligns progress, and starts either the swing animation or the ability itself, depending
 * on how far the sender's use has progressed.
 */
namespace TelraRio.Network.NState
{
    using TelraRio.Character;

    using UnityEngine;

    public class AbilityStateProcessor : NStateProcessor<AbilityState>
    {
        public BaseNStateProcessor SubProcessor;

        private AbilityController abilityController;

        private RemoteControllerCharacter remoteControllerCharacter;

        private byte increment;
        private const float swingTime = 0.1f;

        private void Awake()
        {
            this.abilityController = GetComponent<AbilityController>();
            this.remoteControllerCharacter = GetComponent<RemoteControllerCharacter>();
        }

        public override ushort GetId()
        {
            // Returns 0 while the player is missing or not yet registered with AvatarManager.
            if (this.remoteControllerCharacter == null || this.remoteControllerCharacter.Player == null
                                                       || !AvatarManager.Instance.NPlayers.ContainsKey(
                                                           this.remoteControllerCharacter.Player))
            {
                return 0;
            }

            return AvatarManager.Instance.NPlayers[this.remoteControllerCharacter.Player].Id;
        }

        public override void ApplyEntity(AbilityState entity)
        {
            if (this.LastSyncEntity != null && !CheckIncrement(entity.Increment, this.LastSyncEntity.Increment))
            {
                return;
            }

            // Progress is copied only when strictly between 0 and 1.
            if (entity.AbilityNormolizedTime > 0f && entity.AbilityNormolizedTime < 1f)
            {
                this.abilityController.SetProceedTime(entity.AbilityNormolizedTime);
            }

            // Use is triggered only when the receiver's inventory reports the named ability.
            if (entity.IsUse && this.remoteControllerCharacter.Player.InventoryController.ActualInfoOfAbility(entity.AbilityName))
            {
                // Early in the use (progress below 0.1) and with the controller's UseAbility flag
                // set, only the animation plays; later progress starts the ability directly. For
                // example, 0.05 with the flag plays the animation, while 0.4 calls UseAbility on
                // the controller.
                if (entity.AbilityNormolizedTime < swingTime && this.remoteControllerCharacter.UseAbility)
                {
                    this.remoteControllerCharacter.Player.animController.UseAbility();
                }
                else if (entity.AbilityNormolizedTime > 0f)
                {
                    this.abilityController.UseAbility();
                }

                // The flag is cleared after every applied use, so the animation triggers only
                // once.
                this.remoteControllerCharacter.UseAbility = false;
            }

            this.LastSyncEntity = entity;
        }

        public override AbilityState GetEntity()
        {
            this.increment++;
            return new AbilityState()
            {
                Id = this.GetId(),
                AbilityNormolizedTime = this.abilityController.GetProceedTime(),
                IsUse = this.abilityController.IsUsig() || (this.remoteControllerCharacter.LastInput != null && this.remoteControllerCharacter.LastInput.DoAbility && this.abilityController.CanUse()),
                Increment = this.increment,
                AbilityName = this.abilityController.GetAbilityName()
            };
        }

        /// <summary>
        /// Nothing happens when ability states stop arriving.
        /// </summary>
        protected override void OnTimeoutAction()
        {
        }
    }
}
