/*
 * Training player Start that only caches the SmallDynamic layer index while it is still -1 and
 * finds the minimap mark among its children, replacing the base setup.
 */
using TelraRio.Character.CharacterController;
using TelraRio.MiniMap;
using TelraRio.Network.NState;
using UnityEngine;

public class TrainingPlayer : Player
{
    protected override void Start()
    {
        if (smallDynamicLayerNumber == -1)
        {
            smallDynamicLayerNumber = LayerMask.NameToLayer("SmallDynamic");
        }

        MiniMapMark = GetComponentInChildren<AvatarMiniMapMark>();
    }
}
