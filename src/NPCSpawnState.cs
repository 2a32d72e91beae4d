/*
 * Spawn message naming the NPC to create. Two states match when they share an Id, and
 * IsMoreActualThan always returns false.
 */
using TelraRio.Network;
using TelraRio;
using UnityEngine;

public class NPCSpawnState : SpawnMessage, IActualizable
{
	public NPCList NPCName;
	
	public bool IsComparableWith(IActualizable other) 
	{
		NPCSpawnState otherEntity = other as NPCSpawnState;
		if ((otherEntity == null) || (Id != otherEntity.Id))
		{
			return false;
		}

	    return true;
	}

	public bool IsMoreActualThan(IActualizable other) 
	{
		return false;
	}
}
