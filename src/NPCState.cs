using TelraRio.Network;
using TelraRio.Enemy;
using TelraRio;
using UnityEngine;
using TelraRio.Weapon;

/// <summary>
/// Per-frame NPC snapshot carrying its input, ordered by Increment.
/// </summary>
public class NPCState : NStateEntity, IActualizable
{
	public NPCInput Input;

	public bool IsComparableWith(IActualizable other) 
	{
        // The exact-type check keeps a base NPCState from matching a subclass state with the same
        // Id.
        if (other.GetType() != GetType())
        {
	        return false;
        }
		NPCState otherEntity = other as NPCState;
		if (otherEntity == null || Id != otherEntity.Id)
		{
			return false;
		}

	  return true;
	}

	/// <summary>
	/// Newer only for the same exact type and Id with a newer Increment, across the byte's wrap.
	/// </summary>
	public bool IsMoreActualThan(IActualizable other) 
	{
		if (!IsComparableWith(other))
		{
			return false;
		}
		NPCState otherEntity = other as NPCState;
		if (otherEntity == null)
		{
			return false;
		}
			
		return BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
	}

}
