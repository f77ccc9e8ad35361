namespace BridaRel.Remote.Common
{
  /// <summary>
  /// The standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final xor 0xFFFFFFFF).
  /// </summary>
  public static class Crc32
  {
    #region Private variables

    static readonly uint[] _table = CreateTable();

    #endregion

    #region Methods

    static uint[] CreateTable()
    {
      uint[] table = new uint[256];
      for (uint i = 0; i < 256; i++)
      {
        uint c = i;
        for (int k = 0; k < 8; k++)
          c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
        table[i] = c;
      }
      return table;
    }

    /// <summary>
    /// CRC-32 of the first count bytes of data.
    /// </summary>
    public static uint Compute(byte[] data, int count)
    {
      uint crc = 0xFFFFFFFF;
      for (int i = 0; i < count; i++)
        crc = _table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
      return crc ^ 0xFFFFFFFF;
    }

    #endregion
  }
}
