/*
 * Keeps the attached object active only in debug builds and switches it off on Awake in any other
 * build.
 */
using UnityEngine;

public class DevBuildChecker : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(Debug.isDebugBuild);
    }
}
