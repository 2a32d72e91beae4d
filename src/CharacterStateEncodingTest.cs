/*
 * Round-trips 255 randomly filled CharacterState values through DataEncoder and checks each field
 * that comes back. On each pass the code fills the shared state object and derives MovingInput and
 * AttackInput from the input flags. It then writes the state into a fresh BitBuffer, rewinds the
 * offset and decodes. Id, the two enums, SwitchWeapon and Increment must match exactly, while
 * MoveInput and LookPos may differ by a small distance.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;
using TelraRio.Character;
using UnityEngine;

[IntegrationTest.DynamicTest("Game")]
[IntegrationTest.Timeout(2)]
[IntegrationTest.SucceedWithAssertions]
public class CharacterStateEncodingTest : MonoBehaviour
{
    private const float MoveInputMaxError = 0.01f;
    /// <summary>
    /// LookPos is sent in 6 bits per axis over -1..1, steps of 2/63, so each axis comes back within
    /// half a step and the vector within sqrt(3) / 63, about 0.03.
    /// </summary>
    private const float LookPosMaxError = 0.03f;

    public void Start()
    {
        var state = new CharacterState();
        var newState = new CharacterState();

        for (int i = 0; i < 255; i++)
        {
            state.Id = (ushort)i;
            state.Input = new CharacterInput();
            // Integer arguments pick the int overload of Random.Range, which excludes its upper
            // bound, so each component is -1 or 0 and never a fraction.
            state.Input.MoveInput = new Vector2
            {
                x = Random.Range(-1, 1),
                y = Random.Range(-1, 1)
            };

            state.Input.LookPos = Random.onUnitSphere;

            state.MovingInput = AvatarMovingInput.None;
            state.AttackInput = AvatarAttackInput.None;

            // Random.Range(-1, 1) is the int overload here too, giving -1 or 0, so each flag is
            // true whenever the draw is 0, about half the time.
            state.Input.ShootRope = Mathf.RoundToInt(Random.Range(-1, 1)) == 0 ? true : false;
            state.Input.Jump = Mathf.RoundToInt(Random.Range(-1, 1)) == 0 ? true : false;
            state.Input.Sprint = Mathf.RoundToInt(Random.Range(-1, 1)) == 0 ? true : false;
            state.Input.Walk = Mathf.RoundToInt(Random.Range(-1, 1)) == 0 ? true : false;

            // Only one MovingInput is kept, chosen in the priority order ShootRope, Jump, Sprint,
            // Walk. For example, Jump and Walk both true gives Jump.
            if (state.Input.ShootRope)
                state.MovingInput = AvatarMovingInput.ShootRope;
            else if (state.Input.Jump)
                state.MovingInput = AvatarMovingInput.Jump;
            else if (state.Input.Sprint)
                state.MovingInput = AvatarMovingInput.Sprint;
            else if (state.Input.Walk)
                state.MovingInput = AvatarMovingInput.Walk;
            else
                state.MovingInput = AvatarMovingInput.None;

            state.Input.Attack = Mathf.RoundToInt(Random.Range(-1, 1)) == 0 ? true : false;
            state.Input.Aim = Mathf.RoundToInt(Random.Range(-1, 1)) == 0 ? true : false;

            // Attack outranks Aim, so when both flags are true the encoded AttackInput is Attack.
            if (state.Input.Attack)
                state.AttackInput = AvatarAttackInput.Attack;
            else if (state.Input.Aim)
                state.AttackInput = AvatarAttackInput.Aim;
            else
                state.AttackInput = AvatarAttackInput.None;

            state.Input.SwitchWeapon = Mathf.RoundToInt(Random.Range(-1, 1));
            // i stays within 0..254, so neither the byte cast here nor the ushort cast on Id ever
            // wraps.
            state.Increment = (byte)i;

            // A new buffer per pass starts writing at offset zero. ResetOffset then rewinds it so
            // that ReadFrom begins at the first bit written.
            var bitBuffer = new BitBuffer();
            DataEncoder.Instance.WriteTo(bitBuffer, state);
            bitBuffer.ResetOffset();
            // ReadFrom takes only the buffer, so this cast relies on the encoded stream decoding
            // back to a CharacterState.
            newState = (CharacterState)DataEncoder.Instance.ReadFrom(bitBuffer);

            IntegrationTest.Assert(state.Id == newState.Id, string.Format("Id not decoded"));

            float distMoveInput = Vector2.Distance(state.Input.MoveInput, newState.Input.MoveInput);
            IntegrationTest.Assert(distMoveInput < MoveInputMaxError, string.Format("MoveInputError = {0}", distMoveInput));
            float distLookPos = Vector3.Distance(state.Input.LookPos, newState.Input.LookPos);
            IntegrationTest.Assert(distLookPos < LookPosMaxError, string.Format("LookPosError = {0}", distLookPos));

            IntegrationTest.Assert(state.MovingInput == newState.MovingInput, string.Format("MovingInput not decoded"));
            IntegrationTest.Assert(state.AttackInput == newState.AttackInput, string.Format("AttackInput not decoded"));

            IntegrationTest.Assert(state.Input.SwitchWeapon == newState.Input.SwitchWeapon, string.Format("SwitchWeapon not decoded"));
            IntegrationTest.Assert(state.Increment == newState.Increment, string.Format("Increment not decoded"));
        }
        IntegrationTest.Pass(gameObject);
    }
}
