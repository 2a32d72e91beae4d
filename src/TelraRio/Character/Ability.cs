/*
 * Implements character abilities that start with Use and finish with EndUse, where EndUse clears
 * the in-use flag and runs the caller's callback. The abstract base holds that flag and callback.
 * The concrete abilities are an instant area hit, a timed shield, repeated area damage, a placed
 * turret and a delayed self-destruction. The timed abilities record a start time or an elapsed
 * counter, end themselves from Update or FixedUpdate, and on non-server clients also start a
 * TimerManager timer that calls EndUse after the duration. Damage and immortality change only when
 * ClientManager.IsServer is true, while visual and sound effects play on every peer.
 * SetProceedTime maps a normalized 0..1 progress value back onto that timing state.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using Character = TelraRio.Character;
using CharacterController = TelraRio.Character.CharacterController;
using GlobalComponent = TelraRio.GlobalComponent;
using Enemy = TelraRio.Enemy;
using Vehicle = TelraRio.Vehicle;

namespace TelraRio.Character
{
    //------------------------------
    public abstract class Ability : MonoBehaviour
    {
        /// <summary>
        /// Signature of the callback that EndUse runs when an activation finishes.
        /// </summary>
        public delegate void AbilityCallback();

        public Sprite Image;
        /// <summary>
        /// Overrides check this flag first and return if it is set, so a second Use while active
        /// does nothing.
        /// </summary>
        protected bool isUsing = false;

        /// <summary>
        /// Set by Use and cleared by EndUse right after it runs, so one activation fires its
        /// callback at most once.
        /// </summary>
        protected AbilityCallback Callback = null;

        public abstract AbilityList GetAbilityName();

        public virtual bool IsUsing() { return isUsing; }
        /// <summary>
        /// The callback is stored before the isUsing check, so calling this base version while
        /// active replaces the pending callback without restarting anything.
        /// </summary>
        public virtual void Use(HitEntity owner, AbilityCallback callback)
        {
            Callback = callback;

            if (isUsing)
                return;

            isUsing = true;
        }
        
        /// <summary>
        /// Takes a value in 0..1; the base version ignores it and the timed subclasses convert it
        /// into elapsed time.
        /// </summary>
        public virtual void SetProceedTime(float normolizedTime) {}
        public virtual float GetNormolizeProceedTime() { return 0; }
        public virtual float GetProceedTime() { return 0; }

        /// <summary>
        /// The flag is cleared before the callback runs, so the callback sees the ability as idle.
        /// </summary>
        public virtual void EndUse()
        {
            isUsing = false;
            if (Callback != null)
                Callback();

            Callback = null;
        }
    }
}

//------------------------------------
public class AbilityAreaDamage : Character.Ability
{
    //public
    public float Damage = 100.0f;
    /// <summary>
    /// Used both as the OverlapSphere radius for damage and as the size passed to the area effect.
    /// </summary>
    public float Radius = 3.0f;
    public HitEntity.DamageType DamageType;
    public GameObject SFXprefab;
    public AudioClip FxSound;

    public override Character.AbilityList GetAbilityName()
    {
        return Character.AbilityList.AreaDamage;
    }

    /// <summary>
    /// Instant ability: base.Use followed at once by base.EndUse, so the callback fires before Use
    /// returns and isUsing is true only during this call.
    /// </summary>
    public override void Use(HitEntity owner, AbilityCallback callback)
    {
        if (isUsing)
            return;

        base.Use(owner, callback);

        // If the prefab has an AreaDamgeFX component, a pooled copy is placed at the owner and
        // returns itself to the pool through its completion callback; otherwise the prefab goes to
        // the generic AbilitySFX emitter.
        AreaDamgeFX fx = SFXprefab.GetComponent<AreaDamgeFX>();
        if(null != fx)
        {
            fx = GlobalComponent.PoolManager.Instance.GetFromPool<AreaDamgeFX>(fx);
            fx.transform.position = owner.transform.position;
            fx.Emit(Radius, () => { GlobalComponent.PoolManager.Instance.ReturnToPool(fx); });
        }
        else
        {
            AbilitySFX.Instance.Emit(owner.transform.position, owner.transform.up, SFXprefab, 3.0f);
        }

        DamageInfliction(owner, Damage, Radius);

        base.EndUse();
    }

    /// <summary>
    /// Hits every enabled HitEntity found in the sphere on the shooting layer mask, except the
    /// owner and a vehicle the owner is driving. The opps list makes sure each entity is processed
    /// only once.
    /// </summary>
    protected void DamageInfliction(HitEntity owner, float damage, float radius)
    {
        Collider[] colliders = Physics.OverlapSphere(owner.transform.position, radius, TargetManager.Instance.ShootingLayerMask );

        List<HitEntity> opps = new List<HitEntity>();
        foreach (var collider in colliders)
        {
            HitEntity opp = collider.gameObject.GetComponent<HitEntity>();
            if(opp != null)
            {
                if (!opp.enabled)
                    continue;

                Enemy.BodyPartDamageReciever bodyPart = opp as Enemy.BodyPartDamageReciever;
                Vehicle.VehicleStatus oppVehicle = opp as Vehicle.VehicleStatus;
                // This vehicle check runs on the collider's own entity, before body parts are
                // rerouted.
                if(null != oppVehicle && owner.Equals(oppVehicle.GetVehicleDriver()))
                {
                    continue;
                }

                // A body-part collider stands in for its RerouteEntity. Rerouting happens before
                // the duplicate check, so a character with several part colliders inside the
                // sphere is hit only once.
                if (null != bodyPart)
                    opp = bodyPart.RerouteEntity;


                if (!opp.Equals(owner) && !opps.Contains(opp))
                {
                    Vector3 point = opp.transform.position;
                    // Uses the owner position with the target's height, so the push direction is
                    // horizontal. Example: owner at (0,0,0) and target at (3,2,4) give (3,0,4).
                    Vector3 direction = opp.transform.position - new Vector3(owner.transform.position.x, opp.transform.position.y, owner.transform.position.z);
                    // Only the server applies damage; clients still show the hit effect below.
                    if(ClientManager.IsServer)
                        opp.OnHit(DamageType, owner, damage, point, direction);

                    AbilitySFX.Instance.EmitHit(point, direction,opp.transform, GetAbilityName());
                    opps.Add(opp);
                }
            }
        }
    }
}

//---------------------------------
public class AbilityShield : Character.Ability
{
    public GameObject SFXprefab;

    public AudioClip ActivateSound;
    public AudioClip DeactivateSound;

    /// <summary>
    /// Shield duration in seconds, used for both the end check and normalized progress.
    /// </summary>
    public float ProceedTime = 10.0f;

    float startTime = 0;

    HitEntity currentOwner = null;
    GameObject instanceSFX = null;

    public override Character.AbilityList GetAbilityName()
    { return Character.AbilityList.Shield; }

    /// <summary>
    /// Does not call base.Use; it sets Callback and isUsing itself after the setup steps.
    /// </summary>
    public override void Use(HitEntity owner, AbilityCallback callback)
    {
        if (isUsing)
            return;

        Callback = callback;
        startTime = Time.time;

        currentOwner = owner;
        // Immortality is changed only on the server, and EndUse clears it under the same
        // condition.
        if (ClientManager.IsServer)
            currentOwner.Immortal = true;

        EmitSFX(owner);

        if (null != ActivateSound)
            GlobalComponent.PointSoundManager.Instance.Play3DSoundOnPoint(currentOwner.transform.position, ActivateSound);

        // On clients this timer is a second way to end the shield; FixedUpdate checks the elapsed
        // time on every peer.
        if (!ClientManager.IsServer)
            GlobalComponent.TimerManager.Singletone.StartTimer(EndUse, ProceedTime);

        isUsing = true;
    }

    public override float GetProceedTime() { return ProceedTime; }

    public override void EndUse()
    {
        if (null != currentOwner && ClientManager.IsServer)
            currentOwner.Immortal = false;

        if(null != instanceSFX)
        {
            GlobalComponent.PoolManager.Instance.ReturnToPool(instanceSFX);
            instanceSFX = null;
        }

        if (null != DeactivateSound && null != currentOwner)
            GlobalComponent.PointSoundManager.Instance.Play3DSoundOnPoint(currentOwner.transform.position, DeactivateSound);

        base.EndUse();

    }

    /// <summary>
    /// Moves startTime back by the elapsed share. Example: ProceedTime 10 and 0.4 give startTime =
    /// now - 4, which leaves 6 seconds.
    /// </summary>
    public override void SetProceedTime(float normolizedTime)
    {
        float proceessed = ProceedTime * normolizedTime;
        startTime = Time.time - proceessed;
    }

    public override float GetNormolizeProceedTime()
    {
        if (!isUsing)
            return 0;

        return Mathf.Clamp01((Time.time - startTime) / ProceedTime);
    }

    void FixedUpdate()
    {
        if (!isUsing)
            return;

        // Ends once the duration has passed or, on the server only, when the owner is a Player
        // under water.
        if (Time.time - startTime >= ProceedTime || ServerOwnerUnderWater())
            EndUse();
    }

    bool ServerOwnerUnderWater()
    {
        if (!ClientManager.IsServer)
            return false;

        var player = currentOwner as Player;
        return (null != player) && player.IsUnderWater;
    }

    /// <summary>
    /// Replaces any earlier effect with a pooled one parented at the owner's local origin.
    /// </summary>
    void EmitSFX(HitEntity owner)
    {
        if (null != instanceSFX)
            GlobalComponent.PoolManager.Instance.ReturnToPool(instanceSFX);

        instanceSFX = GlobalComponent.PoolManager.Instance.GetFromPool(SFXprefab);
        instanceSFX.transform.parent = owner.transform;
        instanceSFX.transform.localPosition = Vector3.zero;
        instanceSFX.transform.localRotation = Quaternion.identity;

        // When the owner's object goes back to the pool, this returns the attached effect too, so
        // it is not recycled along with the owner.
        GlobalComponent.PoolManager.Instance.AddBeforeReturnEvent(owner.gameObject, (poolingObject) =>
        {
            if (instanceSFX)
                GlobalComponent.PoolManager.Instance.ReturnToPool(instanceSFX);
            instanceSFX = null;
        });
    }
}

//--------------------------
public class AbilityDamagePerSecond : AbilityAreaDamage
{
    #region static
    /// <summary>
    /// Height above the owner at which each tick's effect is emitted.
    /// </summary>
    public const float FxSpace = 0.3f;
    #endregion
    /// <summary>
    /// Seconds between damage ticks, handed to SlowUpdateProc.
    /// </summary>
    public float DeltaTime = 1;
    public float ProceedTime = 10;
    public float FxSize = 12;
    public float ColorChangeDelay = 0.5f;
    public Color[] Colors;

    ColorBlinker colorBlinker;
    float startTime = 0;
    SlowUpdateProc SlowUpdateProc;

    HitEntity currentOwner;

    Material MainMaterial = null;

    public override Character.AbilityList GetAbilityName()
    {
        return Character.AbilityList.AreaDamegePerTime;
    }

    public override float GetProceedTime() { return ProceedTime; }

    /// <summary>
    /// Does not call base.Use; Callback and isUsing are set here directly.
    /// </summary>
    public override void Use(HitEntity owner, AbilityCallback callback)
    {
        if (isUsing)
            return;


        // Looks for a material whose shader name contains "Character". The break leaves only the
        // inner loop, so when several renderers have one, the last renderer's match is kept.
        if (owner as Character.CharacterController.Human)
        {
            var renderers = (owner as Character.CharacterController.Human).rootModel.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                foreach(var material in renderer.materials)
                {
                    if(material.shader.name.Contains("Character"))
                    {
                        MainMaterial = material;
                        break;
                    }
                }
            }
        }

        colorBlinker = new ColorBlinker(ColorChangeDelay, Colors);

        Callback = callback;
        startTime = Time.time;

        currentOwner = owner;

        // FixedUpdate drives this object, which calls SlowUpdate once per DeltaTime.
        SlowUpdateProc = new SlowUpdateProc(SlowUpdate, DeltaTime);

        if (!ClientManager.IsServer)
            GlobalComponent.TimerManager.Singletone.StartTimer(EndUse, ProceedTime);


        isUsing = true;
    }

    public override void SetProceedTime(float normolizedTime)
    {
        float processed = ProceedTime * normolizedTime;
        startTime = Time.time - processed;
    }

    public override float GetNormolizeProceedTime()
    {
        if (!isUsing)
            return 0;

        return Mathf.Clamp01((Time.time - startTime) / ProceedTime);
    }

    /// <summary>
    /// The effect scale is Radius / FxSize, so Radius 3 and FxSize 12 give a uniform scale of 0.25.
    /// </summary>
    void SlowUpdate()
    {
        AbilitySFX.Instance.Emit(currentOwner.transform.position + FxSpace * Vector3.up , Vector3.one * (1.0f / FxSize * Radius), currentOwner.transform,
            Vector3.up, SFXprefab, 3.0f, true);

        DamageInfliction(currentOwner, Damage, Radius);
        if(FxSound != null)
            GlobalComponent.PointSoundManager.Instance.Play3DSoundOnPoint(currentOwner.transform.position, FxSound);

        // The server has no timer, so it ends here only on a tick, up to DeltaTime after the
        // duration has passed.
        if (Time.time - startTime >= ProceedTime)
            EndUse();
    }

    /// <summary>
    /// Resets the blink colour to transparent black after the callback has run.
    /// </summary>
    public override void EndUse()
    {
        base.EndUse();
        if (MainMaterial != null)
            MainMaterial.SetColor("_FXColor", new Color(0, 0, 0, 0));
    }

    /// <summary>
    /// Updates the blink colour every frame only while active and only if a matching material was
    /// found.
    /// </summary>
    private void Update()
    {
        if (!isUsing)
            return;
        if (MainMaterial == null)
            return;
        if (colorBlinker == null)
            return;

        MainMaterial.SetColor("_FXColor", colorBlinker.ProceedColor());
    }

    void FixedUpdate()
    {
        if (!isUsing)
            return;

        SlowUpdateProc.ProceedOnFixedUpdate();

    }
}

//--------------------------
public class AbilityTurret : Character.Ability
{
    /// <summary>
    /// Largest allowed angle in degrees between the ground normal and world up for placement.
    /// </summary>
    const float MaxBildAngle = 25;

    /// <summary>
    /// Distance ahead of the owner where the turret is placed; YOffset sets the heights and lengths
    /// of the placement rays.
    /// </summary>
    public float ZOffset = 2.5f;
    public float YOffset = 2.5f;
    public float TurretLifetime;
    public Turret TurretPrefab;
    public LayerMask TurretPlaceLayerMask;

    float startTime = 0;
    Turret currentTurret;

    public override Character.AbilityList GetAbilityName()
    {
        return Character.AbilityList.Turret;
    }

    public override float GetNormolizeProceedTime()
    {
        if (!isUsing)
            return 0;

        return Mathf.Clamp01((Time.time - startTime) / TurretLifetime);
    }

    public override void SetProceedTime(float normolizedTime)
    {
        float processed = TurretLifetime * normolizedTime;
        startTime = Time.time - processed;
    }

    public override float GetProceedTime() { return TurretLifetime; }

    /// <summary>
    /// Any earlier turret is returned to the pool before a new placement is tried, even if the new
    /// placement fails.
    /// </summary>
    public override void Use(HitEntity owner, AbilityCallback callback)
    {
        if (isUsing)
            return;

        if (owner == null)
            return;

        if (currentTurret)
            GlobalComponent.PoolManager.Instance.ReturnToPool(currentTurret);

        RaycastHit hit;
        // All of these must hold: the owner is a Player; nothing blocks a forward ray of length
        // ZOffset*2 from YOffset/2 up; a downward ray from ZOffset ahead and YOffset up hits
        // within YOffset*2; the slope is under MaxBildAngle; and the player is in NPlayers.
        // Example with both offsets at 2.5: the forward ray starts 1.25 up and is 5 long, and the
        // downward ray reaches 2.5 below foot level.
        if (owner as CharacterController.Player 
            && !Physics.Raycast(owner.transform.position + Vector3.up * (YOffset / 2), owner.transform.forward, ZOffset * 2, TurretPlaceLayerMask) 
            && Physics.Raycast(owner.transform.position + owner.transform.forward * ZOffset + Vector3.up * YOffset, Vector3.down, out hit, YOffset * 2,
            TurretPlaceLayerMask) && Vector3.Angle(hit.normal, Vector3.up) < MaxBildAngle && AvatarManager.Instance.NPlayers.ContainsKey(owner as CharacterController.Player))
        {
            currentTurret = GlobalComponent.PoolManager.Instance.GetFromPool(TurretPrefab);
            currentTurret.SetOwner(owner as CharacterController.Player);
            currentTurret.transform.position = hit.point;
            currentTurret.transform.up = hit.normal;
            // The turret's StateProcessor becomes the player's ability sub-processor while the
            // turret exists.
            AvatarManager.Instance.NPlayers[owner as CharacterController.Player].AbilityStateProcessor.SubProcessor = currentTurret.StateProcessor;

            Callback = callback;
            // Adds cleanup after the caller's callback; if the caller passed null, the combined
            // delegate is just this cleanup.
            Callback += () =>
            {
                if (AvatarManager.Instance.NPlayers.ContainsKey(owner as CharacterController.Player))
                    AvatarManager.Instance.NPlayers[owner as CharacterController.Player].AbilityStateProcessor.SubProcessor = null;
            };

            startTime = Time.time;
            isUsing = true;

            if (!ClientManager.IsServer)
                GlobalComponent.TimerManager.Singletone.StartTimer(EndUse, TurretLifetime);
        }
        else if(AvatarManager.Instance.IsLocal(owner as CharacterController.Player))
        {
            GlobalComponent.InGameLogManager.Instance.RegisterNewMessage(GlobalComponent.MessageType.Erorr, "Can not built here");
        }
    }

    /// <summary>
    /// The turret returns to the pool before base.EndUse runs the callback that detaches its state
    /// processor.
    /// </summary>
    public override void EndUse()
    {
        if (currentTurret)
            GlobalComponent.PoolManager.Instance.ReturnToPool(currentTurret);
        currentTurret = null;

        base.EndUse();
    }

    /// <summary>
    /// Every peer checks the lifetime here; clients also have the timer started in Use.
    /// </summary>
    void Update()
    {
        if (!isUsing)
            return;

        if (Time.time - startTime >= TurretLifetime)
            EndUse();
    }
}

//------------------------------------
public class SelfDestruction : AbilityAreaDamage
{
    #region static
    /// <summary>
    /// Local height of the area effect above the owner.
    /// </summary>
    const float AreaFxSpace = 0.3f;
    #endregion
    /// <summary>
    /// Seconds from activation to detonation.
    /// </summary>
    public float Delay = 3;
    public float ColorChangeDelay = 0.5f;

    [Separator("FX settings")]
    public GameObject AdditionalFXPrefab;
    public GameObject AreaFXPrefab;
    public float SoundPlayDelay;
    public AudioClip DelaySound;
    public Color[] Colors;

    ColorBlinker colorBlinker;
    Material MainMaterial = null;

    /// <summary>
    /// Elapsed time is built up from deltaTime here, not taken from a start time as in the other
    /// abilities.
    /// </summary>
    float proceedTime = 0;
    float soundTimer = 0;

    Color changedColor = new Color();
    HitEntity currentOwner = null;
    GameObject additional = null;
    GameObject areaFx = null;

    public override Character.AbilityList GetAbilityName()
    { return Character.AbilityList.SelfDestruction; }

    public override float GetProceedTime() { return Delay; }

    /// <summary>
    /// Example: Delay 3 and 0.5 give proceedTime 1.5, so 1.5 seconds remain.
    /// </summary>
    public override void SetProceedTime(float normolizedTime)
    {
        proceedTime = normolizedTime * Delay;
    }

    public override float GetNormolizeProceedTime()
    {
        return Mathf.Clamp01(proceedTime / Delay);
    }

    /// <summary>
    /// Advances the countdown and beep timer, applies the blink colour, and detonates once
    /// proceedTime reaches Delay.
    /// </summary>
    public void Update()
    {
        if (!isUsing)
            return;

        proceedTime += Time.deltaTime;
        soundTimer += Time.deltaTime;

        ProceedSound();

        if (MainMaterial)
        {
            changedColor = colorBlinker.ProceedColor();
            MainMaterial.SetColor("_FXColor", changedColor);
        }

        if (proceedTime >= Delay )
            EndUse();
    }

    /// <summary>
    /// Does not call base.Use. currentOwner must be set before InitFX and PlayDelaySound, because
    /// both read it.
    /// </summary>
    public override void Use(HitEntity owner, AbilityCallback callback)
    {
        if (isUsing)
            return;

        currentOwner = owner;

        InitFX();

        PlayDelaySound();

        proceedTime = 0;
        colorBlinker = new ColorBlinker(ColorChangeDelay, Colors);

        // If the owner dies during the countdown, EndUse runs at once and detonates early.
        owner.DiedEvent += EndUse;

        if(owner as Character.CharacterController.Human)
        {
            var renderers = (owner as Character.CharacterController.Human).rootModel.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                foreach (var material in renderer.materials)
                {
                    if (material.shader.name.Contains("Character"))
                    {
                        MainMaterial = material;
                        break;
                    }
                }
            }
        }

        Callback = callback;

        if (!ClientManager.IsServer)
            GlobalComponent.TimerManager.Singletone.StartTimer(EndUse, Delay);

        isUsing = true;
    }

    /// <summary>
    /// base.EndUse runs the callback first. The null check makes later calls do nothing, because
    /// currentOwner is cleared at the end of the first call.
    /// </summary>
    public override void EndUse()
    {
        base.EndUse();

        if (null == currentOwner)
            return;

        if (null != FxSound)
            GlobalComponent.PointSoundManager.Instance.Play3DSoundOnPoint(currentOwner.transform.position, FxSound);

        // Unsubscribes before Die is called below, so the handler added in Use does not stay
        // attached to the owner.
        currentOwner.DiedEvent -= EndUse;

        AbilitySFX.Instance.Emit(currentOwner.transform.position, currentOwner.transform.up, SFXprefab, 3.0f);

        DamageInfliction(currentOwner, Damage, Radius);

        // On the server a player inside a vehicle destroys the last drivable vehicle; otherwise
        // the owner dies.
        if (ClientManager.IsServer)
        {
            var playerInfo = PlayerInteractionsManager.Instance.GetPlayerInteractionInfo(currentOwner as Player);
            if (null != playerInfo && playerInfo.InVehicle)
                playerInfo.LastDrivableVehicle.GetVehicleStatus().Die();
            else
                currentOwner.Die();
        }

        currentOwner = null;

        if(null != additional)
            GlobalComponent.PoolManager.Instance.ReturnToPool(additional);
        if(null != areaFx)
            GlobalComponent.PoolManager.Instance.ReturnToPool(areaFx);

        if (null != MainMaterial)
            MainMaterial.SetColor("_FXColor", new Color(0, 0, 0, 0));
        additional = null;
        areaFx = null;
    }

    /// <summary>
    /// Beeps come faster as detonation nears. With Delay 3 and SoundPlayDelay 1, the gap is 1
    /// second at first, then 0.5 after 1 second, 0.25 after 2 seconds, and 0.125 after 2.5 seconds.
    /// </summary>
    void ProceedSound()
    {
        if (proceedTime > Delay - 0.5f && soundTimer >= SoundPlayDelay / 8)
            PlayDelaySound();
        else if (proceedTime > Delay - 1 && soundTimer >= SoundPlayDelay / 4)
            PlayDelaySound();

        if (proceedTime > Delay - 2 && soundTimer >= SoundPlayDelay / 2)
            PlayDelaySound();
        else if (soundTimer >= SoundPlayDelay)
            PlayDelaySound();
    }

    /// <summary>
    /// Resets soundTimer only when a sound actually plays.
    /// </summary>
    void PlayDelaySound()
    {
        if (null == DelaySound)
            return;

        GlobalComponent.PointSoundManager.Instance.Play3DSoundOnPoint(currentOwner.transform.position, DelaySound);
        soundTimer = 0;
    }

    /// <summary>
    /// Returns any effects left from before and attaches new ones to the owner, with the area
    /// effect scaled by Radius.
    /// </summary>
    void InitFX()
    {
        soundTimer = 0;
        MainMaterial = null;

        if (null != additional)
            GlobalComponent.PoolManager.Instance.ReturnToPool(additional);

        if (null != areaFx)
            GlobalComponent.PoolManager.Instance.ReturnToPool(areaFx);

        if (null != currentOwner)
        {
            areaFx = GlobalComponent.PoolManager.Instance.GetFromPool(AreaFXPrefab);
            areaFx.transform.parent = currentOwner.transform;
            areaFx.transform.localPosition = Vector3.up * AreaFxSpace;
            areaFx.transform.localScale = Vector3.one * Radius;

            additional = GlobalComponent.PoolManager.Instance.GetFromPool(AdditionalFXPrefab);
            additional.transform.parent = currentOwner.transform;
            additional.transform.localPosition = Vector3.zero;
        }
    }
}

//------------------------------------
public class InvulnerAbility : MonoBehaviour
{
	void Start()
    {
	}
	
	// Update is called once per frame
	void Update()
    {
	}
}
