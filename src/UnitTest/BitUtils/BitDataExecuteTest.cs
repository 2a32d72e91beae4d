/*
 * Round-trips values through BitData and asserts on the results inside a Unity integration test.
 * Each case encodes with a From* factory, then decodes with the matching Get* or Extract* call,
 * passing the same range, bit count or precision again. Extract* calls hand back the unread bits
 * through an out parameter, which the test usually writes into the same variable so the next read
 * continues from there. The raw-byte checks show the expected layout: bits fill each byte from its
 * most significant end, and unused low bits stay zero. Two helper methods turn angular error and
 * bit length into assertions, and the scene passes only after every case has run.
 */
using UnityEngine;
using Network.BitUtils;

namespace UnitTest.BitUtils
{
	/// <summary>
	/// Unity Test Tools attributes: the test runs dynamically in the scene named Game, with a
	/// timeout of 2, and is marked to succeed based on its assertions.
	/// </summary>
	[IntegrationTest.DynamicTest("Game")]
	[IntegrationTest.Timeout(2)]
	[IntegrationTest.SucceedWithAssertions]
	public class BitDataExecuteTest : MonoBehaviour
	{
		/// <summary>
		/// Used only by the last enum round trip, where FromEnum infers the type argument from its
		/// value.
		/// </summary>
		public enum Kind
		{
			Launcher,
			Rocket,
			HeliRocket,
			TankGun,
		}
		public enum TestEnum1 { xx = 1, yy = 0x02, zz = -3, aa = 0};
		/// <summary>
		/// Mixes a negative member, zero, and the aliases x1 and x2, which share values with xx and
		/// yy, so the enum round trips cover negative and duplicate underlying values.
		/// </summary>
		public enum TestEnum2 { xx = 1, yy = 0x02, zz = -3, aa = 0, x1 = TestEnum2.xx, x2 = TestEnum2.yy, x3 = 3,  x4 = 4, x5 = 5  };

