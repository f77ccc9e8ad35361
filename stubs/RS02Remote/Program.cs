// Stand-in for the RS02 remote, a USB device that is not here (not part of the product).
// It answers the remote's frames on one end of a serial line (a socat pty pair), using the
// project's TalrolorFrame and Crc32, and prints each message, flash write, upload, erase and date
// it receives. Usage: mono RS02Remote.exe <serial line> <serial number> [live record text ...]
// A line typed on its console, such as "Up, Enter", sets the keys that the remote reports pressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using BridaRel.Remote.Common;
using BridaRel.Remote.Sync;

namespace RS02Remote
{
  class Program
  {
    static string _serialNumber;
    static List<byte[]> _liveRecords = new List<byte[]>();
    static int _nextLiveRecord;
    static ushort _keys;
    static byte _selectedTarget;
    // Flashed images by version target: 2 firmware, 66 device lib, 67 remote lib.
    static Dictionary<byte, byte[]> _images = new Dictionary<byte, byte[]>();
    static Dictionary<byte, string> _targetNames = new Dictionary<byte, string> { { 2, "firmware" }, { 66, "device lib" }, { 67, "remote lib" } };

    static void Main(string[] args)
    {
      _serialNumber = args[1];
      for (int i = 2; i < args.Length; i++)
      {
        byte[] record = new byte[TalrolorFrame.S_shortFrameLength - 7];
        Encoding.ASCII.GetBytes(args[i], 0, Math.Min(args[i].Length, record.Length), record, 0);
        _liveRecords.Add(record);
      }
      new Thread(ReadKeys) { IsBackground = true }.Start();

      // Separate streams: Mono's FileStream writes its read buffer back out on a pty.
      using (FileStream input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      using (FileStream line = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
      {
        Console.WriteLine("remote {0} ready on {1}", _serialNumber, args[0]);
        TalrolorFrame request;
        while ((request = ReadFrame(input)) != null)
        {
          TalrolorFrame reply = Answer(request);
          if (reply == null)
            continue;
          uint crc = Crc32.Compute(reply.Frame, reply.FrameCount - 4);
          Array.Copy(BitConverter.GetBytes(crc), 0, reply.Frame, reply.FrameCount - 4, 4);
          line.Write(reply.Frame, 0, reply.FrameCount);
          line.Flush();
        }
      }
    }

    static void ReadKeys()
    {
      string keys;
      while ((keys = Console.ReadLine()) != null)
      {
        _keys = (ushort)(TKeyPressed)Enum.Parse(typeof(TKeyPressed), keys);
        Console.WriteLine("keys pressed: 0x{0:X4}", _keys);
      }
    }

    /// <summary>
    /// Reads one frame; its first byte's high bit tells its size. Null at the end of the line.
    /// </summary>
    static TalrolorFrame ReadFrame(Stream line)
    {
      int first = line.ReadByte();
      if (first < 0)
        return null;
      TalrolorFrame frame = new TalrolorFrame((first & 0x80) != 0);
      for (int read = 1; read < frame.FrameCount; )
      {
        int count = line.Read(frame.Frame, read, frame.FrameCount - read);
        if (count <= 0)
          return null;
        read += count;
      }
      return frame;
    }

    static TalrolorFrame Answer(TalrolorFrame request)
    {
      TalrolorFrame reply = new TalrolorFrame(request.FctId == 3 && request.SfctId == 193);
      if (Crc32.Compute(request.Frame, request.FrameCount - 4) != BitConverter.ToUInt32(request.Frame, request.FrameCount - 4))
      {
        Console.WriteLine("bad CRC in ({0},{1})", request.FctId, request.SfctId);
        reply[1] = 1;
        return reply;
      }

      switch (request.FctId + "," + request.SfctId)
      {
        case "0,0": // identity: protocol major, firmware id
          reply[3] = 1;
          reply[11] = 2;
          break;
        case "3,193": // main records
          Encoding.ASCII.GetBytes(_serialNumber, 0, Math.Min(_serialNumber.Length, 10), reply.Frame, 11);
          Encoding.ASCII.GetBytes(_serialNumber, 0, Math.Min(_serialNumber.Length, 15), reply.Frame, 23);
          reply[42] = 1;
          reply[43] = 5;
          break;
        case "1,64": // serial number, NUL-terminated
          Encoding.ASCII.GetBytes(_serialNumber, 0, _serialNumber.Length, reply.Frame, 3);
          break;
        case "1,0": // select a version target
          _selectedTarget = request[3];
          if (!_targetNames.ContainsKey(_selectedTarget))
            reply[2] = 4;
          break;
        case "0,1": // version of the selected target: CRC, major, minor
          if (request[3] != _selectedTarget || !_targetNames.ContainsKey(_selectedTarget))
          {
            reply[2] = 4;
            break;
          }
          byte[] image;
          uint crc = _images.TryGetValue(_selectedTarget, out image) ? Crc32.Compute(image, image.Length) : 0;
          Array.Copy(BitConverter.GetBytes(crc), 0, reply.Frame, 3, 4);
          reply[11] = 1;
          reply[12] = (byte)(image == null ? 0 : 1);
          break;
        case "1,48": // message: flags, type, text
          int end = 6;
          while (end < request.FrameCount - 4 && request[end] != 0) end++;
          Console.WriteLine("message {0} \"{1}\"", (TRemoteMessage)BitConverter.ToUInt16(request.Frame, 4), Encoding.ASCII.GetString(request.Frame, 6, end - 6));
          break;
        case "1,32": // live record: 0 first, 1 next; a nonzero status ends the list
          if (request[3] == 0)
            _nextLiveRecord = 0;
          if (_nextLiveRecord >= _liveRecords.Count)
          {
            reply[2] = 1;
            break;
          }
          Console.WriteLine("live record {0} uploaded", _nextLiveRecord);
          Array.Copy(_liveRecords[_nextLiveRecord++], 0, reply.Frame, 3, reply.PayloadCount);
          break;
        case "1,33":
          Console.WriteLine("{0} live records erased", _liveRecords.Count);
          _liveRecords.Clear();
          break;
        case "1,49": // keys pressed
          Array.Copy(BitConverter.GetBytes(_keys), 0, reply.Frame, 3, 2);
          break;
        case "1,96":
          Console.WriteLine("reset");
          return null;
        case "1,97":
          Console.WriteLine("shut down");
          return null;
        case "1,112": // seconds since 2000-01-01
          Console.WriteLine("date set {0:yyyy-MM-dd HH:mm:ss}", new DateTime(2000, 1, 1).AddSeconds(BitConverter.ToUInt32(request.Frame, 3)));
          break;
        case "1,16":
        case "1,17":
        case "1,80":
          reply[2] = WriteFlash(request.SfctId == 80 ? (byte)2 : request.SfctId == 17 ? (byte)66 : (byte)67, request);
          break;
        default:
          reply[1] = 2;
          break;
      }
      return reply;
    }

    /// <summary>
    /// Writes one chunk; a chunk at address 0 starts a new image. Returns the function status.
    /// </summary>
    static byte WriteFlash(byte target, TalrolorFrame request)
    {
      int address = (int)BitConverter.ToUInt32(request.Frame, 3);
      int length = BitConverter.ToUInt16(request.Frame, 7);
      byte[] image;
      if (length == 0 || 9 + length > request.FrameCount - 4 || (address != 0 && !_images.TryGetValue(target, out image)))
        return 4;
      image = address == 0 ? new byte[0] : _images[target];
      if (image.Length < address + length)
        Array.Resize(ref image, address + length);
      Array.Copy(request.Frame, 9, image, address, length);
      _images[target] = image;
      Console.WriteLine("flash {0} write at {1}: {2} bytes, image {3} bytes, CRC {4:X8}", _targetNames[target], address, length, image.Length, Crc32.Compute(image, image.Length));
      return 0;
    }
  }
}
