/*
 * Keeps a player character consistent between the client that owns it and the server. On the
 * owning client, InputSnapShot calls GenerateInputState, which numbers each input, stores the
 * predicted state in syncStates under that increment and builds the CharacterState to send.
 * ApplyInputState consumes a received input, the server records its own pose for each input
 * increment, and GetEntity reports that pose with health, weapon and death data. On the client,
 * ApplyEntity applies those fields, CalculateSyncError turns the gap to the matching prediction
 * into syncShift and syncTurn, and СompensateSyncError works that gap off step by step.
 * InventoryStateProcessor mirrors five fixed inventory slots.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;
using static Assets.Network.DebugManager;
using LiteNetLib.Utils ;
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Network.NState;
using TelraRio.Vehicle ;
using TelraRio.Weapon;
using UnityEngine ;
using Random = System.Random;

namespace TelraRio.Network.NState
{
	public class CharacterStateProcessor : NStateProcessor<CallbackCharacterState>
	{
		private      const float            PositionMiddleError           = 2.0f ;
		/// <summary>
		/// Максимальное расстояние, при котором применяется компенсация
		/// синхронизации и взадвива
		/// </summary>
		private      const float            PositionMaxError              = 5.0f ;
		private const float PositionBigError = 20.0f;
		/// <summary>
		/// Минимальное расстояние, при котором начинается компенсация
		/// синхронизации
		/// </summary>
		private      const float            PositionMinError              = 0.1f;
		/// <summary>
		/// Минимальное соотействие угла, при котором проиходит компенсация
		/// синхронизации
		/// </summary>
		private      const float            RotationMinError              = 5.0f;
		/// <summary>
		/// Below this rigidbody speed, СompensateSyncError scales its position blend by the speed
		/// instead of by the size of the error.
		/// </summary>
		private      const float            SpeedToSlowLerp               = 0.3f ;
		private      const float            PositionErrorToСompensate     = 0.1f ;
		/// <summary>
		/// Скорость компенсации синхронизации угла пловорота
		/// </summary>
		private      const float            RotationLerpRate              = 1.0f;
		private      const float            PositionLerpRate              = 0.5f ;
		/// <summary>
		/// Used only for the height blend while ActualState reports the character on the ground.
		/// </summary>
		private      const float            PositionSlowLerpRate          = 0.07f;
		/// <summary>
		/// A health change larger than this is stored as LastDamage: a current 100 against a server
		/// 92 gives 8, which is recorded.
		/// </summary>
		private      const int              MinHPDifferenceToLastDamage   = 5 ;
		/// <summary>
		/// limitMulter = speed / maxSpeed * 3 + 1, so it runs from 1 at rest to 4 at the highest
		/// speed seen, for example 2.5 at half of it.
		/// </summary>
		private      const float            MaxLimitMulter                = 3   ;
		/// <summary>
		/// The last server state that passed the increment check. It is null before the first one,
		/// after death and after a timeout, which turns off input steering and the grounded height
		/// blend.
		/// </summary>
		public       CallbackCharacterState ActualState ;
		/// <summary>
		/// The previous state received while out of a vehicle. ApplyEntity needs it before it
		/// accepts anything, so the very first server state only fills it in.
		/// </summary>
		private      CallbackCharacterState LastState ;
		/// <summary>
		/// Scales the distance thresholds and blend rates of the sync code.
		/// </summary>
		public       float                  Sizes     = 1.0f ;
		private      bool isInit = false ;
		private CharacterInput      currentInput ;
		private Rigidbody           rBody ;
		private RemoteControllerCharacter remoteControllerCharacter ;
		/// <summary>
		/// The correction still owed: the position and rotation gap to the server that has not yet
		/// been applied to the transform.
		/// </summary>
		private Vector3                                        syncShift                 = Vector3.zero ;
		private Quaternion                                     syncTurn                  = Quaternion.identity ;
		private CallbackCharacterState                         callbackCharacterStateToSend ;
		/// <summary>
		/// Client predictions keyed by their input increment, each compared with the server state
		/// that carries the same increment.
		/// </summary>
		private Dictionary<short, CallbackCharacterState> syncStates = new Dictionary<short, CallbackCharacterState>() ;
		private WeaponController                          weaponController ;
		private CharacterState lastInputState ;
		private bool           isStart  = false ;
		private float          speed ;
		private float limitMulter ;
		private float maxSpeed ;
		private DebugObjectsInstantiate       ObjectsInstantiate  = new DebugObjectsInstantiate() ;
		/// <summary>
		/// Starts at byte.MaxValue so that the first input triggers a server snapshot, unless its
		/// increment is 255.
		/// </summary>
		private byte                          lastInputIncrement  = byte.MaxValue ;
		private ushort                        id ;
		/// <summary>
		/// Counts consecutive inputs without movement or sprint while the character is away from
		/// the server position.
		/// </summary>
		private int                           compensateInputCounter ;
		private Transformer                   transformer ;
		private int                           switchWeaponOnServer ;

		public void Awake()
		{
			remoteControllerCharacter = GetComponent<RemoteControllerCharacter>() ;
			weaponController          = GetComponent<WeaponController>() ;
			transformer               = GetComponent<Transformer>() ;
		}

		public void ApplyInputState( CharacterState input )
		{
			// Adopts the client's increment and keeps a minimal LastSyncEntity, so the server's
			// GetEntity can echo WeaponNeedRecharge back.
			Increment               = input.Increment ;
			input.Input.Increment   = input.Increment ;
			LastSyncEntity          = new CallbackCharacterState()
									  {
										  Id                   = input.Id,
										  Increment            = input.Increment,
										  WeaponNeedRecharge   = input.WeaponNeedRecharge
									  } ;
			if ( input.WeaponNeedRecharge && IsSuitableWeapon() && weaponController.CurrentWeapon.gameObject.activeInHierarchy ) {
				( ( RangedWeapon ) weaponController.CurrentWeapon ).RechargeCall( true ) ;
			}

			// Entry is honoured only while out of a vehicle. Once the transformation finishes, the
			// vehicle's client processor is bound to this client and registered with the priority
			// controller, and it is unregistered again before the processor returns to the pool.
			if ( input.GetInVehicle && remoteControllerCharacter.Player.InteractVehicleStatus.Equals( Character.CharacterController.PlayerInteractVehicleStatus.OutVehicle ) ) {
				remoteControllerCharacter.Reset() ;
				transformer.ServerTransformation(TransformerStatus.Vehicle, () => {
					VehiclePriorityController  priorityController          = transformer.InitedVehicle.GetComponent<VehiclePriorityController>() ;

					VehicleClientStateProcessor vehicleClientStateProcessor = transformer.InitedVehicle.GetComponentInChildren<VehicleClientStateProcessor>() ;
					vehicleClientStateProcessor.SetClient( ControledClient ) ;
					priorityController.InitSpecificProcessor( vehicleClientStateProcessor ) ;

					PoolManager.Instance.AddBeforeReturnEvent( vehicleClientStateProcessor, poolingObject => {
						priorityController.DeInitSpecificProcessor() ;
					} ) ;
				} ) ;
			}
			// Exit is honoured only while in a vehicle.
			if ( input.GetOutVehicle && remoteControllerCharacter.Player.InteractVehicleStatus.Equals( Character.CharacterController.PlayerInteractVehicleStatus.InVehicle ) ) {
				transformer.ServerTransformation( TransformerStatus.Robot, null ) ;
				remoteControllerCharacter.InputsQueue.Clear() ;
			}

			// Attack is folded into Aim and then cleared, so the remote controller gets aiming but
			// never an attack through this path.
			input.Input.Aim    = input.Input.Attack || input.Input.Aim ;
			input.Input.Attack = false ;
			remoteControllerCharacter.AddInput( input.Input ) ;
			switchWeaponOnServer = input.Input.SwitchWeapon ;
		}

		public void ClearSyncList() {
			// Drops all predictions and the pending position shift; the pending rotation in
			// syncTurn is kept.
			if ( syncStates.Count > 0 ) {
				syncStates.Clear() ;
			}
			syncShift = Vector3.zero ;
		}

		public CharacterState GetInputState() {
			if ( lastInputState == null ) {
				GenerateInputState( remoteControllerCharacter.LastInput ) ;
			}

			return lastInputState ;
		}

		public override void SetClient( ClientId client ) {
			// Components are looked up here as well as in Awake, so they are set whichever of the
			// two runs first.
			remoteControllerCharacter                = GetComponent<RemoteControllerCharacter>() ;
			weaponController                         = GetComponent<WeaponController>() ;
			base.SetClient( client ) ;
			remoteControllerCharacter.Remote = true ;
		}

		public void InputSnapShot( CharacterInput input ) {
			if ( input == null ) {
				return ;
			}
			// The server snapshots its pose once per distinct input increment; repeats of the same
			// increment are ignored.
			if ( ClientManager.IsServer && lastInputIncrement != input.Increment ) {
				GenerateCallbackCharacterState( input ) ;
				lastInputIncrement = input.Increment ;
			}
			if ( !ClientManager.IsServer && AvatarManager.Instance.IsLocal( remoteControllerCharacter.Player ) ) {
				GenerateInputState( input ) ;
			}
		}

		public CharacterInput ModifyInputToСompensate( CharacterInput input ) {
			CharacterInput modifyedInput = input ;
			if ( ActualState == null ) {
				return modifyedInput ;
			}
			// An idle input (no move, no sprint, not under water) made while more than
			// PositionMinError * Sizes from the server position extends the streak; any other
			// input resets it.
			if ( modifyedInput.MoveInput.magnitude == 0 && modifyedInput.Sprint == false && Vector3.Distance( transform.position, ActualState.Position ) > PositionMinError * Sizes && !remoteControllerCharacter.Player.IsUnderWater )
			{
				compensateInputCounter ++ ;
			}
			else {
				compensateInputCounter = 0 ;
			}
			// Steering starts once the streak outlasts the increment gap. If DifferenceIncrement
			// returns 3, the fourth idle input in a row is the first to be redirected toward
			// ActualState.Position, with the distance divided by Sizes.
			if ( compensateInputCounter > DifferenceIncrement( Increment, ActualState.Increment ) && compensateInputCounter > 0 ) {
				remoteControllerCharacter.ChangeCharacterInput( ref modifyedInput, ActualState.Position, Vector3.Distance( transform.position, ActualState.Position ) / Sizes ) ;
			}

			return modifyedInput ;
		}

		/// <summary>
		/// Records the server's pose at the moment this input arrived, tagged with the input's
		/// increment, for GetEntity to report.
		/// </summary>
		private void GenerateCallbackCharacterState( CharacterInput input ) {
			callbackCharacterStateToSend = new CallbackCharacterState()
										   {
												Position  = transform.position,
												Rotation  = transform.rotation,
												Velocity  = GetRigidbody().velocity,
												Increment = input.Increment
										   } ;
		}

		private void GenerateInputState( CharacterInput input ) {
			if ( input == null ) {
				input = new CharacterInput() ;
			}
			// Increment is raised before the prediction is stored, so the stored state and the
			// sent CharacterState carry the same number; an existing key is overwritten.
			Increment ++ ;
			CharacterInput inputForSend = input.Copy() ;
			currentInput = inputForSend ;
			if ( !syncStates.ContainsKey( ( short ) Increment ) ) {
				syncStates.Add( ( short ) Increment, GetEntity() ) ;
			}
			else {
				syncStates[ ( short ) Increment ] = GetEntity() ;
			}
			currentInput.RagdollStatus = remoteControllerCharacter.ReplaceOnRagdoll == false ? PLayerRagdollStatus.Standing : PLayerRagdollStatus.Ragdolled ;
			lastInputState             = new CharacterState()
										 {
											 Id                   = GetId(),
											 Increment            = Increment,
											 Input                = currentInput,
											 GetInVehicle         = remoteControllerCharacter.GetInVehicle,
											 GetOutVehicle        = remoteControllerCharacter.GetOutVehicle,
											 WeaponNeedRecharge   = remoteControllerCharacter.WeaponNeedRecharge
										 } ;
		}

		public override ushort GetId() {
			// Returns 0 while the player is not registered; otherwise it also caches id, which
			// ClientUpdate uses to check ownership.
			if ( remoteControllerCharacter == null ||
				 remoteControllerCharacter.Player == null ||
				 !AvatarManager.Instance.NPlayers.ContainsKey( remoteControllerCharacter.Player ) ) {
				return 0 ;
			}
			return id = AvatarManager.Instance.NPlayers[remoteControllerCharacter.Player].Id ;
		}

		public override void ApplyEntity( CallbackCharacterState entity ) {
			if(IsDebug)
				ObjectsInstantiate.DebugInstantiateCube( entity.Position, entity.Rotation,10);
			ActionTimer =  ActionTime ;
			// Only states that pass the increment check against LastState apply weapon, ammo,
			// health and death changes.
			if ( LastState != null && CheckIncrement( entity.Increment, LastState.Increment ) ) {
				ActualState = entity ;
				if ( weaponController.currentWeaponIndex != entity.WeaponId ) {
					weaponController.InitWeapon( entity.WeaponId ) ;
				}
				if ( IsSuitableWeapon() ) {
					RangedWeapon weapon = ( RangedWeapon ) weaponController.CurrentWeapon ;
					// When the server reports no ammo, both cartridge counts and the container are
					// zeroed and the ammo text is refreshed.
					if ( entity.AmmoIsNull ) {
						weapon.AmmoOutOfCartridgeCount = 0 ;
						weapon.AmmoInCartridgeCount    = 0 ;
						if ( weapon.AmmoContainer ) {
							weapon.AmmoContainer.AmmoCount = 0 ;
						}
						weaponController.UpdateAmmoText( weapon ) ;
					}
				}
				if ( IsSuitableWeapon() && entity.WeaponNeedRecharge &&
					 !( ( RangedWeapon ) weaponController.CurrentWeapon ).IsRecharging &&
					 weaponController.CurrentWeapon.gameObject.activeInHierarchy ) {
					( ( RangedWeapon ) weaponController.CurrentWeapon ).RechargeCall( true ) ;
				}
				float healthDifference = Math.Abs( remoteControllerCharacter.Player.Health.Current - entity.Hp ) ;
				if ( healthDifference > MinHPDifferenceToLastDamage ) {
					remoteControllerCharacter.Player.LastDamage = healthDifference ;
				}
				if ( !remoteControllerCharacter.Player.IsDead ) {
					remoteControllerCharacter.Player.Health.Set( entity.Hp ) ;
				}
				// On the first accepted state, the character jumps to the previous server pose and
				// earlier predictions are discarded.
				if ( !isStart ) {
					isStart = true ;
					transform.position                      = LastState.Position ;
					transform.rotation                      = LastState.Rotation ;
					ClearSyncList() ;
				}
				// Death is not applied locally while in a vehicle or during a transformation.
				if ( entity.IsDead && !remoteControllerCharacter.Player.IsDead && remoteControllerCharacter.Player.InteractVehicleStatus != Character.CharacterController.PlayerInteractVehicleStatus.InVehicle && !remoteControllerCharacter.Player.TransformerController.TransformationInProgress ) {
					AvatarManager.Instance.DieOnClient( remoteControllerCharacter.Player ) ;
				}
				// The server resurrected the player's own avatar: it comes back where the server put it.
				if ( !entity.IsDead && remoteControllerCharacter.Player.IsDead ) {
					AvatarManager.Instance.ResurrectAvatar( remoteControllerCharacter.Player ) ;
					transform.position = entity.Position ;
					transform.rotation = entity.Rotation ;
				}
				if ( entity.SwitchWeaponOnServer != 0 ) {
					remoteControllerCharacter.SetSwitchWeapon( 0 ) ;
				}
				// While dead nothing is predicted: ActualState and the predictions are cleared,
				// and LastState is not updated.
				if ( entity.IsDead || remoteControllerCharacter.Player.IsDead ) {
					ActualState = null ;
					ClearSyncList() ;
					return ;
				}
			}
			// States that arrive while not out of a vehicle stop here and leave LastState and the
			// sync error untouched.
			if ( !remoteControllerCharacter.Player.InteractVehicleStatus.Equals( Character.CharacterController.PlayerInteractVehicleStatus.OutVehicle ) ) {
				return ;
			}
			remoteControllerCharacter.RagdolledStatus = PLayerRagdollStatus.InstantlyWakeUp ;
			LastState                                 = entity ;
			CalculateSyncError( entity ) ;
		}

		public override CallbackCharacterState GetEntity() {
			// The server reports the pose it recorded for the latest input, so the client compares
			// it with the prediction of the same increment; before any input it falls back to the
			// live transform.
			if ( ClientManager.IsServer ) {
				return new CallbackCharacterState()
					   {
						   Id = GetId(), Position = callbackCharacterStateToSend != null ? callbackCharacterStateToSend.Position : transform.position, Rotation = callbackCharacterStateToSend != null ? callbackCharacterStateToSend.Rotation : transform.rotation, Increment = callbackCharacterStateToSend != null ? callbackCharacterStateToSend.Increment :  Increment, Velocity = callbackCharacterStateToSend != null ? callbackCharacterStateToSend.Velocity : GetRigidbody().velocity, Hp = remoteControllerCharacter.Player.Health.Current, WeaponId = weaponController.currentWeaponIndex, WeaponNeedRecharge = LastSyncEntity != null ? LastSyncEntity.WeaponNeedRecharge : false, AmmoIsNull = IsSuitableWeapon() && !( ( ( RangedWeapon ) weaponController.CurrentWeapon ).AmmoCount > 0 ), IsDead = remoteControllerCharacter.Player.IsDead, OnGround = remoteControllerCharacter.Player.animController.OnGround, SwitchWeaponOnServer = switchWeaponOnServer
					   } ;
			}
			// On a client this is the prediction stored in syncStates, so only pose, increment,
			// health, weapon and death are filled.
			return new CallbackCharacterState()
				   {
					   Id = GetId(), Position = transform.position, Rotation = transform.rotation, Increment = Increment, Velocity = GetRigidbody().velocity, Hp = remoteControllerCharacter.Player.Health.Current, WeaponId = weaponController.currentWeaponIndex, IsDead = remoteControllerCharacter.Player.IsDead
				   } ;
		}

		/// <summary>
		/// Covers ranged and grenade weapons; callers cast CurrentWeapon to RangedWeapon once this
		/// returns true.
		/// </summary>
		private bool IsSuitableWeapon() {
			return weaponController.CurrentWeapon.WeaponType.Equals( WeaponType.Ranged ) || weaponController.CurrentWeapon.WeaponType.Equals( WeaponType.Grenade ) ;
		}

		public override Rigidbody GetRigidbody() {
			if ( rBody == null ) {
				rBody = GetComponent<Rigidbody>() ;
			}

			return rBody ;
		}

		/// <summary>
		/// Runs only on a client for its own avatar; while a ragdoll is active, the predictions are
		/// dropped instead of compensated.
		/// </summary>
		private void ClientUpdate() {
			if ( ClientManager.IsServer ) {
				return ;
			}
			if ( !AvatarManager.Instance.IsLocal( id ) ) {
				return ;
			}
			if ( remoteControllerCharacter.Player.GetCurrentRagdoll() ) {
				ClearSyncList() ;
				return ;
			}
			СompensateSyncError() ;
		}
		protected override void OnTimeoutAction() {
			// Forgets the server state; a timeout after a state that reported death still kills
			// the avatar locally.
			ActualState = null ;
			if ( LastState != null && LastState.IsDead ) {
				AvatarManager.Instance.DieOnClient( remoteControllerCharacter.Player ) ;
			}
		}
		protected void FixedUpdate() {
			// The base FixedUpdate runs only for the local player with networking active, while
			// ClientUpdate runs every step and does its own filtering.
			if ( ClientManager.IsNetworkActiv && ControledClient != null && ControledClient.UnityClient && ControledClient.isLocalPlayer ) {
				base.FixedUpdate() ;
			}
			ClientUpdate() ;
		}

		public override bool IsClientSpecific() {
			return true ;
		}

		public override Type GetEntityType() {
			return typeof( CallbackCharacterState ) ;
		}

		private void CalculateSyncError( CallbackCharacterState serverState ) {
			// Server states without a matching prediction are ignored, for example ones whose
			// increment was already cleared.
			if ( !syncStates.ContainsKey( ( short ) serverState.Increment ) ) {
				return ;
			}
			CallbackCharacterState clientState               = syncStates[( short ) serverState.Increment] ;
			// The error is measured against the prediction plus the shift still owed, so a pending
			// gap is not counted twice. A prediction of (0,0,0), a shift of (0.5,0,0) and a server
			// position of (1,0,0) give 0.5, and the shift becomes (1,0,0).
			float offsetBetweenServerPositionAndClientPosition = Vector3.Distance( clientState.Position + syncShift, serverState.Position ) ;
			float offsetBetweenServerRotationAndClientRotation = Quaternion.Angle( clientState.Rotation * syncTurn, serverState.Rotation ) ;
			if ( offsetBetweenServerPositionAndClientPosition > PositionMinError * Sizes ) {
				syncShift += serverState.Position - ( clientState.Position + syncShift ) ;
			}
			if ( offsetBetweenServerRotationAndClientRotation > RotationMinError ) {
				// The rotation error is folded into syncTurn as the server rotation relative to
				// the predicted one.
				syncTurn = syncTurn * ( serverState.Rotation * Quaternion.Inverse( clientState.Rotation ) ) ;
			}
			syncStates.Remove( ( short ) serverState.Increment ) ;
			ClearSyncStateMap( serverState ) ;
		}

		private void СompensateSyncError() {
			Vector3    compensatePosition = Vector3.zero ;
			Quaternion compensateRotation = Quaternion.identity ;
			// When networked, the step is capped at 1 / (Latency * 0.5), so a Latency of 100
			// limits it to 0.02.
			float      deltaTime          = ClientManager.IsNetworkActiv ? Mathf.Min( Time.deltaTime, 1.0f / ( ClientManager.Instance.LocalClient.UnityClient.Latency * 0.5f ) ) : Time.deltaTime ;
			speed = GetRigidbody().velocity.magnitude ;
			if ( maxSpeed < speed ) {
				maxSpeed = speed ;
			}
			limitMulter = speed / maxSpeed * MaxLimitMulter + 1 ;
			float offsetBetweenPositions = Vector3.Distance( transform.position, transform.position + syncShift ) ;
			compensateRotation = Quaternion.Slerp( compensateRotation, syncTurn, deltaTime * RotationLerpRate ) ;
			// Beyond PositionMaxError * Sizes, the whole shift is applied at once. Between that
			// and PositionMinError * Sizes only a fraction is applied, scaled by speed when slow
			// and by the size of the error otherwise. With Sizes 1, a 2 m shift at deltaTime 0.02
			// moves 4 percent, or 0.08 m, in one step.
			if ( offsetBetweenPositions > PositionMaxError * Sizes ) {
				compensatePosition = syncShift ;
			}
			else if ( offsetBetweenPositions > PositionMinError * Sizes ) {
				if ( speed < SpeedToSlowLerp ) {
					compensatePosition = Vector3.Lerp( compensatePosition, syncShift, deltaTime * speed * 0.5f * Sizes ) ;
				}
				else {
					compensatePosition = Vector3.Lerp( compensatePosition, syncShift, deltaTime * offsetBetweenPositions * Sizes ) ;
				}
			}
			float y ;
			y = transform.position.y + compensatePosition.y ;
			// On the ground the height correction is softened: a 2 m error gives t = 0.07 * 2 =
			// 0.14 of the vertical shift.
			if ( ActualState != null && ActualState.OnGround ) {
				y = Mathf.Lerp( transform.position.y, y, PositionSlowLerpRate * offsetBetweenPositions * Sizes ) ;
			}
			Vector3 newPosition = ( new Vector3( ( transform.position + compensatePosition ).x, y, ( transform.position + compensatePosition ).z ) ) ;
			transform.position = newPosition ;
			// A jump past PositionMaxError also warps an enabled NavMeshAgent while out of a
			// vehicle, so the agent follows the transform.
			if ( remoteControllerCharacter.Player.InteractVehicleStatus == Character.CharacterController.PlayerInteractVehicleStatus.OutVehicle && offsetBetweenPositions > PositionMaxError * Sizes && remoteControllerCharacter.Player.agent.enabled ) {
					remoteControllerCharacter.Player.agent.Warp( newPosition ) ;
			}
			transform.rotation *= compensateRotation ;
			// The applied amount is taken off the owed correction and added to every stored
			// prediction, so later server states are compared against corrected predictions.
			SubtractSyncError( compensatePosition, compensateRotation ) ;
		}

		private void SubtractSyncError( Vector3 compensatePosition, Quaternion compensateRotation ) {
			syncShift -= compensatePosition ;
			syncTurn  *= Quaternion.Inverse( compensateRotation ) ;
			foreach ( KeyValuePair<short, CallbackCharacterState> syncState in syncStates ) {
				syncState.Value.Position += compensatePosition ;
				syncState.Value.Rotation *= compensateRotation ;
			}
		}

		private void ClearSyncStateMap( CallbackCharacterState lastServerState ) {
			// Keys are cast back to byte for CheckIncrement, and any prediction it rejects against
			// this server increment is removed.
			LastSyncEntity = lastServerState ;
			List<short> removeKeys = syncStates.Where( syncState => !CheckIncrement( ( byte ) syncState.Key, LastSyncEntity.Increment ) ).Select( syncState => syncState.Key ).ToList() ;
			for ( int i = 0 ; i < removeKeys.Count ; i ++ ) {
				var key = removeKeys[i] ;
				syncStates.Remove( key ) ;
			}
		}

		/// <summary>
		/// Logs the number of pending predictions and the shift still owed; it runs from the
		/// component's context menu in the Unity editor.
		/// </summary>
		[ContextMenu( "PrintErrorInfo" )]
		private void PrintErrorInfo() {
			Debug.Log( "State count: " + syncStates.Count + " syncShift: " + syncShift ) ;
		}
	}
	
	/// <summary>
	/// Slots are fixed by index: 0 pistol, 1 rifle, 2 grenade, 3 flare gun and 4 ability; GetEntity
	/// and ApplyEntity must keep the same mapping.
	/// </summary>
	public class InventoryStateProcessor : NStateProcessor<InventoryState>
	{
		private RemoteControllerCharacter remoteControllerCharacter;
		private ushort                    id ;
		private InventoryController       InventoryController ;
		
		public override ushort GetId() {
			if ( remoteControllerCharacter == null ||
				 remoteControllerCharacter.Player == null ||
				 !AvatarManager.Instance.NPlayers.ContainsKey( remoteControllerCharacter.Player ) ) {
				return 0 ;
			}
			return id = AvatarManager.Instance.NPlayers[remoteControllerCharacter.Player].Id ;
		}

		public override InventoryState GetEntity()
		{
			return new InventoryState
				   {
					   Id   = GetId(), 
					   PistolItemInfo = GetWeaponeSingleAmmoInventoryItemInfo(0),
					   RifleItemInfo = GetWeaponeInventoryItemInfo(1),
					   GrenadeItemInfo = GetWeaponeSingleAmmoInventoryItemInfo(2),
					   FlareGunItemInfo = GetWeaponeInventoryItemInfo(3),
					   AbilityItemInfo = GetAbilityInventoryItemInfo(4)
				   } ;
		}
		/// <summary>
		/// Returns the stored info when it has the expected subtype, otherwise a new one that
		/// carries only SlotIsEmpty; the two weapon helpers below work the same way.
		/// </summary>
		private AbilityInventoryItemInfo GetAbilityInventoryItemInfo( int index )
		{
			InventoryItemInfo inventoryItemInfo = InventoryController.GetInfo(index);
			if ( inventoryItemInfo is AbilityInventoryItemInfo )
			{
				return ( AbilityInventoryItemInfo ) inventoryItemInfo;
			}
			return new AbilityInventoryItemInfo()
				   {
					   SlotIsEmpty = inventoryItemInfo.SlotIsEmpty,
				   };
		}
		
		private WeaponeSingleAmmoInventoryItemInfo GetWeaponeSingleAmmoInventoryItemInfo( int index )
		{
			InventoryItemInfo inventoryItemInfo = InventoryController.GetInfo(index);
			if ( inventoryItemInfo is WeaponeSingleAmmoInventoryItemInfo )
			{
				return ( WeaponeSingleAmmoInventoryItemInfo ) inventoryItemInfo;
			}
			return new WeaponeSingleAmmoInventoryItemInfo()
				   {
					   SlotIsEmpty = inventoryItemInfo.SlotIsEmpty,
				   };
		}	
		private WeaponeInventoryItemInfo GetWeaponeInventoryItemInfo( int index )
		{
			InventoryItemInfo inventoryItemInfo = InventoryController.GetInfo(index);
			if ( inventoryItemInfo is WeaponeInventoryItemInfo )
			{
				return ( WeaponeInventoryItemInfo ) inventoryItemInfo;
			}
			return new WeaponeInventoryItemInfo()
				   {
					   SlotIsEmpty = inventoryItemInfo.SlotIsEmpty,
				   };
		}

		public override void ApplyEntity( InventoryState entity )
		{
			InventoryController.SetItemInfo(entity.PistolItemInfo, 0);
			InventoryController.SetItemInfo(entity.RifleItemInfo, 1);
			InventoryController.SetItemInfo(entity.GrenadeItemInfo, 2);
			InventoryController.SetItemInfo(entity.FlareGunItemInfo, 3);
			InventoryController.SetItemInfo(entity.AbilityItemInfo, 4);
		}
		public override bool IsClientSpecific()
		{
			return true;
		}
		protected override void OnTimeoutAction()
		{
		}

		private void Awake()
		{
			remoteControllerCharacter = GetComponent<RemoteControllerCharacter>();
			InventoryController       = GetComponent<InventoryController>() ;
		}
	}
}
