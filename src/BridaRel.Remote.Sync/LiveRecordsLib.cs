using System;
using System.Collections.Generic;

namespace BridaRel.Remote.Common
{
  /// <summary>
  /// One live record read from the remote: a copy of its reply's payload.
  /// </summary>
  public class LivesRecord
  {
    public LivesRecord(TalrolorFrame frame)
    {
      Data = new byte[frame.PayloadCount];
      Array.Copy(frame.Frame, 3, Data, 0, frame.PayloadCount);
    }

    public byte[] Data { get; private set; }
  }

  /// <summary>
  /// The live records uploaded from the remote, in the order it sent them.
  /// </summary>
  public class LiveRecordsLib
  {
    public List<LivesRecord> LiveRecordsList = new List<LivesRecord>();
  }
}
