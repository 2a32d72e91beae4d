/*
 * Writes network states into a BitBuffer with DataEncoder, rewinds the buffer and reads the states
 * back in the order they were written. The checks confirm that each message uses exactly its own
 * bits and that the stream ends at a zero packet code. The constructor brings the Game scene up
 * before every test, because xUnit makes a new class instance for each test. Other tests check the
 * int, enum and string codecs directly, and the last theory checks how increments compare across
 * the byte wrap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Network.BitUtils;
using Network.BitUtils;
using TelraRio.Enemy;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The wire rules the encoding rests on, through the Game scene's registry as the program builds it.
public class EncodingTests
{
    /// <summary>
    /// Resets the loop and loads the Game scene again for this test. It then steps once so the load
    /// is processed before the test body uses DataEncoder.Instance or the adapter registry.
    /// </summary>
    public EncodingTests()
    {
        EngineLoop.Reset();
        Scenes.SceneBuilders.RegisterAll();
        SceneManager.LoadScene("Game");
        EngineLoop.Step();
    }

    /// <summary>
    /// Runs once per controller type. If an NPC state of any type wrote a different number of bits
    /// than it reads, the chat message after it would be read from the wrong offset and its text
    /// would not match.
    /// </summary>
    [Theory]
    [InlineData(BaseNPC.NPCControllerType.None)]
    [InlineData(BaseNPC.NPCControllerType.Simple)]
    [InlineData(BaseNPC.NPCControllerType.Smart)]
    [InlineData(BaseNPC.NPCControllerType.DeadBody)]
    public void DatagramReadsEveryMessageAfterAnNpcStateUntilTheZeroCode(BaseNPC.NPCControllerType type)
    {
        var buffer = new BitBuffer();
        DataEncoder.Instance.WriteTo(buffer, new NPCState { Id = 3, Rotation = Quaternion.identity, Input = new NPCInput(type) });
        DataEncoder.Instance.WriteTo(buffer, new ChatMessageState { PlayerId = 7, MessageText = "hi" });
        // A packet code of zero, written in PacketCodeSize bits, ends the datagram. ReadFrom
        // returns null on it, as the last assertion expects.
        buffer.WriteInt(0, EncodingAdapterHelper.Instance.PacketCodeSize);
        // Rewinds to bit zero so the reads start where the writes did.
        buffer.ResetOffset();

        Assert.Equal((ushort)3, ((NPCState)DataEncoder.Instance.ReadFrom(buffer)).Id);
        Assert.Equal("hi", ((ChatMessageState)DataEncoder.Instance.ReadFrom(buffer)).MessageText);
        Assert.Null(DataEncoder.Instance.ReadFrom(buffer));
    }

    [Fact]
    public void AdapterIdsAreUniqueNonZeroAndConfirmedStatesFitAConfirmMessage()
    {
        var ids = EncodingAdapterHelper.Instance.GetAdapters().Select(a => (int)a.GetAdapterId()).ToList();
        Assert.DoesNotContain(0, ids);
        Assert.Equal(ids.Count, ids.Distinct().Count());
        // 1 << PacketCodeSize is the number of codes the field can hold, so every id must be below
        // it to be written without losing high bits.
        Assert.True(ids.Max() < 1 << EncodingAdapterHelper.Instance.PacketCodeSize);
        foreach (var confirmed in new[] { typeof(OnSceneLoadState), typeof(NPCSpawnState), typeof(VehicleSpawnState) })
        {
            // Confirmed states need ids from 1 to 31, the non-zero values of five bits.
            Assert.InRange(DataEncoder.Instance.GetEncoderIdByType(confirmed), 1, 31);
        }
    }

    // A smart NPC's look position reaches the reader, relative to its position: within the steps of its height (0.59) and
    // of the look offset (0.32).
    [Fact]
    public void SmartNpcStateCarriesItsLookPosition()
    {
        var state = new SmartNPCState { Id = 3, Position = new Vector3(1f, 0f, 2f), Rotation = Quaternion.identity, Input = new NPCInput(BaseNPC.NPCControllerType.Smart) };
        state.Input.SmartInput = new SmartHumanoidAnimationController.Input { LookPos = new Vector3(6f, 0f, 2f) };
        var buffer = new BitBuffer();
        DataEncoder.Instance.WriteTo(buffer, state);
        buffer.ResetOffset();

        var read = (SmartNPCState)DataEncoder.Instance.ReadFrom(buffer);
        Assert.True(Vector3.Distance(state.Input.SmartInput.LookPos, read.Input.SmartInput.LookPos) < 1f);
    }

    // Ints come back as written: a middle value of a range of valueCount + 1, and one above 2^24 in 25 bits.
    [Fact]
    public void BitBufferReadsBackTheIntsItWrote()
    {
        var buffer = new BitBuffer();
        buffer.WriteInt(2, 0, 4);
        // 2^24 + 1 = 16777217 is the smallest positive int a float cannot hold exactly. A read
        // that went through float would return 16777216 and fail.
        buffer.WriteInt((1 << 24) + 1, 25);
        buffer.ResetOffset();

        Assert.Equal(2, buffer.ReadInt(0, 4));
        Assert.Equal((1 << 24) + 1, buffer.ReadInt(25));
    }

    [Fact]
    public async Task IntRangeOfMoreThanTwoToThe30ValuesTakes31Bits()
    {
        // The call runs on a task raced against a ten-second delay: Task.WhenAny returns whichever
        // finishes first, so a call that never returns fails Assert.Same instead of hanging the
        // run. The range 0 to 2^30 holds 2^30 + 1 values, one more than 30 bits can count, so 31
        // bits are needed.
        var bits = Task.Run(() => BitArrayIO.GetIntBitPrecision(0, 1 << 30));
        Assert.Same(bits, await Task.WhenAny(bits, Task.Delay(10000)));
        Assert.Equal(31, await bits);
    }

    private enum Three { A, B, C }

    // BitData: the middle of three enum members, and a string with a two-byte character.
    [Fact]
    public void BitDataReadsBackAnEnumAndAString()
    {
        Assert.Equal(Three.B, BitData.FromEnum(Three.B).ExtractEnum<Three>(out _));
        Assert.Equal("h\u00e9llo", BitData.FromString("h\u00e9llo", 10).GetString());
    }

    public static IEnumerable<object[]> StatesAcrossTheWrap()
    {
        // Each row lists the newer state first, then the older: increment 0 against 255 for every
        // state kind, or LastStateIncrement for the callback state.
        yield return new object[] { new CharacterState { Id = 1, Increment = 0 }, new CharacterState { Id = 1, Increment = 255 } };
        yield return new object[] { new VehicleClientState { Id = 1, Increment = 0 }, new VehicleClientState { Id = 1, Increment = 255 } };
        yield return new object[] { new PickupSpawnerState { Id = 1, Increment = 0 }, new PickupSpawnerState { Id = 1, Increment = 255 } };
        yield return new object[] { new ProjectileState { Id = 1, Increment = 0 }, new ProjectileState { Id = 1, Increment = 255 } };
        yield return new object[] { new VehicleClientCallbackState { Id = 1, LastStateIncrement = 0 }, new VehicleClientCallbackState { Id = 1, LastStateIncrement = 255 } };
    }

    // A state counted past the byte's wrap, 0 after 255, is the newer one.
    [Theory]
    [MemberData(nameof(StatesAcrossTheWrap))]
    public void StateCountedPastTheWrapIsMoreActual(IActualizable newer, IActualizable older)
    {
        // Both directions are asserted, so a comparison that called each state newer than the
        // other would fail.
        Assert.True(newer.IsMoreActualThan(older));
        Assert.False(older.IsMoreActualThan(newer));
    }
}
