/*
 * Ignores the ids it is passed and always initializes the base with the inspector-set CharId and
 * SkinId, fixing the training character and skin.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;

public class TrainingPlayerInitializer : PlayerInitializer
{
    public StuffItemId CharId;
    public StuffItemId SkinId;

    #region public
    public override void Init(int CharacterItemId, int skinItemId)
    {
        base.Init(CharId.Id, SkinId.Id);
    }

    #endregion
}
