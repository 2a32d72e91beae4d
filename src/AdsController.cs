/*
 * Gives scene code a lazily found AdsController; its IsRewardReady simply asks AdsManager about
 * the rewarded placement.
 */
using UnityEngine;

public class AdsController : MonoBehaviour
{
    private static AdsController instance;

    public static AdsController Instance
    {
        get
        {
            if (!instance)
                instance = FindObjectOfType<AdsController>();
            return instance;
        }
    }

    public bool IsRewardReady()
    {
        return AdsManager.IsRewardReady();
    }
}
