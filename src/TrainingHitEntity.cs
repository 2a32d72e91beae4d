/*
 * Training target that, once initialized, carries a pooled world mark placed MarkOffset units
 * above it and registered with UIMarkController. Hits emit surface effects for its Surface type.
 * On death it marks itself dead, notifies EntityManager and DiedEvent listeners, spawns a randomly
 * rotated pooled death effect five units up, and releases its mark. It then returns itself to the
 * pool; the effect follows FxReturnToPoolDelay seconds later.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Character.Extras;
using TelraRio.GlobalComponent;
using TelraRio.UIMark;
using UnityEngine;
using UnityEngine.AI;
using WeaponModule;

public class TrainingHitEntity : HitEntity
{
    #region private
    private const float FxReturnToPoolDelay = 4;
    private const float MarkOffset = 6.5f;
    #endregion

    #region public
    public HitSurfaceList Surface;
    public ParticleSystem OnDieFx;
    public UIMarkPointInWorld MarkPointInWorldPrefab;
    #endregion
    UIMarkPointInWorld markPointInWorld;
    /// <summary>
    /// The empty override replaces the base Start; setup is done in Initialization instead.
    /// </summary>
    protected override void Start()
    {
        
    }

    public override void Initialization()
    {
        base.Initialization();

        // The mark is parented to this target, so it follows the target and sits 6.5 units above
        // its origin.
        markPointInWorld = PoolManager.Instance.GetFromPool(MarkPointInWorldPrefab);

        markPointInWorld.transform.SetParent(transform);
        markPointInWorld.transform.localPosition = Vector3.up * MarkOffset;
        UIMarkController.Instance.RegisterMark(markPointInWorld);
    }

    public override void SpecifficEffect(Vector3 hitPos, Vector3 direction)
    {
        if (null != HitSurfaceSFX.Instance)
            HitSurfaceSFX.Instance.Emit(hitPos, -direction, Surface);
    }

    protected override void OnDie(HitEntity killer = null, TelraRio.Weapon.Weapon weapon = null)
    {
        Dead = true;
        EntityManager.Instance.OnDeath(this);
        DiedEvent?.Invoke();
        Transform fx = PoolManager.Instance.GetFromPool(OnDieFx).transform;
        // The effect is positioned from the target's position before the target is pooled.
        fx.position = transform.position + Vector3.up * 5;
        fx.rotation = Quaternion.Euler(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
        if (null != markPointInWorld)
        {
            UIMarkController.Instance.UnRegisterMark(markPointInWorld);
            // The mark goes back too, so a respawned target carries only the one its Initialization takes.
            PoolManager.Instance.ReturnToPool(markPointInWorld);
        }
        PoolManager.Instance.ReturnToPool(gameObject);
        PoolManager.Instance.ReturnToPoolWithDelay(fx, FxReturnToPoolDelay);
        
    }
}
