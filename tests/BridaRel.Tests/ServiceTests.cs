using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BridaRel.Tests
{
  /// <summary>
  /// A remote on a pty pair, the sync server stand-in (unless down) with its data folder, the
  /// Win32_SerialPort list, and the service run by mono-service in that folder.
  /// </summary>
  class ServiceRig : Rig
  {
    public RunningProgram Server;
    public RunningProgram Service;

    public ServiceRig(string serialNumber, bool serverUp = true)
      : base(serialNumber, "first record", "second record")
    {
      Directory.CreateDirectory(DataDir);
      // Only RS02-0001 is listed, so a remote with any other serial is unknown to the server.
      File.WriteAllText(Path.Combine(DataDir, "SerialNumbers.txt"), "RS02-0001\n");
      // A 1500-byte firmware image flashes as a 1000-byte and a 500-byte chunk, and the 3-byte
      // remote lib as one chunk; no device lib file is written.
      File.WriteAllBytes(Path.Combine(DataDir, "Firmware.bin"), Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray());
      File.WriteAllBytes(Path.Combine(DataDir, "RemoteLib.bin"), new byte[] { 1, 2, 3 });
      if (serverUp)
      {
        // Started only when serverUp, so the down-server test finds nothing listening.
        Server = RunningProgram.Mono("SyncServer.exe", "\"" + DataDir + "\"");
        Server.WaitFor("sync server on");
      }
    }

    public string DataDir { get { return Path.Combine(Dir, "data"); } }

    public void Plug(bool plugged)
    {
      // An empty list reads as unplugged; otherwise one line of device id, name and port A,
      // separated by '|', which yields the name "RS02 Remote (A)" seen in the log.
      File.WriteAllText(Path.Combine(Dir, "Win32_SerialPort.txt"), plugged ? @"USB\VID_23FA&PID_1005\1|RS02 Remote (A)|" + PortA + "\n" : "");
    }

    public void StartService()
    {
      // -d: makes the rig folder the service's working directory, the folder that also holds the
      // port list and the log; -l: places the lock file the tests watch.
      Service = new RunningProgram("mono-service", "-d:" + Dir + " -l:" + Path.Combine(Dir, "service.lock") + " --debug " + Path.Combine(BinDir, "BridaRel.SyncService.exe"), Dir);
    }

    public string WaitForLog(string text, int seconds = 30)
    {
      string log = Path.Combine(Dir, "SyncService.log");
      // Polls until the log exists and contains the text, then returns the whole log for further
      // asserts.
      return WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(text) ? File.ReadAllText(log) : null, seconds, text + " in the service log");
    }

    public override void Dispose()
    {
      Service?.Dispose();
      Server?.Dispose();
      base.Dispose();
    }
  }

  public class ServiceTests
  {
    [Fact]
    public void StartSyncsTheListedRemoteAndAReplugWritesNothingNew()
    {
      using (ServiceRig rig = new ServiceRig("RS02-0001"))
      {
        rig.Plug(true);
        rig.StartService();

        // The pairing code is the text between the first pair of quotes in the remote's line;
        // writing it to the server's input completes pairing.
        string code = rig.Remote.WaitFor("message ValidationCode").Split('"')[1];
        rig.Server.Send(code);
        rig.Remote.WaitFor("message PairingSuccessful");
        rig.Remote.WaitFor("message SyncSuccessful");
        rig.Remote.WaitFor("flash firmware write at 1000: 500 bytes");
        rig.Remote.WaitFor("flash remote lib write at 0: 3 bytes");
        rig.Remote.WaitFor("2 live records erased");
        // Only the date part is compared, so the check holds whatever time of day the service set.
        rig.Remote.WaitFor("date set " + DateTime.Now.ToString("yyyy-MM-dd"));
        // Uploaded records are stored in the data folder under the remote's serial number.
        Assert.StartsWith("first record", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(rig.DataDir, "RS02-0001.records"))));
        string log = rig.WaitForLog("Processing RemoteSync: Ending");
        Assert.Contains("Device connected: RS02 Remote (A)", log);
        Assert.Contains("Processing EraseLiveRecords: Ending", log);
        // No device lib image is in the data folder, so no device lib update is expected.
        Assert.DoesNotContain("UpdateDeviceLib", log);

        rig.Plug(false);
        rig.WaitForLog("Device disconnected: RS02 Remote (A)");
        rig.Plug(true);
        // The first sync already erased the records, so the replug's erase reports 0.
        rig.Remote.WaitFor("0 live records erased");
        rig.Remote.WaitFor("message SyncSuccessful");
        // Still three flash lines in total, the two firmware chunks and the remote lib, so the
        // replug flashed nothing; a single ValidationCode line means no second pairing.
        Assert.Equal(3, rig.Remote.Output.Split('\n').Count(l => l.StartsWith("flash")));
        Assert.Single(rig.Remote.Output.Split('\n'), l => l.Contains("ValidationCode"));

        rig.Service.Terminate();
        // After SIGTERM the service must have removed its lock file.
        Assert.False(File.Exists(Path.Combine(rig.Dir, "service.lock")));
      }
    }

    [Fact]
    public void UnplugWhilePairingEndsTheSyncWithAWarning()
    {
      using (ServiceRig rig = new ServiceRig("RS02-0001"))
      {
        rig.Plug(false);
        rig.StartService();
        // The lock file shows the service is running; the probe returns a non-null string as soon
        // as it exists.
        Rig.WaitFor(() => File.Exists(Path.Combine(rig.Dir, "service.lock")) ? "" : null, 20, "service start");
        rig.Plug(true);
        rig.Remote.WaitFor("message ValidationCode");

        // Unplugged while the remote still shows its validation code, before any code reaches the
        // server.
        rig.Plug(false);

        string log = rig.WaitForLog("Warning: 0 : RS02 Remote (A): PairingProcess");
        Assert.Contains("Device disconnected: RS02 Remote (A)", log);
        Assert.Contains("unplugged while pairing", log);
        // An unplug during pairing must be logged as a warning, never as an error.
        Assert.DoesNotContain("Error", log);
      }
    }

    [Fact]
    public void UnknownRemoteIsShownDeviceNotKnownAndWarned()
    {
      using (ServiceRig rig = new ServiceRig("RS02-9999"))
      {
        rig.Plug(true);
        rig.StartService();

        rig.Remote.WaitFor("message DeviceNotKnownByDatabase");
        rig.WaitForLog("Warning: 0 : RS02 Remote (A): InitRemoteSync - DeviceNotKnownByDatabase");
        // An unknown remote gets nothing flashed.
        Assert.DoesNotContain("flash", rig.Remote.Output);
      }
    }

    [Fact]
    public void ServerDownIsShownUnableToConnectAndTracedAsAnError()
    {
      using (ServiceRig rig = new ServiceRig("RS02-0001", serverUp: false))
      {
        rig.Plug(true);
        rig.StartService();

        rig.Remote.WaitFor("message UnableConnectLanvafenDatabase");
        // With no server listening, the connection fails with EndpointNotFoundException and is
        // logged as an error, while the remote never shows SyncFaild.
        string log = rig.WaitForLog("Error: 0 : RS02 Remote (A): InitRemoteSync");
        Assert.Contains("Exception type: System.ServiceModel.EndpointNotFoundException", log);
        Assert.DoesNotContain("SyncFaild", rig.Remote.Output);
      }
    }

    [Fact]
    public void InstallUtilRunsTheProjectInstaller()
    {
      // installutil runs in the test assembly's folder, the default working directory, and the
      // test ends once the installer prints its OnCommitted line.
      using (RunningProgram installUtil = new RunningProgram("mono", "/usr/lib/mono/4.5/installutil.exe BridaRel.SyncService.exe"))
        installUtil.WaitFor("M: OnCommitted");
    }
  }
}
