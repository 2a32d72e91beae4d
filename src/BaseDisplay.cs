/*
 * Shows this object only while the networked round is about to restart, refreshing level and money
 * displays as it appears. Start and OnEnable both run the check; when hidden, it listens for the
 * restart event so the same check can reveal it later.
 */
using UnityEngine;

using TelraRio.Network;

public class BaseDisplay : MonoBehaviour
{
    void ActivDeactiv()
    {
        if (!NetworkSceneManager.IsOnNetScene)
        {
            return;
        }
        bool aboutRestart = RoundManager.Instance.CurrentState == RoundState.AboutToRestart;
        if (!aboutRestart)
        {
            // Removing before adding keeps a single subscription however often this runs.
            RoundManager.Instance.RoundAboutToRestartEvent -= new RoundManager.RoundEventDelegate(this.ActivDeactiv);
            RoundManager.Instance.RoundAboutToRestartEvent += new RoundManager.RoundEventDelegate(this.ActivDeactiv);
        }
        else 
        {
            UINetworkStoreManager.UpdateLevelAndMoneyDisplays();

        }
        gameObject.SetActive(aboutRestart);
    }

    protected virtual void Start()
    {
        ActivDeactiv();
    }

	private void OnEnable()
	{
        ActivDeactiv();
	}

    private void OnDestroy()
    {
        if(RoundManager.Instance)
        {
            RoundManager.Instance.RoundAboutToRestartEvent -= new RoundManager.RoundEventDelegate(this.ActivDeactiv);
        }
    }
}
