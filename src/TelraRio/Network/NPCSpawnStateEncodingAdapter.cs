/*
 * Encodes an NPC spawn as the NPC's id followed by its NPCList value in 8 bits, and decodes them
 * in that order. The default state has id 0 and NPCList.None.
 */
using Assets.Network.BitUtils;
using TelraRio.Network.Shooting;
using Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    public class NPCSpawnStateEncodingAdapter : BaseEncodingAdapter<NPCSpawnState>
    {
        public NPCSpawnStateEncodingAdapter() { }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as NPCSpawnState;
            
            IdManager.WriteId(buffer, state.Id);
            // Eight bits give NPCList values 0 to 255, since (1 << 8) - 1 is 255; the value is
            // cast back to NPCList on read.
            buffer.WriteInt((int)state.NPCName, bits: 8, min: 0, max: (1 << 8) - 1);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new NPCSpawnState();
            
            state.Id = IdManager.ReadId(buffer);
            state.NPCName = (NPCList)buffer.ReadInt(bits: 8, min: 0, max: (1 << 8) - 1);

            return state;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var state = new NPCSpawnState();
                
            state.Id = 0;
            state.NPCName = NPCList.None;

            return state;
        }
    }
    
    
}
