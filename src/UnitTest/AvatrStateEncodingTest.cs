/*
 * Round-trips 50 AvatarState values through DataEncoder, mixing random position, rotation,
 * velocity and ids with input read from the live InputManager and camera. The two states and one
 * CharacterInput are reused across passes: state.Input points at the same CharacterInput, which is
 * refilled before each encode. Write and read bit counts must match. Ids, enums and statuses must
 * be equal, while position, move input and rotation may differ within fixed tolerances. Test needs
 * InputManager.Instance and CameraManager.Instance, with a camera, in the loaded scene.
 */
using Assets.Network.BitUtils;
using TelraRio.Character;
using TelraRio.Character.Input;
using TelraRio.Vehicle;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
    [IntegrationTest.DynamicTest("Game")]
    [IntegrationTest.Timeout(1)]
    [IntegrationTest.SucceedWithAssertions]
    public class AvatrStateEncodingTest : MonoBehaviour
    {
        /// <summary>
        /// These are tolerances for lossy fields. MoveInput and Position are checked as Euclidean
        /// distances, and Rotation as the angle in degrees from Quaternion.Angle.
        /// </summary>
        private const float MoveInputMaxError = 0.2f;
        private const float PositionMaxError = 0.5f;
        private const float RotationMaxError = 2f;

        private TelraRio.Character.Input.InputManager inputManager;
        private Transform cameraTransform;

        private TelraRio.Network.AvatarState state = new TelraRio.Network.AvatarState();
        private TelraRio.Network.AvatarState newState = new TelraRio.Network.AvatarState();

        /// <summary>
        /// Values fed to SwitchWeapon. Because of the clamped index below, only the first two
        /// passes use -1 and 0, and every later pass uses 1.
        /// </summary>
        private int[] switchWeapon = new int[] { -1, 0, 1 };

        public AvatrStateEncodingTest()
        {

        }
        public void Start()
        {
            Test();
        }

        void Test()
        {
            var encodingHelper = TelraRio.Network.EncodingHelperManager.Instance;

            var characterInput = new CharacterInput();
            var encodingAdapter = new AvatarEncodingAdapter();

            inputManager = TelraRio.Character.Input.InputManager.Instance;
            cameraTransform = TelraRio.Character.CameraManager.Instance.UnityCamera.transform;

            for (int i = 0; i < 50; i++)
            {
                // Each axis is drawn between the minimum and maximum that EncodingHelperManager
                // reports for that axis.
                state.Position = new Vector3 {
                    x = Random.Range(encodingHelper.MinX, encodingHelper.MaxX),
                    y = Random.Range(encodingHelper.MinY, encodingHelper.MaxY),
                    z = Random.Range(encodingHelper.MinZ, encodingHelper.MaxZ)
                };
                state.Rotation = Random.rotation;
                state.Id = (ushort) i;
                state.Input = characterInput;

                state.Velocity = new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), Random.Range(-10, 10));

                // The index is Clamp(i, 0, 2): i = 0 gives -1, i = 1 gives 0, and every i from 2
                // up gives 1.
                characterInput.SwitchWeapon = switchWeapon[Mathf.Clamp(i, 0, switchWeapon.Length - 1)];
                characterInput.Crouch = i % 2 == 0;
                // Reads the current Move input, falling back to Vector2.zero, so the value sent
                // depends on the input state while the test runs.
                characterInput.MoveInput = inputManager.GetInput<Vector2>(InputType.Move, Vector2.zero);
                characterInput.Sprint = i % 2 == 0;
                characterInput.Walk = i % 2 == 0;
                characterInput.LookPos = cameraTransform.forward;
                characterInput.Reset = i % 2 == 0;
                characterInput.Jump = i % 2 == 0;
                characterInput.ShootRope = i % 2 == 0;
                characterInput.Attack = i % 2 == 0;
                characterInput.Aim = i % 2 == 0;

                state.WeaponId = i;
                // Even passes encode Character and odd passes encode Vehicle, so both statuses are
                // round-tripped alongside VehicleId.
                state.CurrentTransformerStatus = i % 2 == 0 ? TransformerStatus.Character : TransformerStatus.Vehicle;
                state.VehicleId = (ushort)i;

                var buffer = new BitBuffer();
                DataEncoder.Instance.WriteTo(buffer, state);
                // The written size has to be read before ResetOffset moves the offset back to the
                // start.
                int writedBits = buffer.GetOffset();
                buffer.ResetOffset();

                newState = (AvatarState)DataEncoder.Instance.ReadFrom(buffer);
                int readedBits = buffer.GetOffset();
                IntegrationTest.Assert(writedBits == readedBits, string.Format("writed({0}) and read({1}) size not equal!", writedBits, readedBits));

                IntegrationTest.Assert(state.Id == newState.Id, "Id not decoded");
                IntegrationTest.Assert(state.WeaponId == newState.WeaponId, "WeaponId not decoded");
                IntegrationTest.Assert(Vector3.Distance(state.Position, newState.Position) < PositionMaxError,
                    "Position decoded error = " + Vector3.Distance(state.Position, newState.Position));
                IntegrationTest.Assert(Vector3.Distance(state.Input.MoveInput, newState.Input.MoveInput) < MoveInputMaxError,
                    "MoveInput decoded = " + Vector3.Distance(state.Input.MoveInput, newState.Input.MoveInput));
                // Quaternion.Angle treats q and -q as the same rotation, so a decoded quaternion
                // with flipped sign still counts as a match.
                IntegrationTest.Assert(Quaternion.Angle(state.Rotation, newState.Rotation) < RotationMaxError,
                    "Rotation decoded error = " + Quaternion.Angle(state.Rotation, newState.Rotation));
                IntegrationTest.Assert(state.AttackInput == newState.AttackInput, "Attack not decoded");
                IntegrationTest.Assert(state.MovingInput == newState.MovingInput, "Move not decoded");
                IntegrationTest.Assert(state.CurrentTransformerStatus == newState.CurrentTransformerStatus, "CurrentTransformerStatus not decoded");
                IntegrationTest.Assert(state.VehicleId == newState.VehicleId, "VehicleId not decoded");
            }
            IntegrationTest.Pass(gameObject);
        }
    }
}
