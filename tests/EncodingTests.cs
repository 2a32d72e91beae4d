using System.Linq;
using Assets.Network.BitUtils;
using TelraRio.Enemy;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The wire rules the encoding rests on, through the Game scene's registry as the program builds it.
public class EncodingTests
{
    public EncodingTests()
    {
        EngineLoop.Reset();
        Scenes.SceneBuilders.RegisterAll();
        SceneManager.LoadScene("Game");
        EngineLoop.Step();
    }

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
        buffer.WriteInt(0, EncodingAdapterHelper.Instance.PacketCodeSize);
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
        Assert.True(ids.Max() < 1 << EncodingAdapterHelper.Instance.PacketCodeSize);
        foreach (var confirmed in new[] { typeof(OnSceneLoadState), typeof(NPCSpawnState), typeof(VehicleSpawnState) })
        {
            Assert.InRange(DataEncoder.Instance.GetEncoderIdByType(confirmed), 1, 31);
        }
    }
}
