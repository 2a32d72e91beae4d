using TelraRio.Character;
using TelraRio.GlobalComponent;
using UnityEngine;

/// <summary>
/// Places the effects of abilities, each returned to the pool after its lifetime.
/// </summary>
public class AbilitySFX : MonoBehaviour
{
    public static AbilitySFX Instance;
    public GameObject HitPrefab;
    public float HitLifeTime = 1f;

    private void Awake()
    {
        Instance = this;
    }

    public void Emit(Vector3 position, Vector3 direction, GameObject prefab, float lifetime)
    {
        Emit(position, Vector3.one, null, direction, prefab, lifetime, false);
    }

    /// <summary>
    /// With follow the effect is parented to parent and moves with it.
    /// </summary>
    public void Emit(Vector3 position, Vector3 scale, Transform parent, Vector3 direction, GameObject prefab, float lifetime, bool follow)
    {
        if (!prefab)
            return;

        var effect = PoolManager.Instance.GetFromPool(prefab);
        if (follow)
            effect.transform.parent = parent;
        effect.transform.position = position;
        effect.transform.localScale = scale;
        effect.transform.up = direction;
        PoolManager.Instance.ReturnToPoolWithDelay(effect, lifetime);
    }

    public void EmitHit(Vector3 point, Vector3 direction, Transform target, AbilityList ability)
    {
        Emit(point, Vector3.one, target, direction, HitPrefab, HitLifeTime, true);
    }
}
