/*
 * Checks when NBuffer accepts, replaces or refuses network states, by comparing its BitesCount
 * with an expected total in bits. The buffer is first filled with the default state from every
 * adapter EncodingAdapterHelper returns. Each adapter is also stored under its state's type, so
 * later cases can get a default of a given type. Each later case adds one state and asserts both
 * Add's result and that BitesCount equals the sum of DataEncoder.GetEncodedSize over the entries
 * that should be present. New shoot states and states with a new id grow the total; same-id states
 * either replace an entry at equal size or are refused.
 */
using System.Collections.Generic;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace UnitTest
{
    /// <summary>
    /// Runs in the Game scene with a timeout of 10.
    /// </summary>
    [IntegrationTest.DynamicTest("Game")]
    [IntegrationTest.SucceedWithAssertions]
    [IntegrationTest.Timeout(10)]
    public class NBufferTest : MonoBehaviour
    {
        void Start()
        {
            //Constaructing
            NBuffer buffer = new NBuffer();
            // Dictionary.Add throws on a repeated key, so this setup needs every adapter's default
            // state to be of a different type.
            var dict = new Dictionary<System.Type, IEncodingAdapter>();
            int sizeInBits = 0;
            foreach (IEncodingAdapter adapter in (EncodingAdapterHelper.Instance.GetAdapters()))
            {
                dict.Add(adapter.GetDefaultStateEntity().GetType(), adapter);
                // GetEncodedSize takes only a Type, so the expected total depends on which types
                // are buffered, not on their field values.
                sizeInBits += DataEncoder.Instance.GetEncodedSize(adapter.GetDefaultStateEntity().GetType());
                buffer.Add(adapter.GetDefaultStateEntity());
            }

            //Adding new type
            bool result = false;
            // ShootMissState is a key in dict, so a default one was already added in the loop. The
            // test still expects this second one to be accepted and its full size added.
            var missState = (ShootMissState)dict[typeof(ShootMissState)].GetDefaultStateEntity();
            result = buffer.Add(missState);
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(ShootMissState));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Size error while addind ShootMissState");
            IntegrationTest.Assert(result, "ShootMissState didn't add");

            //Adding new type
            var targetState = (ShootTargetState)dict[typeof(ShootTargetState)].GetDefaultStateEntity();
            result = buffer.Add(targetState);
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(ShootTargetState));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Size error while addind ShootTargetState");
            IntegrationTest.Assert(result, "ShootTargetState didn't add");

            //Adding new type
            var hitState = dict[typeof(ShootHitState)].GetDefaultStateEntity();
            result = buffer.Add(hitState);
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(ShootHitState));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Size error while addind ShootHitState");
            IntegrationTest.Assert(result, "ShootHitState didn't add");

            //Adding new state with different id (it means new event in client-server terms)
            var newConfirm = (ConfirmMessage)dict[typeof(ConfirmMessage)].GetDefaultStateEntity();
            // Bumping ObjectId makes this message differ from the default ConfirmMessage buffered
            // in the loop. It is therefore kept as a separate entry and its size counted.
            newConfirm.ObjectId += 1;
            buffer.Add(newConfirm);
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(ConfirmMessage));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "ConfirmMessage with different Id didn't add");

            //Adding more actual state
            var newConfirmIgnore = (ConfirmMessage)dict[typeof(ConfirmMessage)].GetDefaultStateEntity();
            newConfirmIgnore.ObjectId = newConfirm.ObjectId;
            // This message has the same ObjectId as the one just added. The test expects Add to
            // return false and the size to stay the same.
            result = buffer.Add(newConfirmIgnore); //never added
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Ignoring test: Size error while ignoring less actual ConfirmMessage");
            IntegrationTest.Assert(!result, "Ignoring test: More actual ConfirmMessage was actualized");

            //Replacing comparissons
            var newPingReplace = (NStatePing)dict[typeof(NStatePing)].GetDefaultStateEntity();
            // Raising the counter lets this ping take the place of the default ping buffered in
            // the loop. Add returns true, but BitesCount does not change.
            newPingReplace.IncrementalIndicator += 1;
            result = buffer.Add(newPingReplace); //replaced 
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Replacing test: Size error while replacing NStatePing");
            IntegrationTest.Assert(result, "Replacing test: More actual NStatePing wasn't actualized");

            //Strong comparisson
            var newPingIgnore = (NStatePing)dict[typeof(NStatePing)].GetDefaultStateEntity();
            newPingIgnore.IncrementalIndicator = 0;
            // An IncrementalIndicator of 0 is expected to rank below the buffered ping's, so Add
            // refuses it and the size stays put.
            result = buffer.Add(newPingIgnore); //when it was less than already added
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Ignoring test: Size error while ignoring less actual NStatePing");
            IntegrationTest.Assert(!result, "Ignoring test: More actual NStatePing was actualized");

            //Adding new state with different id
            var avatarNew = (AvatarState)dict[typeof(AvatarState)].GetDefaultStateEntity();
            // AvatarState, CallbackCharacterState and CharacterState follow the same three steps.
            // A new Id adds an entry, the same Id with a higher Increment replaces it, and the
            // same Id with Increment 0 is refused.
            avatarNew.Id += 1;
            buffer.Add(avatarNew); //should be added
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(AvatarState));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "AvatarState with different Id didn't add");

            //Adding more actual state
            var avatarReplace = (AvatarState)dict[typeof(AvatarState)].GetDefaultStateEntity();
            avatarReplace.Increment += 1;
            // Id is copied from avatarNew, so this targets that new entry rather than the default
            // one buffered in the loop.
            avatarReplace.Id = avatarNew.Id;
            result = buffer.Add(avatarReplace); //replaced
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Replacing test: Size error while replacing AvatarState");
            IntegrationTest.Assert(result, "Replacing test: More actual AvatarState wasn't actualized");

            //Strong comparisson
            var avatarIgnore = (AvatarState)dict[typeof(AvatarState)].GetDefaultStateEntity();
            avatarIgnore.Id = avatarReplace.Id;
            // Increment 0 is expected to rank below the raised value now buffered for this Id.
            avatarIgnore.Increment = 0;
            result = buffer.Add(avatarIgnore); //hould be ignored
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Ignoring test: Size error while ignoring less actual AvatarState");
            IntegrationTest.Assert(!result, "Ignoring test: More actual AvatarState was actualized");

            //Adding new state with different id
            var callbackNew = (CallbackCharacterState)dict[typeof(CallbackCharacterState)].GetDefaultStateEntity();
            // A new Id again means a separate entry, so its type's size is added to the total.
            callbackNew.Id += 1;
            buffer.Add(callbackNew); //should be added
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(CallbackCharacterState));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "CallbackCharacterState with different Id didn't add");

            //Adding more actual state
            var callbackReplace = (CallbackCharacterState)dict[typeof(CallbackCharacterState)].GetDefaultStateEntity();
            callbackReplace.Increment += 1;
            callbackReplace.Id = callbackNew.Id;
            result = buffer.Add(callbackReplace); //replaced
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Replacing test: Size error while replacing CallbackCharacterState");
            IntegrationTest.Assert(result, "Replacing test: More actual CallbackCharacterState wasn't actualized");

            //Strong comparisson
            var callbackIgnore = (CallbackCharacterState)dict[typeof(CallbackCharacterState)].GetDefaultStateEntity();
            callbackIgnore.Id = callbackReplace.Id;
            callbackIgnore.Increment = 0;
            result = buffer.Add(callbackIgnore); //should be ignored
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Ignoring test: Size error while ignoring less actual CallbackCharacterState");
            IntegrationTest.Assert(!result, "Ignoring test: More actual CallbackCharacterState was actualized");

            //Adding new state with different id
            var characterNew = (CharacterState)dict[typeof(CharacterState)].GetDefaultStateEntity();
            characterNew.Id += 1;
            buffer.Add(characterNew); //should be added
            sizeInBits += DataEncoder.Instance.GetEncodedSize(typeof(CharacterState));
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "CharacterState with different Id didn't add");

            //Adding more actual state
            var characterReplace = (CharacterState)dict[typeof(CharacterState)].GetDefaultStateEntity();
            characterReplace.Increment += 1;
            // Same Id with a raised Increment, so the size must not change.
            characterReplace.Id = characterNew.Id;
            result = buffer.Add(characterReplace); //replaced
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Replacing test: Size error while replacing CharacterState");
            IntegrationTest.Assert(result, "Replacing test: More actual CharacterState wasn't actualized");

            //Strong comparisson
            var characterIgnore = (CharacterState)dict[typeof(CharacterState)].GetDefaultStateEntity();
            characterIgnore.Id = characterReplace.Id;
            characterIgnore.Increment = 0;
            result = buffer.Add(characterIgnore); //should be ignored
            IntegrationTest.Assert(buffer.BitesCount == sizeInBits, "Ignoring test: Size error while ignoring less actual CharacterState");
            IntegrationTest.Assert(!result, "Ignoring test: More actual CharacterState was actualized");
            // Marks the test object as passed after the last case.
            IntegrationTest.Pass(gameObject);
        }
    }
}