		/// <summary>
		/// Unity calls Start once. Every case runs here in order, and IntegrationTest.Pass is
		/// reached only after the last one.
		/// </summary>
		public void Start()
		{
			BitData entity;

			// One tenth is passed as the encoding precision. It is also the largest angle, in
			// degrees as Vector3.Angle reports, by which the decoded direction may differ from the
			// original.
			float bitPrecision = 1.0f / 10.0f; 

			// Direction Testing
			Vector3 direction = Vector3.back;
			// ExtractDirection returns the decoded vector and writes the unread remainder back
			// into entity through the out parameter. The six axis cases each test one sign of one
			// component.
			entity = BitData.FromDirection (direction, bitPrecision);
			Vector3 decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("Back test", direction, decodedDirection, bitPrecision, entity);

			direction = Vector3.forward;
			entity = BitData.FromDirection (direction, bitPrecision);
			decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("Forward test", direction, decodedDirection, bitPrecision, entity);

			direction = Vector3.right;
			entity = BitData.FromDirection (direction, bitPrecision);
			decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("Right test", direction, decodedDirection, bitPrecision, entity);

			direction = Vector3.left;
			entity = BitData.FromDirection (direction, bitPrecision);
			decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("Left test", direction, decodedDirection, bitPrecision, entity);

			direction = Vector3.up ;
			entity = BitData.FromDirection (direction, bitPrecision);
			decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("Up test", direction, decodedDirection, bitPrecision, entity);

			direction = Vector3.down;
			entity = BitData.FromDirection (direction, bitPrecision);
			decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("Down test", direction, decodedDirection, bitPrecision, entity);

			// This vector is neither unit length nor on an axis. Only its direction is compared,
			// since Vector3.Angle ignores magnitude.
			direction = new Vector3(1,2,3);
			entity = BitData.FromDirection (direction, bitPrecision);
			decodedDirection = entity.ExtractDirection (bitPrecision, out entity);
			AssertDirectionAngles("123 test", direction, decodedDirection, bitPrecision, entity);

			//### Checking int data
			// 3-bit
			entity = BitData.FromInt(2,3, 0, 7);
			// 2 in 3 bits over 0..7 is 010. Stored from the top bit down, that gives 0100 0000 =
			// 0x40, with the five low bits zero.
			IntegrationTest.Assert(entity.GetRawData()[0].Equals((byte)0x40), "3-bit int test");

			//### float data
			// Float Floor decode
			entity = BitData.FromFloat(-0.5f, 8, -0.5f, 0.5f);
			// The range minimum maps to all zero bits.
			IntegrationTest.Assert(entity.GetRawData()[0].Equals((byte)0x00), "Float Floor Test");

			// Float Middle decode
			entity = BitData.FromFloat(0, 16, -10, 10);
			// 0 is the midpoint of -10..10, so the 16-bit code is 1000 0000 0000 0000, split over
			// the two bytes as 0x80 and then 0x00.
			IntegrationTest.Assert(entity.GetRawData()[0]==0x80, "Float Middle Test");
			IntegrationTest.Assert(entity.GetRawData()[1]==0x00, "Float Middle Test");

			// Float Top decode
			entity = BitData.FromFloat(5, 12, -10, 5);
			// 5 is the range maximum, so all 12 bits are ones. That gives 0xFF in the first byte
			// and 1111 0000 = 0xF0 in the second, whose four low bits are padding.
			IntegrationTest.Assert(entity.GetRawData()[0]==0xFF, "Float Top Test");
			IntegrationTest.Assert(entity.GetRawData()[1]==0xF0, "Float Top Test");

			// Float decode
			entity = BitData.FromFloat(0.25f, 12, -10, 5);
			float recovered = entity.GetFloat(-10, 5);
			// Since the minimum maps to all zeros and the maximum to all ones, 12 bits over a span
			// of 15 give steps of 15/4095, about 0.0037. The 0.01 bound leaves room for rounding.
			IntegrationTest.Assert(Mathf.Abs(0.25f - recovered) < 0.01f,  "Float decode 0.01 percision");

			entity = BitData.FromFloat(0.299f, 8, -0.5f, 0.5f);
			recovered = entity.GetFloat(-0.5f, 0.5f);
			// 8 bits over a span of 1 give steps of 1/255, about 0.0039, so the 0.04 bound is
			// about ten steps wide.
			IntegrationTest.Assert(Mathf.Abs(0.299f - recovered) < 0.04f,  "Float decode 8 bit percision");

			// Float MaxValue
			entity = BitData.FromFloat(50, 8, 0, 50);
			recovered = entity.GetFloat(0, 50);
			// The endpoints must decode exactly, apart from float noise, even at only 8 bits.
			IntegrationTest.Assert(Mathf.Abs(50 - recovered) < 0.001f,  "Decode maxValue");

			// Float MinValue
			entity = BitData.FromFloat(0, 8, 0, 50);
			recovered = entity.GetFloat(0, 50);
			IntegrationTest.Assert(Mathf.Abs(0 - recovered) < 0.001f,  "Decode minValue");

			// Float One bit precision
			entity = BitData.FromFloat(1, 1, 0, 1);
			recovered = entity.GetFloat(0, 1);
			// With one bit there are only two codes, so the maximum and minimum must come back as
			// exactly 1 and 0.
			IntegrationTest.Assert(recovered == 1, "Float with 1 bit precision True");

			entity = BitData.FromFloat(0, 1, 0, 1);
			recovered = entity.GetFloat(0, 1);
			IntegrationTest.Assert(recovered == 0, "Float with 1 bit precision False");

			// Bool testing
			entity = BitData.FromBool(true);
			bool boolRecovered = entity.GetBool();
			IntegrationTest.Assert(boolRecovered == true, "Bool True");

			entity = BitData.FromBool(false);
			boolRecovered = entity.GetBool();
			IntegrationTest.Assert(boolRecovered == false, "Bool False");

			// Int out of bound test
			try{
				// 5 lies below the minimum of 100, so the test expects a BitDataException. The
				// second catch turns any other exception type into a failure.
				entity = BitData.FromInt(5,8,100,1000);
				IntegrationTest.Fail( "Value out of bounds, exception expected");
			}
			catch(BitDataException){}
			catch(System.Exception){
				IntegrationTest.Fail( "Value out of bounds, exception expected");
			}

			// zero-percision test
			try{
				// A bit count of 0 must also raise a BitDataException rather than encode anything.
				entity = BitData.FromInt(5,0,1,200);
				IntegrationTest.Fail( "0-percision Exception expected.");
			}
			catch(BitDataException){}
			catch(System.Exception){
				IntegrationTest.Fail( "0-percision Exception expected.");
			}

			// Int Middle decode
			entity = BitData.FromInt(100,8,1,200);
			int intRecovered = entity.GetInt(1,200);
			// 8 bits over 1..200 give steps of 199/255, which is finer than 1, so 100 is expected
			// back exactly.
			IntegrationTest.Assert(intRecovered == 100,"Int Middle Test");

			// Int Top decode
			entity = BitData.FromInt(200,4,1,200);
			intRecovered = entity.GetInt(1,200);
			// Even with only 4 bits, the maximum 200 maps to the top code and decodes back to 200
			// exactly.
			IntegrationTest.Assert(intRecovered == 200,"Int Top Test");

			// Int Floor decode
			entity = BitData.FromInt(1,3,1,200);
			intRecovered = entity.GetInt(1,200);
			IntegrationTest.Assert(intRecovered == 1,"Int Floor Test");

			// Int low precision test
			entity = BitData.FromInt(120,3,1,200);
			intRecovered = entity.GetInt(1,200);
			// 3 bits give 8 levels over 1..200, steps of about 28, so 120 may only come back
			// roughly, within half a step of 120.
			IntegrationTest.Assert(Mathf.Abs(intRecovered - 120) < 15,"Int low precision test");

			// ExtractBool test
			BitData entity2 = new BitData(new byte[] {0x80, 0xC0});
			// 0x80, 0xC0 is 1000 0000 1100 0000. Splitting after 1 bit leaves 1 (true) in the
			// first part. The second part holds the 15 bits 000 0000 1100 0000 = 192, read over
			// 0..32767, the full 15-bit range.
			entity2.Split( 1, out entity, out entity2 );
			IntegrationTest.Assert(entity.GetBool() == true, "External array");
			IntegrationTest.Assert(entity2.GetInt(0,32767) == 192, "External array");

			// Precision(0;1) 0.05f
			IntegrationTest.Assert( (BitData.GetFloatBitPrecision(0.05f, 0f, 1f) == 5), "Precision (0;1) 0.05f");

			// Precision(-1;1) 0.05f
			IntegrationTest.Assert( (BitData.GetFloatBitPrecision(0.05f, -1f, 1f) == 6), "Precision (-1;1)");

			// Precision(0;100) 0.01f
			IntegrationTest.Assert((BitData.GetFloatBitPrecision( 0.01f, 0f, 100f ) == 14), "Precision (0;100) 0.01f");

			// Extract Int
			entity = BitData.FromInt(3,3,0,4);
			// ExtractInt takes the minimum, maximum and bit count, returns 3, and passes the
			// remaining bits on through entity.
			IntegrationTest.Assert((entity.ExtractInt(0,4,3, out entity)) == 3, "Extract Int test");

			// Compress float to 0 percision
			entity = BitData.FromFloat(0f,8,0,100);
			// With the extra true argument, the minimum of 0..100 must decode to exactly 0f. It is
			// compared with == rather than within a tolerance.
			IntegrationTest.Assert(entity.GetFloat(0,100, true)==0f, "Round to null float test");

			// Euler angles encode test
			bitPrecision = 1.0f / 10.0f; 

			// Receives the unread bits from each ExtractQuaternion call; the assertions are given
			// the encoded entity instead.
			BitData remainder;
			Quaternion q = Quaternion.Euler(0f,0f,0f);
			// Each quaternion case encodes and decodes with the same precision and
			// EncodeAngleAxis. AssertAngleComponents then checks both the angular error and the
			// encoded length for that pair.
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XYZ);
			Quaternion decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XYZ);
			AssertAngleComponents("Zero test", q, decodedQ, bitPrecision, EncodeAngleAxis.XYZ, entity);


