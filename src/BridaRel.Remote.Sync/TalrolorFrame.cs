using System;

namespace BridaRel.Remote.Common
{
  /// <summary>
  /// One frame of the RS02 protocol: [0] start byte, [1] FctId (RxPS in a reply), [2] SfctId (RxFS
  /// in a reply), the payload from [3], and the CRC-32 of all bytes before it in the last four
  /// bytes, least significant first.
  /// </summary>
  public class TalrolorFrame
  {
    #region Static sizes

    public static int S_shortFrameLength = 72;
    public static int S_jumboFrameLength = 1032;

    #endregion

    #region Constructors

    /// <summary>
    /// A frame with no bytes until Frame is set.
    /// </summary>
    public TalrolorFrame()
    {
    }

    /// <summary>
    /// A zeroed frame of the jumbo or short size; the high bit of the start byte tells the size.
    /// </summary>
    public TalrolorFrame(bool jumbo)
    {
      Frame = new byte[jumbo ? S_jumboFrameLength : S_shortFrameLength];
      Frame[0] = (byte)(jumbo ? 0x92 : 0x12);
    }

    #endregion

    #region Properties

    public byte[] Frame { get; set; }

    public int FrameCount { get { return Frame.Length; } }

    /// <summary>
    /// Bytes between the three header bytes and the four CRC bytes.
    /// </summary>
    public int PayloadCount { get { return FrameCount - 7; } }

    public byte FctId { get { return Frame[1]; } set { Frame[1] = value; } }
    public byte SfctId { get { return Frame[2]; } set { Frame[2] = value; } }

    /// <summary>
    /// Protocol status of a reply; 0 means success.
    /// </summary>
    public byte RxPS { get { return Frame[1]; } }

    /// <summary>
    /// Function status of a reply; 0 means success.
    /// </summary>
    public byte RxFS { get { return Frame[2]; } }

    public byte CRC_lbf1 { get { return Frame[FrameCount - 4]; } set { Frame[FrameCount - 4] = value; } }
    public byte CRC_lbf2 { get { return Frame[FrameCount - 3]; } set { Frame[FrameCount - 3] = value; } }
    public byte CRC_lbf3 { get { return Frame[FrameCount - 2]; } set { Frame[FrameCount - 2] = value; } }
    public byte CRC_lbf4 { get { return Frame[FrameCount - 1]; } set { Frame[FrameCount - 1] = value; } }

    public byte this[int index]
    {
      get { return Frame[index]; }
      set { Frame[index] = value; }
    }

    #endregion
  }
}
