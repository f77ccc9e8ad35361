/*
 * Provides the high-level operations on the remote device: identity, stored records, versions,
 * library and firmware updates, screen messages, live records, keys, reset, shutdown and clock.
 * Each public method of TalrolorRS02 picks a function and subfunction id with optional argument
 * bytes and hands them to Unit_TalrolorRS02. The reply goes into the shared _frameIn, whose RxPS
 * and RxFS status bytes decide whether the call succeeded. Several methods throw through
 * CheckRxPSRxFS on a non-zero status, while GetVersions and UploadsLiveRecords treat it as no
 * data. Reply fields are read at fixed byte offsets, with the payload starting at index 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BridaRel.Remote.Common;

namespace BridaRel.Remote.Sync
{
  //TalrolorRS02 Main
  //--------------------------------------------------------------------------------------------

  #region types

  public class Identity
  {
    public byte ProtocolVersionMajor;
    public byte FirmwareID;
  }

  public class YearWeek
  {
    /// <summary>
    /// Both bytes start at 0xFF and keep that value until a reply fills them.
    /// </summary>
    public byte Year = 0xFF;
    public byte Week = 0xFF;
  }

  public class Version
  {
    /// <summary>
    /// CRC stays 0 and Major and Minor stay 0xFF when GetVersions gets a non-zero status for this
    /// part.
    /// </summary>
    public uint CRC;
    public byte Major =0xFF;
    public byte Minor = 0xFF;
  }

  public class DeviceVersions
  {
    public Version Firmware = new Version();
    public Version DeviceLib = new Version();
    public Version RemoteLib = new Version();
  }

  public class MainRecords
  {
    public string BoardSerialNumber;
    public YearWeek DateFunctionnalTest = new YearWeek();
    public string DeviceSerialNumber;
    public YearWeek DateFinalTest = new YearWeek();
    public YearWeek DateUnlock = new YearWeek();
    public byte ProductFamilyID   =0xFF;
    public byte ProductID =0xFF;
    public byte ProductOption =0xFF;
    public byte[] NU = new byte[213];

    /// <summary>
    /// Parses a GetMainRec reply at fixed offsets: a 10-byte board serial at 11 and a 15-byte
    /// device serial at 23, each with year/week pairs after it, then product bytes up to index 44,
    /// so the frame must hold at least 45 bytes. Trailing NUL padding is trimmed, so "AB" followed
    /// by eight zero bytes becomes "AB".
    /// </summary>
    public void SetMainRecords(byte[] Frame)
    {
      BoardSerialNumber = Encoding.ASCII.GetString(Frame, 11, 10).Trim('\0');
      DateFunctionnalTest.Year = Frame[21];
      DateFunctionnalTest.Week = Frame[22];
      DeviceSerialNumber = Encoding.ASCII.GetString(Frame, 23, 15).Trim('\0');
      DateFinalTest.Year = Frame[38];
      DateFinalTest.Week = Frame[39];
      DateUnlock.Year = Frame[40];
      DateUnlock.Week = Frame[41];
      ProductFamilyID = Frame[42];
      ProductID = Frame[43];
      ProductOption = Frame[44];
    }
  }


  public class TalrolorRS02
  {
    Unit_TalrolorRS02 _unitTalrolorRS02;

    /// <summary>
    /// Shared reply buffer: every request overwrites its Frame, so each method reads RxPS, RxFS and
    /// payload bytes before sending anything else.
    /// </summary>
    TalrolorFrame _frameIn = new TalrolorFrame();

    public TalrolorRS02(ITalrolorCom com)
    {
      // Sets the same static frame sizes as the Unit_TalrolorRS02 constructor, because _frameIn is
      // created before that constructor runs.
      TalrolorFrame.S_jumboFrameLength = 1032;
      TalrolorFrame.S_shortFrameLength = 72;

      _unitTalrolorRS02 = new Unit_TalrolorRS02(com);
    }

    public void UpdateRemoteLib(byte[] data)
    {
      // Each update writes from flash address 0 with function 1; only the subfunction differs (16
      // remote library, 17 device library, 80 firmware). A null array sends nothing.
      if (data != null)
        _unitTalrolorRS02.WriteFlash(0, 1, 16, data);
    }

    /// <summary>
    /// UpdateDeviceLib
    /// </summary>
    public void UpdateDeviceLib(byte[] data)
    {
      if (data != null)
        _unitTalrolorRS02.WriteFlash(0, 1, 17, data);
    }

    /// <summary>
    /// UpdateFirmware
    /// </summary>
    public void UpdateFirmware(byte[] data)
    {
      if (data != null)
        _unitTalrolorRS02.WriteFlash(0, 1, 80, data );
    }


    public Identity GetIdentity()
    {

      // Function 0, subfunction 0 with the single argument byte 1; the reply carries the protocol
      // major at index 3 and the firmware id at index 11.
      byte[] args = { 0x01 };

      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(0, 0, args);

      CheckRxPSRxFS(_frameIn, "Error GetIdentity");
      
      Identity identity = new Identity ();
      
      identity.ProtocolVersionMajor = _frameIn.Frame[3];

      identity.FirmwareID = _frameIn.Frame[11];

      return identity;
    }

    public MainRecords GetMainRec()
    {
      MainRecords mainRec = new MainRecords();
      
      byte[] args = { 0x00 };

      // The only request here sent as a jumbo frame (function 3, subfunction 193);
      // MainRecords.SetMainRecords parses the reply.
      _frameIn.Frame = _unitTalrolorRS02.SendRecieveFrame(3, 193, args, true);

      CheckRxPSRxFS(_frameIn, "Error GetMainRec");
      mainRec.SetMainRecords(_frameIn.Frame);
      
      return mainRec;
    }

    public string GetDeviceSerialNumber()
    {
      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 64, null);

      CheckRxPSRxFS(_frameIn, "Error GetDeviceSerialNumber");

      // Scans from the payload start to the first zero byte; a payload 'S','N','1',0 stops with i
      // = 6 and returns a 3-character string.
      byte i = 3;
      while (_frameIn.Frame[i] != 0) i++;
      return Encoding.ASCII.GetString(_frameIn.Frame, 3, i - 3);
    }


    public DeviceVersions  GetVersions()
    {
      DeviceVersions versions= new DeviceVersions();

      // Each part (2 firmware, 66 device library, 67 remote library) first gets a function 1,
      // subfunction 0 request. Only if that succeeds, a function 0, subfunction 1 query with the
      // same id and 2 reads the CRC at bytes 3–6 and major/minor at 11–12. A failure at either
      // step leaves that part's defaults and raises no exception.
      byte[] args = new byte[2];
      // Get Firmware
      //------------
      args[0] = 2;

      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 0, args);

      if ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
      {
        args[0] = 2;
        args[1] = 2;

        _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(0, 1, args);

        if ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
        {
          // BitConverter uses host byte order, so on a little-endian host bytes 01 00 00 00 give a
          // CRC of 1.
          versions.Firmware.CRC = BitConverter.ToUInt32(_frameIn.Frame, 3);
          versions.Firmware.Major = _frameIn.Frame[11];
          versions.Firmware.Minor = _frameIn.Frame[12];
        }
      }

      // Get Device Version
      //-------------------
      args[0] = 66;

      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 0, args);

      if ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
      {
        args[0] = 66;
        args[1] = 2;

        _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(0, 1, args);
        if ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
        {
          versions.DeviceLib.CRC = BitConverter.ToUInt32(_frameIn.Frame, 3);
          versions.DeviceLib.Major = _frameIn.Frame[11];
          versions.DeviceLib.Minor = _frameIn.Frame[12];
        }
      }


      // Get Remote Version
      //-------------------
      args[0] = 67;

      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 0, args);

      if ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
      {
        args[0] = 67;
        args[1] = 2;

        _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(0, 1, args);
        if ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
        {
          versions.RemoteLib.CRC = BitConverter.ToUInt32(_frameIn.Frame, 3);
          versions.RemoteLib.Major = _frameIn.Frame[11];
          versions.RemoteLib.Minor = _frameIn.Frame[12];
        }
      }
      return versions;

    }

    public void DisplayMessageOnScreen(TRemoteMessage type, string message)
    {
      List<byte> args = new List<byte>();

      TalrolorFrame frameOut = new TalrolorFrame(false);
      frameOut.FctId = 1;
      frameOut.SfctId = 48;

      // Bit 0 means a predefined code is sent and bit 1 means text follows; SyncInProgress with
      // text gives 0x03, CustomMessage without text gives 0x00.
      byte newMessage = 0;

      if (type != TRemoteMessage.CustomMessage)
        newMessage = 0x01;

      if (message != null)
        newMessage |= 0x02;

      args.Add(newMessage);

      // The message code follows as two bytes in host order; SyncInProgress (0x6007) becomes 07 60
      // on a little-endian host.
      args.AddRange(BitConverter.GetBytes((ushort)type));

      if (message != null)
      {
        // Text is cut to 60 characters before ASCII encoding, which turns non-ASCII characters
        // into '?'.
        if (message.Length > 60)
          message = message.Substring(0, 60);

        args.AddRange(Encoding.ASCII.GetBytes(message));
      }

      _frameIn.Frame  = _unitTalrolorRS02.SendRecieveShortFrame(1, 48, args.ToArray());
      CheckRxPSRxFS(_frameIn, "Error DisplayMessageOnScreen");

    }

    public LiveRecordsLib UploadsLiveRecords()
    {
      LiveRecordsLib liveRecsLibrary = new LiveRecordsLib();

      byte[] args = {0x00};

      // The first request sends argument 0 and every later one argument 1. Records are collected
      // until the device answers with a non-zero status, which ends the list without an exception,
      // so an immediate failure returns an empty library.
      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 32, args);
      args[0] = 0x01;


      while ((_frameIn.RxPS == 0) && (_frameIn.RxFS == 0))
      {
        // The record is built from _frameIn before the next request replaces its frame.
        liveRecsLibrary.LiveRecordsList.Add(new LivesRecord(_frameIn));

        _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 32, args );
      }

      return liveRecsLibrary;
    }

    public void EraseLiveRecords()
    {
      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 33, null);
      CheckRxPSRxFS(_frameIn, "Error EraseLiveRecords");
    }

    public ushort CheckKeyPressed()
    {
      _frameIn.Frame = _unitTalrolorRS02.SendRecieveShortFrame(1, 49, null);
      CheckRxPSRxFS(_frameIn, "Error CheckKeyPressed");
      // The key state is two bytes at payload indexes 3–4, read in host byte order.
      return BitConverter.ToUInt16(_frameIn.Frame, 3);
    }

    public void ResetDevice() 
    {
      // Sent without waiting for or reading any reply.
      _unitTalrolorRS02.SendSimpleCommand(1, 96, false);
    }

    public void ShutDownDevice()
    {
      _unitTalrolorRS02.SendSimpleCommand(1, 97, false);
    }

    public void SetDeviceDateTime()
    {
      // Uses the local clock of the host.
      SetDeviceDateTime(DateTime.Now);
    }

    public void SetDeviceDateTime(DateTime dt)
    {
      DateTime d = new DateTime(2000, 1, 1, 0, 0, 0);
      // The device time is the whole number of seconds since the reference moment on the line
      // above, cut to uint; one day after it gives 86400, sent as 80 51 01 00 on a little-endian
      // host.
      byte[] args = BitConverter.GetBytes((uint)(dt - d).TotalSeconds);

      _unitTalrolorRS02.SendRecieveShortFrame(1, 112, args);
    }

    private void CheckRxPSRxFS(TalrolorFrame frameIn, string errorMessage)
    {
      // Throws ArgumentException with both status bytes in hex plus CRLF, e.g. "Error
      // EraseLiveRecords : RxPS = 0x00 - RxFs = 0x03".
      if ((_frameIn.RxPS != 0) || (_frameIn.RxFS != 0))
      {
        throw new ArgumentException(errorMessage + " : RxPS = 0x" + _frameIn.RxPS.ToString("X2") + 
                                                     " - RxFs = 0x" + _frameIn.RxFS.ToString("X2") +"\r\n");
      }

    }
  }
  #endregion
  
}
