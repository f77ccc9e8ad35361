/*
 * Declares the byte-level link contract that the sync classes use: they call Initialization once,
 * then exchange raw frames through Send and Recieve. It also defines enums for the message codes
 * shown on the device and for its keys.
 */
namespace BridaRel.Remote.Sync
{
  public interface ITalrolorCom
  {
    bool Initialization();
    void OpenPort();
    void ClosePort();
    byte[] SendRecieve(byte[] bytesOut, int bytesOutCount);
    void Send(byte[] bytesOut, int bytesOutCount);
    byte[] Recieve();
  }


  public enum Ports
  {
    SerialPort = 0
  }

  public enum TRemoteMessage
  {
    RemoveMessageBox=0,
    SoftwareNotInstalled=0x6000,
    UnableConnectLanvafenDatabase=0x6001,
    NotSupportedDevice=0x6002,
    DeviceNotKnownByDatabase=0x6003,
    PairingSuccessful=0x6004,
    DeviceCanBeDisconnected=0x6005,
    ValidationCode=0x6006,
    SyncInProgress=0x6007,
    SyncSuccessful=0x6008,
    SyncFaild=0x6009,
    OutofdateSyncApplication=0x600A,
    NewMessage1=0x600B,
    NewMessage2=0x600C,
    NewMessage3=0x600D,
    NewMessage4=0x600E,
    CustomMessage=0xFFFF
  }

  /// <summary>
  /// Each key has its own bit, so one value can hold several keys at once.
  /// </summary>
  public enum TKeyPressed
  {
    NoKey = 0x0000,
    OnOff = 0x0001,
    Up = 0x0002,
    Down = 0x0004,
    Left = 0x0008,
    Right = 0x0010,
    Enter = 0x0020,
    K1 = 0x0040,
    K2 = 0x0080,
    K3 = 0x0100,
    K4 = 0x0200
  }
}
