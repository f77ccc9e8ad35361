// Stand-in for the sync web service, a server that is not here (not part of the product).
// It hosts IServiceSync (the service's own Reference.cs) with WCF basicHttpBinding on this machine.
// Usage: mono SyncServer.exe <data folder> [address, default http://127.0.0.1:8733/ServiceSync]
// The data folder holds SerialNumbers.txt (the known devices, one serial number a line), the
// images Firmware.bin, DeviceLib.bin and RemoteLib.bin (each optional), and receives each device's
// uploaded live records as <serial number>.records. A validation code typed on its console links
// the device that was given that code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BridaRel.Remote.Common;
using BridaRel.SyncService.ServiceReferenceSync;

namespace SyncServer
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  class Program : IServiceSync
  {
    const int DeviceNotKnownByDatabase = 0x6003;

    readonly string _dataFolder;
    readonly Random _random = new Random();
    readonly Dictionary<string, string> _pendingCodes = new Dictionary<string, string>();
    readonly HashSet<string> _linkedDevices = new HashSet<string>();
    // CRC of the remote lib last handed to each device, which is not in the sync's first call.
    readonly Dictionary<string, uint> _remoteLibsSent = new Dictionary<string, uint>();

    Program(string dataFolder)
    {
      _dataFolder = dataFolder;
    }

    static void Main(string[] args)
    {
      string address = args.Length > 1 ? args[1] : "http://127.0.0.1:8733/ServiceSync";
      Program server = new Program(args[0]);
      ServiceHost host = new ServiceHost(server);
      BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 16 << 20 };
      binding.ReaderQuotas.MaxArrayLength = 16 << 20;
      host.AddServiceEndpoint(typeof(IServiceSync), binding, address);
      host.Open();
      Console.WriteLine("sync server on {0}, data in {1}", address, Path.GetFullPath(args[0]));

      string code;
      while ((code = Console.ReadLine()) != null)
        server.Link(code.Trim());
      Thread.Sleep(Timeout.Infinite);
    }

    void Link(string code)
    {
      lock (this)
      {
        string serialNumber;
        if (_pendingCodes.TryGetValue(code, out serialNumber))
        {
          _pendingCodes.Remove(code);
          _linkedDevices.Add(serialNumber);
          Console.WriteLine("code {0}: device {1} linked", code, serialNumber);
        }
        else
          Console.WriteLine("code {0}: no device waits for it", code);
      }
    }

    byte[] Image(string name)
    {
      string path = Path.Combine(_dataFolder, name);
      return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    bool Differs(string name, int deviceCrc)
    {
      byte[] image = Image(name);
      return image != null && Crc32.Compute(image, image.Length) != (uint)deviceCrc;
    }

    public int InitRemoteSyncProcess(out string RemoteLinkValidationCode, out bool FirmwareUpdate, out bool DeviceLibUpdate, string SerialNumber, byte ProductFamilyID, byte ProductID, byte ProductOption, byte FirmwareVersionMajor, byte FirmwareVersionMinor, int FirmwareCRC, byte DeviceLibVersionMajor, byte DeviceLibVersionMinor, int DeviceLibCRC, string ComputerOSType, string ComputerOSVersion, byte SyncProgramVersionMajor, byte SyncProgramVersionMinor)
    {
      RemoteLinkValidationCode = string.Empty;
      FirmwareUpdate = Differs("Firmware.bin", FirmwareCRC);
      DeviceLibUpdate = Differs("DeviceLib.bin", DeviceLibCRC);
      string knownFile = Path.Combine(_dataFolder, "SerialNumbers.txt");
      if (!File.Exists(knownFile) || !File.ReadAllLines(knownFile).Any(l => l.Trim() == SerialNumber))
      {
        Console.WriteLine("init {0}: device not known", SerialNumber);
        return DeviceNotKnownByDatabase;
      }
      lock (this)
      {
        if (!_linkedDevices.Contains(SerialNumber))
        {
          RemoteLinkValidationCode = _random.Next(100000, 1000000).ToString();
          _pendingCodes[RemoteLinkValidationCode] = SerialNumber;
        }
      }
      Console.WriteLine("init {0}: product {1}.{2}.{3}, firmware {4}.{5} {6:X8}, device lib {7}.{8} {9:X8}, {10} {11}, sync program {12}.{13}: validation code \"{14}\", firmware update {15}, device lib update {16}",
        SerialNumber, ProductFamilyID, ProductID, ProductOption, FirmwareVersionMajor, FirmwareVersionMinor, FirmwareCRC, DeviceLibVersionMajor, DeviceLibVersionMinor, DeviceLibCRC,
        ComputerOSType, ComputerOSVersion, SyncProgramVersionMajor, SyncProgramVersionMinor, RemoteLinkValidationCode, FirmwareUpdate, DeviceLibUpdate);
      return 0;
    }

    public int CheckRemoteLinkRequestValidation(out bool Validated, string SerialNumber, string RemoteLinkValidationCode)
    {
      lock (this)
        Validated = _linkedDevices.Contains(SerialNumber);
      Console.WriteLine("check link {0} code {1}: {2}", SerialNumber, RemoteLinkValidationCode, Validated ? "validated" : "waiting");
      return 0;
    }

    public int GetRemoteFirmware(out byte[] Data, string SerialNumber)
    {
      Data = Image("Firmware.bin");
      Console.WriteLine("firmware for {0}: {1} bytes", SerialNumber, Data == null ? 0 : Data.Length);
      return 0;
    }

    public int GetRemoteDeviceLib(out byte[] Data, string SerialNumber)
    {
      Data = Image("DeviceLib.bin");
      Console.WriteLine("device lib for {0}: {1} bytes", SerialNumber, Data == null ? 0 : Data.Length);
      return 0;
    }

    public int GetRemoteLib(out byte[] Data, string SerialNumber)
    {
      Data = Image("RemoteLib.bin");
      if (Data != null)
        lock (this)
        {
          uint crc = Crc32.Compute(Data, Data.Length), sent;
          if (_remoteLibsSent.TryGetValue(SerialNumber, out sent) && sent == crc)
            Data = null;
          else
            _remoteLibsSent[SerialNumber] = crc;
        }
      Console.WriteLine("remote lib for {0}: {1} bytes", SerialNumber, Data == null ? 0 : Data.Length);
      return 0;
    }

    public int SetRemoteData(string SerialNumber, byte[] LiveRecords)
    {
      using (FileStream file = new FileStream(Path.Combine(_dataFolder, SerialNumber + ".records"), FileMode.Append))
        file.Write(LiveRecords, 0, LiveRecords.Length);
      Console.WriteLine("live records from {0}: {1} bytes", SerialNumber, LiveRecords.Length);
      return 0;
    }

    public int GetRemoteScript(out byte[] Data, string SerialNumber)
    {
      Data = null;
      return 0;
    }

    public int SetRemoteScriptResult(string SerialNumber, byte[] Data)
    {
      return 0;
    }
  }
}
