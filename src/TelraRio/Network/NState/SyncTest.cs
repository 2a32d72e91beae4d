/*
 * Test behaviour that copies entity state from one processor to another through a delay queue. One
 * second after Start, Sync runs every SyncInterval. When From's PseudoDynamicObject is already
 * dynamic and DoIt is set, Sync queues From's entity moved by Shift and schedules Apply after 0.5
 * to 1 times LagInterval. Apply hands one queued entity to To.
 */
using TelraRio.Network.NState;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelraRio.GlobalComponent;

namespace TelraRio.Network.NState
{
  public class SyncTest<TEntity, TProcessor> : MonoBehaviour
    where TEntity : NStateEntity, new()
    where TProcessor : NStateProcessor<TEntity>, new()
  {
    public TProcessor From, To;
    public bool MixOrder;
    public Vector3 Shift = Vector3.left * 5;
    private Queue<TEntity> queue = new Queue<TEntity>();

    public float SyncInterval = 0.2f;
    public float LagInterval = 0.2f;
    public bool DoIt = true;

    protected virtual void Start()
    {
      Invoke("Sync", 1.0f);
    }

    protected virtual void Sync()
    {
      var pseudo = From.GetComponent<PseudoDynamicObject>();
      if (pseudo && pseudo.AlreadyDynamic && DoIt)
      {
        var entity = From.GetEntity();
        entity.Position += Shift;
        queue.Enqueue(entity);
        Invoke("Apply", Random.Range(0.5f, 1f) * LagInterval);
      }
      Invoke("Sync", SyncInterval);
    }

    private void Apply()
    {
      // The two oldest entries move to the back in swapped order. Example: A,B,C becomes C,B,A, so
      // C is applied first.
      if (MixOrder && queue.Count > 1)
      {
        var first = queue.Dequeue();
        var second = queue.Dequeue();
        queue.Enqueue(second);
        queue.Enqueue(first);
      }

      // Each Apply is scheduled by exactly one enqueue, so the queue holds an entry whenever Apply
      // runs.
      var entity = queue.Dequeue();
      To.ApplyEntity(entity);
    }
  }
}