			// A finer precision of 0.01 tightens the error bound and changes the bit length that
			// GetBitPrecisionQuaternion must predict.
			bitPrecision = 1.0f / 100.0f; 
			q = Quaternion.Euler(0f,0f,0f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XYZ);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XYZ);
			AssertAngleComponents("Precision test", q, decodedQ, bitPrecision, EncodeAngleAxis.XYZ, entity);

			bitPrecision = 1.0f / 10.0f; 
			// Euler angles of whole turns give the identity rotation, so the decoded result must
			// match the zero case within precision.
			q = Quaternion.Euler(360f,360f,360f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XYZ);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XYZ);
			AssertAngleComponents("360 test", q, decodedQ, bitPrecision, EncodeAngleAxis.XYZ, entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(-360f,-360f,-360f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XYZ);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XYZ);
			AssertAngleComponents("-360 test", q, decodedQ, bitPrecision, EncodeAngleAxis.XYZ, entity);


			bitPrecision = 1.0f / 10.0f; 
			// Angles of several turns, including a negative one, are accepted. Only the resulting
			// rotations are compared, not the input numbers.
			q = Quaternion.Euler(800f,2800f, -400f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XYZ);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XYZ);
			AssertAngleComponents("Big angles test", q, decodedQ, bitPrecision,EncodeAngleAxis.XYZ, entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(95f,65f, 15f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.X);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.X);
			// With only X encoded, the expected rotation keeps just the X angle and zeroes the
			// others. That angle is taken from q.eulerAngles, Unity's own decomposition of q,
			// rather than the literal 95.
			Quaternion q2 = Quaternion.Euler(q.eulerAngles.x, 0f, 0f);
			AssertAngleComponents("Encode X-axis test", q2, decodedQ, bitPrecision, EncodeAngleAxis.X,entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(95f,65f, 15f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.Y);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.Y);
			q2 = Quaternion.Euler(0f,q.eulerAngles.y, 0f);
			AssertAngleComponents("Encode Y-axis test", q2, decodedQ, bitPrecision, EncodeAngleAxis.Y,entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(95f,65f, 15f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.Z);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.Z);
			q2 = Quaternion.Euler(0f,0f, q.eulerAngles.z);
			AssertAngleComponents("Encode Z-axis test", q2, decodedQ, bitPrecision, EncodeAngleAxis.Z,entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(95f,65f, 15f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XY);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XY);
			// Two-axis modes keep both named components from q.eulerAngles and zero the third.
			q2 = Quaternion.Euler(q.eulerAngles.x,q.eulerAngles.y, 0f);
			AssertAngleComponents("Encode XY-axis test", q2, decodedQ, bitPrecision, EncodeAngleAxis.XY,entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(95f,65f, 15f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.XZ);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.XZ);
			q2 = Quaternion.Euler(q.eulerAngles.x,0f, q.eulerAngles.z);
			AssertAngleComponents("Encode XZ-axis test", q2, decodedQ, bitPrecision, EncodeAngleAxis.XZ,entity);


			bitPrecision = 1.0f / 10.0f; 
			q = Quaternion.Euler(95f,65f, 15f);
			entity = BitData.FromQuaternion(q, bitPrecision, EncodeAngleAxis.YZ);
			decodedQ = entity.ExtractQuaternion(bitPrecision, out remainder, EncodeAngleAxis.YZ);
			q2 = Quaternion.Euler(0f,q.eulerAngles.y, q.eulerAngles.z);
			AssertAngleComponents("Encode YZ-axis test", q2, decodedQ, bitPrecision, EncodeAngleAxis.YZ,entity);

			// Enum test
			entity = BitData.FromEnum<TestEnum1>(TestEnum1.zz);
			// Add appends the second encoding after the first. The two ExtractEnum calls must read
			// them back in the same order and with the same enum types, each passing the remainder
			// on through entity.
			entity = entity.Add(BitData.FromEnum<TestEnum1>(TestEnum1.aa) );
			IntegrationTest.Assert((entity.ExtractEnum<TestEnum1>(out entity)).Equals( TestEnum1.zz), "Enum lenght 4 Test");
			IntegrationTest.Assert((entity.ExtractEnum<TestEnum1>(out entity)).Equals( TestEnum1.aa), "Enum lenght 4 Test");

			entity = BitData.FromEnum<TestEnum2>(TestEnum2.aa);
			// Chains three encodings of two enum types. The third read uses TestEnum1 because that
			// is the type the last value was written with.
			entity = entity.Add ( BitData.FromEnum<TestEnum2>(TestEnum2.x4) ).Add ( BitData.FromEnum<TestEnum1>(TestEnum1.xx) );
			IntegrationTest.Assert((entity.ExtractEnum<TestEnum2>(out entity)).Equals( TestEnum2.aa), "Enum lenght 9 Test");
			IntegrationTest.Assert((entity.ExtractEnum<TestEnum2>(out entity)).Equals( TestEnum2.x4), "Enum lenght 9 Test");
			IntegrationTest.Assert((entity.ExtractEnum<TestEnum1>(out entity)).Equals( TestEnum1.xx), "Enum lenght 9+9+4 Test");

			entity = BitData.FromEnum(Kind.HeliRocket);
			// FromEnum infers Kind from its argument, but ExtractEnum needs the type stated
			// explicitly.
			IntegrationTest.Assert( entity.ExtractEnum<Kind>(out entity) == Kind.HeliRocket, "Enum Kind.HeliRocket test");


			IntegrationTest.Pass(gameObject);
		}

		/// <summary>
		/// Quaternion.Angle gives the whole rotation difference in degrees, so precision serves as
		/// the error bound in degrees here. The second check ties BitLength to the size
		/// GetBitPrecisionQuaternion predicts for the same precision and axis mode.
		/// </summary>
		void AssertAngleComponents(string testTitle, Quaternion origin, Quaternion result, float precision, EncodeAngleAxis axis, BitData bitData)
		{
			IntegrationTest.Assert(Quaternion.Angle(origin, result) < precision, string.Format("{0}. x={1} given precision is {2}, real precision is {3}, encoded axis are {4}", 
				testTitle, origin.eulerAngles.x, precision, Quaternion.Angle(origin, result), axis));

			IntegrationTest.Assert(bitData.BitLength == BitData.GetBitPrecisionQuaternion(precision, axis), string.Format("{0}. GetBitPrecisionQuaternion error", testTitle));
		}

		/// <summary>
		/// Passes when the decoded direction lies within precision degrees of the original. On
		/// failure, the message reports both vectors component by component.
		/// </summary>
		void AssertDirectionAngles(string testTitle, Vector3 origin, Vector3 result, float precision, BitData bitData)
		{
			IntegrationTest.Assert(Vector3.Angle(origin, result) < precision,  
				string.Format("{0}. " +
					"given precision is {1}, real precision is {2}. " +
					"Origin vector is ({3},{4},{5}), result vector is ({6},{7},{8})",
					testTitle, precision, Vector3.Angle(origin, result), 
					origin.x, origin.y, origin.z,
					result.x, result.y, result.z ));
		}
	}
}
