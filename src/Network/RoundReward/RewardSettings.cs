/*
 * Editor-created asset that holds the tuning for each reward handler. The manager passes the whole
 * asset to every handler it builds for a client.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Network.RoundReward
{
    [CreateAssetMenu(fileName = "RewardSettingsAsset", menuName = "Reward/SettingsFile", order = 1)]
    public class RewardSettings : ScriptableObject
    {
        public FragsHandlerSettings FragSettings;
        public KDRHandlerSettings KdrSettings;
        public HeadshotHandlerSettings HeadshotSettings;
        public GrenadeHandlerSettings GrenadeKillSettings;
	    public FirstPlaceHandlerSettings FirstPlaceSettings;
	    public PickUpHandlerSettings PickUpHandlerSettings;

    }
}
