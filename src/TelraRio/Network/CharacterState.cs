/*
 * Network state for one character: its input, vehicle enter and exit flags, recharge flag, and
 * moving and attack input. IsMoreActualThan first requires IsComparableWith, then uses
 * CheckIncrement on Increment.
 */
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Network
{
  public class CharacterState : NStateEntity, IActualizable
  {
    public CharacterInput Input;
    public bool GetInVehicle;
    public bool GetOutVehicle;
    public bool WeaponNeedRecharge;
    public AvatarMovingInput MovingInput;
    public AvatarAttackInput AttackInput;

    public bool IsComparableWith(IActualizable other)
    {
      // The cast also accepts subclass instances, so matching goes by Id and not by exact type.
      CharacterState otherEntity = other as CharacterState;
      return otherEntity != null && Id == otherEntity.Id;
    }

    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
      {
        return false;
      }
      CharacterState otherEntity = other as CharacterState;
      
      return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
    }	  
  }
}
