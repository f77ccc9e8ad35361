using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BridaRel.Remote.Common;
using BridaRel.Remote.Sync;
using Xunit;

namespace BridaRel.Tests
{
  /// <summary>
  /// Each driver job through the program's own SerialPort and TalrolorRS02, against the RS02 remote
  /// stand-in on a pty pair.
  /// </summary>
  public class RemoteJobsTests : IDisposable
  {
    /// <summary>
    /// As a field initializer this runs before the constructor body, so the pty link exists when
    /// the port opens.
    /// </summary>
    readonly Rig _rig = new Rig("RS02-0042", "first record", "second record");
    readonly SerialPort _port;
    readonly TalrolorRS02 _remote;

    public RemoteJobsTests()
    {
      _port = new SerialPort(_rig.PortA);
      _port.OpenPort();
      _remote = new TalrolorRS02(_port);
    }

    public void Dispose()
    {
      _port.Dispose();
      _rig.Dispose();
    }

    [Fact]
    public void ReadsIdentityFromAShortReply()
    {
      Identity identity = _remote.GetIdentity();
      Assert.Equal(1, identity.ProtocolVersionMajor);
      Assert.Equal(2, identity.FirmwareID);
    }

    [Fact]
    public void ReadsMainRecordsFromAJumboReply()
    {
      MainRecords mainRecords = _remote.GetMainRec();
      Assert.Equal("RS02-0042", mainRecords.DeviceSerialNumber);
      Assert.Equal(5, mainRecords.ProductID);
    }

    [Fact]
    public async Task KeepsTheReadTimeoutWhenThePortOpensAfterTheDriver()
    {
      // Building the driver on a closed port and opening it afterwards checks that a read timeout
      // still applies when the open comes later.
      _port.ClosePort();
      TalrolorRS02 remote = new TalrolorRS02(_port);
      _port.OpenPort();
      _rig.Remote.Dispose();

      Task<Identity> read = Task.Run(() => remote.GetIdentity());
      // WhenAny yields the read task only if it finished within 15 s; otherwise the delay wins and
      // Assert.Same fails.
      Assert.Same(read, await Task.WhenAny(read, Task.Delay(15000)));
      await Assert.ThrowsAsync<TimeoutException>(() => read);
    }

    [Fact]
    public void ReadsSerialNumber()
    {
      Assert.Equal("RS02-0042", _remote.GetDeviceSerialNumber());
    }

    [Theory]
    [InlineData("firmware")]
    [InlineData("device lib")]
    [InlineData("remote lib")]
    public void FlashesAnImageInChunksOf1000AndReadsItsVersion(string target)
    {
      // Byte i is i*7 truncated to a byte; 2500 bytes in chunks of 1000 give writes of 1000, 1000
      // and 500 bytes.
      byte[] image = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
      if (target == "firmware") _remote.UpdateFirmware(image);
      if (target == "device lib") _remote.UpdateDeviceLib(image);
      if (target == "remote lib") _remote.UpdateRemoteLib(image);

      _rig.Remote.WaitFor("flash " + target + " write at 0: 1000 bytes");
      _rig.Remote.WaitFor("flash " + target + " write at 1000: 1000 bytes");
      _rig.Remote.WaitFor("flash " + target + " write at 2000: 500 bytes, image 2500 bytes");
      DeviceVersions versions = _remote.GetVersions();
      BridaRel.Remote.Sync.Version version = target == "firmware" ? versions.Firmware : target == "device lib" ? versions.DeviceLib : versions.RemoteLib;
      // The version read back carries the CRC-32 of the whole image.
      Assert.Equal(Crc32.Compute(image, image.Length), version.CRC);
      // The image not flashed reads CRC 0: firmware is compared against remote lib, the libs
      // against firmware.
      Assert.Equal(0u, (target == "firmware" ? versions.RemoteLib : versions.Firmware).CRC);
    }

    [Fact]
    public void ShowsAMessageOnTheScreen()
    {
      _remote.DisplayMessageOnScreen(TRemoteMessage.ValidationCode, "123456");
      _rig.Remote.WaitFor("message ValidationCode \"123456\"");
    }

    [Fact]
    public void UploadsThenErasesLiveRecords()
    {
      LiveRecordsLib records = _remote.UploadsLiveRecords();
      // Record data is padded with zero bytes, hence the trim before comparing text.
      Assert.Equal(new[] { "first record", "second record" }, records.LiveRecordsList.Select(r => Encoding.ASCII.GetString(r.Data).TrimEnd('\0')));

      _remote.EraseLiveRecords();
      _rig.Remote.WaitFor("2 live records erased");
      Assert.Empty(_remote.UploadsLiveRecords().LiveRecordsList);
    }

    [Fact]
    public void ReadsPressedKeys()
    {
      _rig.Remote.Send("Up, Enter");
      _rig.Remote.WaitFor("keys pressed");
      // The pressed keys come back as one ushort with their flags ORed together.
      Assert.Equal((ushort)(TKeyPressed.Up | TKeyPressed.Enter), _remote.CheckKeyPressed());
    }

    [Fact]
    public void ResetsAndShutsDownWithoutReply()
    {
      _remote.ResetDevice();
      _remote.ShutDownDevice();
      _rig.Remote.WaitFor("reset");
      _rig.Remote.WaitFor("shut down");
    }

    [Fact]
    public void SetsDateAndTime()
    {
      _remote.SetDeviceDateTime(new DateTime(2026, 12, 13, 10, 20, 30));
      _rig.Remote.WaitFor("date set 2026-12-13 10:20:30");
    }
  }
}
