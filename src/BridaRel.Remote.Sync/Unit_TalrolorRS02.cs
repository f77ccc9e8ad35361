/*
 * Builds, checksums and sends protocol frames over an ITalrolorCom link and returns raw replies.
 * Each send path fills a TalrolorFrame with function and subfunction ids, copies argument bytes
 * from payload index 3 and zero-fills the rest. The frame then goes through the private SendFrame,
 * which writes a CRC-32 and keeps it as _lastFrameOut. SendRecieveFrame pairs one send with one
 * Recieve, and WriteFlash splits data into jumbo frames of up to 1000 bytes, checking each reply
 * before sending the next chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaRel.Remote.Common;

namespace BridaRel.Remote.Sync
{
  //TalrolorRS02 Main
  //--------------------------------------------------------------------------------------------

  internal class Unit_TalrolorRS02
  {
    TalrolorFrame _frameIn = new TalrolorFrame();
    TalrolorFrame _lastFrameOut;
    ITalrolorCom _talrolorCom;

    /// <summary>
    /// Index of the first payload byte in a frame; argument copies start here.
    /// </summary>
    private readonly int PAYLOAD = 3;

    /// <summary>
    /// Opens the link and sets the static frame sizes, 1032 bytes for jumbo frames and 72 for short
    /// ones, which every TalrolorFrame shares.
    /// </summary>
    public Unit_TalrolorRS02(ITalrolorCom com)
    {
      _talrolorCom = com;

      _talrolorCom.Initialization();
      TalrolorFrame.S_jumboFrameLength = 1032;
      TalrolorFrame.S_shortFrameLength = 72;
    }

    public TalrolorFrame FrameIn
    {
      get { return _frameIn; }
      set { _frameIn = value; }
    }

    //--------------------------------------------------
    private void SendFrame(TalrolorFrame frameOut)
    {
      // The CRC-32 is computed over FrameCount - 4 bytes and stored low byte first; a CRC of
      // 0x12345678 gives 78, 56, 34, 12 in CRC_lbf1 to CRC_lbf4.
      uint lcrc = Crc32.Compute(frameOut.Frame, (frameOut.FrameCount - 4));
      
      frameOut.CRC_lbf1 = (byte)(lcrc & 0xFF);
      frameOut.CRC_lbf2 = (byte)((lcrc >> 8) & 0xFF);
      frameOut.CRC_lbf3 = (byte)((lcrc >> 16) & 0xFF);
      frameOut.CRC_lbf4 = (byte)((lcrc >> 24) & 0xFF);


      _lastFrameOut = frameOut;
      _talrolorCom.Send(frameOut.Frame, frameOut.FrameCount);
    }

    public void SendSimpleCommand(byte FctId, byte SfctId, bool Jumbo)
    {
      TalrolorFrame frameOut;

      frameOut = new TalrolorFrame(Jumbo);
      
      frameOut.FctId = FctId;
      frameOut.SfctId = SfctId;

      // Zeroes the whole payload, so the command carries no arguments.
      for (int i = 0; i < frameOut.PayloadCount; i++)
        frameOut[PAYLOAD + i] = 0;

      SendFrame(frameOut);
    }

    public void SendSimpleCommand(byte FctId, byte SfctId, byte[] Args, bool Jumbo)
    {
      TalrolorFrame frameOut;

      frameOut = new TalrolorFrame(Jumbo);

      frameOut.FctId = FctId;
      frameOut.SfctId = SfctId;

      int i = 0;
      
      // With null Args the payload is all zeros; otherwise the arguments are copied from PAYLOAD
      // on and the remaining payload bytes are zeroed.
      if (Args != null)
      {
        for (int j = 0; j < Args.Length; j++)
          frameOut[PAYLOAD + j] = Args[j];

        i = Args.Length;
      }

      for (int j = i; j < frameOut.PayloadCount; j++)
          frameOut[PAYLOAD + j] = 0;

      SendFrame(frameOut);
    }


    public byte[] SendRecieveFrame(byte FctId, byte SfctId, byte[] Args, bool OutJumbo)
    {
      TalrolorFrame frameOut = new TalrolorFrame(OutJumbo);

      frameOut.FctId = FctId;
      frameOut.SfctId = SfctId;

      int i = 0;
      if (Args != null)
      {
        for (int j = 0; j < Args.Length; j++)
          frameOut[PAYLOAD + j] = Args[j];

        i = Args.Length;

      }
      for (int j = i; j < frameOut.PayloadCount; j++)
        frameOut[PAYLOAD + j] = 0;

      SendFrame(frameOut);

      // Blocks on the link for a single reply and returns it unparsed; callers load it into a
      // TalrolorFrame to read RxPS and RxFS.
      return _talrolorCom.Recieve();
    }

    public byte[] SendRecieveShortFrame(byte FctId, byte SfctId, byte[] Args)
    {
      return SendRecieveFrame(FctId, SfctId, Args, false);
    }

    //------------------------------------------
    // TEST
    //------------------------------------------
    public void SendFrame(List<byte> Args)
    {
      SendFrame(Args.ToArray());
    }

    public void SendFrame(byte[] Args)
    {
      TalrolorFrame frameOut;
      
      // A first byte of 146 selects a jumbo frame; bytes 1 and 2 give the ids, and bytes from
      // index 3 on are copied unchanged.
      frameOut = new TalrolorFrame(Args[0] == 146);

      frameOut.FctId = Args[1];
      frameOut.SfctId = Args[2];

      for (int i = PAYLOAD; i < Args.Length; i++)
          frameOut[i] = Args[i];

      for (int i = Args.Length; i < frameOut.PayloadCount; i++)
        frameOut[i] = 0;

      SendFrame(frameOut);
    }
    

    public byte[] RecieveFrame()
    {
      return _talrolorCom.Recieve();
    }

    //--------------------------------------------------

    /// <summary>
    /// WriteFlash
    /// </summary>
    public void WriteFlash(uint address, byte fctID, byte sFctId, byte[] data)
    {
      int i, j;
      int bytesToWrite;

      int dataCount = data.Count();

      // One jumbo frame is reused for every chunk, so each pass rewrites the ids, address, length
      // and data bytes.
      TalrolorFrame frameOut = new TalrolorFrame(true);

      j = 0;
      do
      {
        frameOut.FctId = fctID;
        frameOut.SfctId = sFctId;
        
        // Bytes 3–6 hold the start address plus the offset already written, low byte first, bytes
        // 7–8 hold the chunk length, and the data starts at index 9.
        frameOut[3] = (byte)(((address + j) >> 0) & 0xFF);
        frameOut[4] = (byte)(((address + j) >> 8) & 0xFF);
        frameOut[5] = (byte)(((address + j) >> 16) & 0xFF);
        frameOut[6]= (byte)(((address + j) >> 24) & 0xFF);

        // Chunks hold at most 1000 bytes: 2500 bytes go out as 1000, 1000 and 500 at offsets 0,
        // 1000 and 2000. An empty array sends one frame with length 0, and the loop then ends
        // because j equals dataCount.
        if ((j+1000)>dataCount)
          bytesToWrite = dataCount - j;
        else
          bytesToWrite = 1000;
        
        frameOut[7]= (byte)((bytesToWrite >> 0) & 0xFF);
        frameOut[8]= (byte)((bytesToWrite >> 8) & 0xFF);

        for (i = 0; i < bytesToWrite; i++)
          frameOut[9+i]= data[j + i];

        j += bytesToWrite;

        SendFrame(frameOut);
        _frameIn.Frame  = _talrolorCom.Recieve();
        
        // Any non-zero status stops the transfer. RxFS codes 1–4 add a text explanation, and the
        // exception leaves the later chunks unsent.
        if ((_frameIn.RxPS != 0) || (_frameIn.RxFS != 0))
        {
          string error =  "Error : RxPS = 0x" + _frameIn.RxPS.ToString("X2") + 
                          " - RxFs = 0x" + _frameIn.RxFS.ToString("X2") + "\r\n";

          switch (_frameIn.RxFS)
          {
            case 1:
              error += " Remote does not accept to update the library due to header incompatibility";
              break;
            case 2:
              error += " Erase failure";
              break;
            case 3:
              error += " Write failure";
              break;
            case 4:
              error += " Bad parameter";
              break;
          }
          throw new ArgumentException(error);
        }

      } while (j != dataCount);
    }
  }
}
