using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled blast effect scaled to the blast radius.
/// </summary>
public class AreaDamgeFX : MonoBehaviour
{
    public float Duration = 1f;

    public void Emit(float radius, Action onFinished)
    {
        transform.localScale = Vector3.one * radius;
        StartCoroutine(Finish(onFinished));
    }

    private IEnumerator Finish(Action onFinished)
    {
        yield return new WaitForSeconds(Duration);
        onFinished();
    }
}
