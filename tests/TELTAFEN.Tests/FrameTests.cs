/*
 * Drives ManageFrame's parser with raw reply bytes and checks which frames come out, checks the
 * check-byte arithmetic of a request, and checks that ManageCMD keeps the reply it was handed.
 * Reply lays out a reply by hand and uses FrameEntity.SetCheck to compute its check byte. Parse
 * feeds chunks to a parser running on a background task and collects a copy of each parsed frame.
 * It then waits and stops the parser.
 */
using DorleDor.BELMEZAProtocol;
using Xunit;

namespace TELTAFEN.Tests;

public class FrameTests
{
    static byte[] Reply(byte idx, byte fn, byte[] data)
    {
        // This entity exists only so SetCheck computes the check byte for these fields; the wire
        // bytes are written out below.
        var e = new FrameEntity { Flag = 0xFF, DevIndex = idx, Dev = 0xFFFF, FrameFunction = fn, DataLenght = (ushort)data.Length, Data = data };
        e.SetCheck();
        // Layout: flag, index, two FF bytes for Dev, function, then length low byte first; for
        // example three data bytes give 03 00, followed by the data and the check byte.
        var bytes = new List<byte> { 0xFF, idx, 0xFF, 0xFF, fn, (byte)data.Length, (byte)(data.Length >> 8) };
        bytes.AddRange(data);
        bytes.Add(e.Check);
        return bytes.ToArray();
    }

    static async Task<List<FrameEntity>> Parse(params byte[][] chunks)
    {
        var parser = new ManageFrame();
        var frames = new List<FrameEntity>();
        // Copies each frame so a collected frame keeps its fields even if the parser reuses the
        // instance it raises.
        parser.FrameParsed += f => frames.Add(new FrameEntity(f));
        _ = Task.Run(parser.StartAnalysisFrame);
        foreach (var chunk in chunks)
        {
            parser.AddData(chunk);
            await Task.Delay(30);
        }
        // The condition never holds, so this always waits the full 300 ms, giving the parser time
        // for the last chunk before it is stopped.
        await TestSetup.WaitFor(() => false, 300);
        parser.StopAnalysisFram();
        return frames;
    }

    [Fact]
    public async Task Reply_bytes_become_a_frame_with_its_fields()
    {
        var frames = await Parse(Reply(2, 0xA9, [1, 2, 3]));

        var f = Assert.Single(frames);
        Assert.Equal((byte)2, f.DevIndex);
        Assert.Equal((ushort)0xFFFF, f.Dev);
        Assert.Equal((byte)0xA9, f.FrameFunction);
        Assert.Equal(new byte[] { 1, 2, 3 }, f.Data);
    }

    [Fact]
    public async Task A_check_byte_of_FF_does_not_spoil_the_next_reply()
    {
        // an empty GetAllBle reply from the hub: its check byte is FF
        var empty = Reply(0xFF, 0x05, []);
        Assert.Equal(0xFF, empty[^1]);

        // Both replies go in one chunk, so the first reply's FF check byte sits directly before
        // the second reply's FF flag; two frames must still come out.
        var frames = await Parse(empty.Concat(Reply(0, 0xA9, [7, 8])).ToArray());

        Assert.Equal(2, frames.Count);
        Assert.Equal((byte)0x05, frames[0].FrameFunction);
        Assert.Equal(new byte[] { 7, 8 }, frames[1].Data);
        Assert.Equal((byte)0, frames[1].DevIndex);
    }

    [Fact]
    public async Task A_reply_whose_check_byte_does_not_match_is_dropped()
    {
        var corrupted = Reply(0, 0xA9, [1, 2]);
        // XOR with 0x55 always changes the byte, so the check no longer matches; the intact reply
        // after it must still parse.
        corrupted[^1] ^= 0x55;

        var frames = await Parse(corrupted.Concat(Reply(1, 0xA9, [3])).ToArray());

        var f = Assert.Single(frames);
        Assert.Equal((byte)1, f.DevIndex);
        Assert.Equal(new byte[] { 3 }, f.Data);
    }

    [Fact]
    public void Request_check_byte_makes_the_frame_sum_to_zero()
    {
        var e = new FrameEntity { Flag = 0xEF, DevIndex = 0xFF, Dev = 0xFFFF, FrameFunction = 0x03, DataLenght = 2, Data = [0x10, 0x20] };
        e.SetCheck();

        // Worked: 0xEF + 3×0xFF + 3 + 2 + 0 + 0x10 + 0x20 = 1057, which is 33 mod 256, so the
        // check must be 223 (0xDF).
        int sum = 0xEF + 0xFF + 0xFF + 0xFF + 0x03 + 2 + 0 + 0x10 + 0x20 + e.Check;
        Assert.Equal(0, sum % 256);
    }

    [Fact]
    public async Task A_waiting_request_keeps_its_own_reply_when_the_parser_reuses_its_entity()
    {
        var cmd = new ManageCMD();
        // The request is started before any reply; the test then changes the same entity after
        // ReceFrame, and the awaited frame must keep the values it had on receipt.
        var pending = cmd.SendCMDWaitResultWithFrame(0, 0xA9, [], 2000);
        var shared = new FrameEntity { Flag = 0xFF, DevIndex = 0, Dev = 0xFFFF, FrameFunction = 0xA9, Data = [1] };

        cmd.ReceFrame(shared);
        shared.FrameFunction = 0xA1;
        shared.Data = [2];

        var (state, frame) = await pending;
        Assert.Equal(APPConstUtils.APPState.APPState_OK, state);
        Assert.Equal(new byte[] { 1 }, frame.Data);
        Assert.Equal((byte)0xA9, frame.FrameFunction);
    }
}
