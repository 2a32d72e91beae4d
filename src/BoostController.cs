/*
 * Each frame, subtracts the frame time in milliseconds from every local boost item's Remain.
 * Remain can go below zero, which UIBoostScrollItem shows as the price rather than a timer.
 */
using TelraRio.GlobalComponent;
using UnityEngine;

public class BoostController : MonoBehaviour
{
    private void ProceedTimer(float deltaTime)
    {
        for (int i = 0; i < Stuff.Singletone.LockalStuffOnClient.BoostStuffItems.Length; i++)
        {
            Stuff.Singletone.LockalStuffOnClient.BoostStuffItems[i].Remain -= (long)Utils.SecondToMilliseconds(deltaTime);
        }
    }

    private void Update()
    {
        ProceedTimer(Time.deltaTime);
    }
}
