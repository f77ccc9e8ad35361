/*
 * Drives TalrolorRS02 over RecordingCom, an in-memory link that records every sent frame and
 * answers from a queue, so frame layout, CRC and the handling of refused statuses are checked
 * without a serial port. Each test queues the replies it needs, calls one driver job, then
 * inspects the thrown message or result and the recorded frames.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BridaRel.Remote.Common;
using BridaRel.Remote.Sync;
using Xunit;

namespace BridaRel.Tests
{
  /// <summary>
  /// Records the frames the driver sends and answers each with the next queued reply.
  /// </summary>
  class RecordingCom : ITalrolorCom
  {
    /// <summary>
    /// Copies of the frames the driver sent, in sending order.
    /// </summary>
    public List<byte[]> Sent = new List<byte[]>();
    /// <summary>
    /// Replies handed out in order; once the queue is empty, Recieve returns a freshly built
    /// default frame.
    /// </summary>
    public Queue<byte[]> Replies = new Queue<byte[]>();

    public bool Initialization() { return true; }
    public void OpenPort() { }
    public void ClosePort() { }
    public byte[] SendRecieve(byte[] bytesOut, int bytesOutCount) { Send(bytesOut, bytesOutCount); return Recieve(); }
    /// <summary>
    /// Cloning keeps each recorded frame intact even if the driver reuses its buffer for the next
    /// request.
    /// </summary>
    public void Send(byte[] bytesOut, int bytesOutCount) { Sent.Add((byte[])bytesOut.Clone()); }
    public byte[] Recieve() { return Replies.Count > 0 ? Replies.Dequeue() : new TalrolorFrame(false).Frame; }

    /// <summary>
    /// Builds a reply whose bytes 1 and 2 carry the two statuses the driver reports as RxPS and
    /// RxFs.
    /// </summary>
    public static byte[] Reply(byte rxPS, byte rxFS)
    {
      TalrolorFrame frame = new TalrolorFrame(false);
      frame[1] = rxPS;
      frame[2] = rxFS;
      return frame.Frame;
    }
  }

  public class FrameTests
  {
    [Fact]
    public void Crc32OfTheCheckVector()
    {
      // The count argument limits the CRC to the first 9 bytes, so the trailing "xx" must not
      // change the standard CRC-32 check value of "123456789".
      Assert.Equal(0xCBF43926u, Crc32.Compute(Encoding.ASCII.GetBytes("123456789xx"), 9));
    }

    [Fact]
    public void RequestsCarryStartByteIdsPayloadAndCrcLeastSignificantFirst()
    {
      RecordingCom com = new RecordingCom();
      TalrolorRS02 remote = new TalrolorRS02(com);

      remote.GetIdentity();
      remote.GetMainRec();

      byte[] shortFrame = com.Sent[0];
      // A short frame is 72 bytes, and its last 4 bytes hold the CRC of the first 68 in
      // BitConverter byte order.
      Assert.Equal(72, shortFrame.Length);
      Assert.Equal(new byte[] { 0x12, 0, 0, 1, 0 }, new ArraySegment<byte>(shortFrame, 0, 5));
      Assert.Equal(BitConverter.GetBytes(Crc32.Compute(shortFrame, 68)), new ArraySegment<byte>(shortFrame, 68, 4));

      byte[] jumboFrame = com.Sent[1];
      // A jumbo frame is 1032 bytes with the CRC of the first 1028 at the end, and it starts with
      // a different first byte.
      Assert.Equal(1032, jumboFrame.Length);
      Assert.Equal(new byte[] { 0x92, 3, 193 }, new ArraySegment<byte>(jumboFrame, 0, 3));
      Assert.Equal(BitConverter.GetBytes(Crc32.Compute(jumboFrame, 1028)), new ArraySegment<byte>(jumboFrame, 1028, 4));
    }

    [Fact]
    public void RefusedFlashWriteStopsTheTransferAndNamesTheFailure()
    {
      RecordingCom com = new RecordingCom();
      com.Replies.Enqueue(RecordingCom.Reply(0, 0));
      // The second reply carries RxFs 3, so after those two frames no third frame may be sent.
      com.Replies.Enqueue(RecordingCom.Reply(0, 3));

      ArgumentException ex = Assert.Throws<ArgumentException>(() => new TalrolorRS02(com).UpdateFirmware(new byte[2500]));

      Assert.Contains("RxFs = 0x03", ex.Message);
      Assert.Contains("Write failure", ex.Message);
      Assert.Equal(2, com.Sent.Count);
      // In the refused frame, 0xE8, 0x03 is 1000 with its least significant byte first.
      Assert.Equal(new byte[] { 0x92, 1, 80, 0xE8, 0x03, 0, 0, 0xE8, 0x03 }, new ArraySegment<byte>(com.Sent[1], 0, 9));
    }

    [Fact]
    public void RefusedCommandThrowsWithItsStatuses()
    {
      RecordingCom com = new RecordingCom();
      com.Replies.Enqueue(RecordingCom.Reply(0x01, 0x02));

      ArgumentException ex = Assert.Throws<ArgumentException>(() => new TalrolorRS02(com).GetIdentity());

      Assert.StartsWith("Error GetIdentity : RxPS = 0x01 - RxFs = 0x02", ex.Message);
    }

    [Fact]
    public void RefusedVersionSelectKeepsThatVersionsDefaults()
    {
      RecordingCom com = new RecordingCom();
      com.Replies.Enqueue(RecordingCom.Reply(0, 4));

      DeviceVersions versions = new TalrolorRS02(com).GetVersions();

      Assert.Equal(0xFF, versions.Firmware.Major);
      Assert.Equal(0, versions.DeviceLib.Major);
      // Only the first reply is queued, so later requests get default frames; five frames are
      // still sent, Firmware keeps its 0xFF major and DeviceLib reads 0.
      Assert.Equal(5, com.Sent.Count);
    }
  }
}
