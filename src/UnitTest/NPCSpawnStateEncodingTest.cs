/*
 * Round-trips 250 NPCSpawnState values through DataEncoder.Instance, one fresh BitBuffer each, and
 * asserts that Id and NPCName decode unchanged. NPCName is chosen by a random index into the
 * NPCList enum.
 */
using UnityEngine;
using System;

namespace UnitTest
{
	[IntegrationTest.DynamicTestAttribute ("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute (5f)]
	[IntegrationTest.IgnoreAttribute]
	public class NPCSpawnStateEncodingTest : MonoBehaviour
	{
		public void Start ()
		{
			for (int i = 0; i < 250; i++) {
				NPCSpawnState state = new NPCSpawnState ();
				state.Id = (ushort)(i);
				// The index runs from 0 to the number of names minus one; the cast yields a named
				// member only where the enum values are consecutive from 0.
				state.NPCName = (TelraRio.NPCList)UnityEngine.Random.Range (0, Enum.GetNames (typeof(TelraRio.NPCList)).Length);

				Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer ();
				TelraRio.Network.DataEncoder.Instance.WriteTo (buffer, state);

				buffer.ResetOffset ();
				NPCSpawnState readed = (NPCSpawnState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

				// Assert

				IntegrationTest.Assert (state.Id == readed.Id, "id not decod");
				IntegrationTest.Assert (state.NPCName == readed.NPCName, "name not decod");
			}

			IntegrationTest.Pass (gameObject);
		}
	}
}
