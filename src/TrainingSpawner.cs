using System;
using System.Collections;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using UnityEngine;

/// <summary>
/// Starts a training run: sets up the local player with the character its initializer holds, and keeps a practice
/// target on each point, taking a new one from the pool a while after the last one died.
/// </summary>
public class TrainingSpawner : MonoBehaviour
{
    public Player Player;
    public TrainingHitEntity TargetPrefab;
    public Transform[] TargetPoints = new Transform[0];
    public float RespawnDelay = 3f;

    private void Start()
    {
        // TrainingPlayer's Start leaves both to whoever starts the run.
        Player.GetComponent<PlayerInitializer>().Init(StatsProfile.CharacterItemId, StatsProfile.SkinItemId);
        Player.Initialization();
        foreach (var point in TargetPoints)
        {
            SpawnTarget(point);
        }
    }

    #region Targets

    private void SpawnTarget(Transform point)
    {
        var target = PoolManager.Instance.GetFromPool(TargetPrefab);
        target.transform.position = point.position;
        target.transform.rotation = point.rotation;
        target.Initialization();
        Action died = null;
        died = () =>
        {
            target.DiedEvent -= died;
            StartCoroutine(RespawnTarget(point));
        };
        target.DiedEvent += died;
    }

    private IEnumerator RespawnTarget(Transform point)
    {
        yield return new WaitForSeconds(RespawnDelay);
        SpawnTarget(point);
    }

    #endregion
}
