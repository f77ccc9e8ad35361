/*
 * Runs one sync of an RS02 remote against the sync web service on its own background thread. The
 * steps go in a fixed order: identity, versions, server init, pairing if needed, firmware and
 * device-lib updates if the server asks for them, remote-lib update, live-record upload then
 * erase, and date set. Each step raises OnProcessing with Starting and Ending, and records itself
 * in a local step so that a failure names it. Server calls go through Call, which marks the time
 * spent on the server, and through Refused, which turns a nonzero result into a message and a
 * warning. Stop, called from another thread, sets _stopped and closes the shared port, so the sync
 * thread fails and reports a warning instead of an error.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using BridaRel.Remote.Common;
using BridaRel.Remote.Sync;
using BridaRel.SyncService.Properties;
using BridaRel.SyncService.ServiceReferenceSync;

namespace BridaRel.SyncService
{
  /// <summary>
  /// Syncs one plugged RS02 remote with the sync web service.
  /// </summary>
  public class SyncDevice
  {
    #region Private variables

    /// <summary>
    /// Shared with Stop, which runs on another thread and closes this port to break the sync thread
    /// out of serial I/O.
    /// </summary>
    private readonly string _portName;
    private readonly object _threadLock = new object();
    private Thread _syncThread;
    private SerialPort _port;
    /// <summary>
    /// Volatile because Stop writes it on one thread while the sync thread reads it in the pairing
    /// loop, in the catch and in Show.
    /// </summary>
    private volatile bool _stopped;
    // True while a server method runs: a communication failure then means the server is unreachable.
    private bool _onServer;

    #endregion

    #region Construtors

    /// <summary>
    /// Initializes a new instance of the <see cref="SyncDevice"/> class.
    /// </summary>
    /// <param name="deviceName">Name of the remote's serial port device.</param>
    /// <param name="portName">Serial port the remote is seen as.</param>
    public SyncDevice(string deviceName, string portName)
    {
      DeviceName = deviceName;
      _portName = portName;
    }

    #endregion

    #region Properties and events

    /// <summary>
    /// Gets the name of the remote's serial port device.
    /// </summary>
    public string DeviceName { get; private set; }

    public event ProcessingEventHandler OnProcessing;
    public event ErrorEventHandler OnError;
    public event ErrorEventHandler OnWarning;

    #endregion

    #region Start and stop

    /// <summary>
    /// Runs one sync on a background thread, unless one is already running for this device.
    /// </summary>
    public void Start()
    {
      // The lock makes the alive check and the thread creation one step, so two Start calls cannot
      // both start a sync.
      lock (_threadLock)
      {
        // A finished thread is replaced, so each Start after the last sync ended runs a new sync.
        if (_syncThread != null && _syncThread.IsAlive)
          return;
        // Cleared for the new run, or a Stop from an earlier unplug would make this run's errors
        // look like an unplug.
        _stopped = false;
        _syncThread = new Thread(Sync) { IsBackground = true, Name = DeviceName };
        _syncThread.Start();
      }
    }

    /// <summary>
    /// The remote was unplugged: closes the port so that a blocked read ends.
    /// </summary>
    public void Stop()
    {
      // Set before closing the port: the catch reads this flag to treat the failure caused by
      // closing as a warning.
      _stopped = true;
      ClosePort();
    }

    #endregion

    #region Sync

    private void Sync()
    {
      Processes step = Processes.RemoteSync;
      TalrolorRS02 remote = null;
      ServiceSyncClient client = null;
      _port = null;
      _onServer = false;
      Raise(step, ProcessStep.Starting);
      try
      {
        client = new ServiceSyncClient();
        _port = new SerialPort(_portName);
        _port.OpenPort();
        remote = new TalrolorRS02(_port);

        // The assignment inside the call updates step, so the catch blocks and Refused report the
        // step that was running.
        Raise(step = Processes.GetIdentity, ProcessStep.Starting);
        remote.GetIdentity();
        Raise(step, ProcessStep.Ending);

        Raise(step = Processes.GetDeviceVersions, ProcessStep.Starting);
        DeviceVersions versions = remote.GetVersions();
        MainRecords mainRecords = remote.GetMainRec();
        string serialNumber = mainRecords.DeviceSerialNumber;
        Raise(step, ProcessStep.Ending);
        remote.DisplayMessageOnScreen(TRemoteMessage.SyncInProgress, null);

        Raise(step = Processes.InitRemoteSync, ProcessStep.Starting);
        string validationCode = null;
        bool firmwareUpdate = false, deviceLibUpdate = false;
        System.Version programVersion = Assembly.GetExecutingAssembly().GetName().Version;
        // The version CRCs are uint and are cast to int, which keeps their bits in the default
        // unchecked context, so 0xFFFFFFFF is sent as -1. A refusal returns at once, and finally
        // still aborts the client and closes the port.
        if (Refused(remote, step, Call(() => client.InitRemoteSyncProcess(out validationCode, out firmwareUpdate, out deviceLibUpdate,
          serialNumber, mainRecords.ProductFamilyID, mainRecords.ProductID, mainRecords.ProductOption,
          versions.Firmware.Major, versions.Firmware.Minor, (int)versions.Firmware.CRC,
          versions.DeviceLib.Major, versions.DeviceLib.Minor, (int)versions.DeviceLib.CRC,
          Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version.ToString(),
          (byte)programVersion.Major, (byte)programVersion.Minor))))
          return;
        Raise(step, ProcessStep.Ending);

        // A null or empty code means no pairing is needed, and the sync goes straight on to the
        // updates.
        if (!string.IsNullOrEmpty(validationCode))
        {
          Raise(step = Processes.PairingProcess, ProcessStep.Starting);
          remote.DisplayMessageOnScreen(TRemoteMessage.ValidationCode, validationCode);
          bool validated = false;
          while (!validated)
          {
            // Waits before each check. An unplug is noticed only after the sleep, and the
            // OperationCanceledException then reaches the general catch, which reports it as a
            // warning because _stopped is set.
            Thread.Sleep(Settings.Default.PairingCheckInterval * 1000);
            if (_stopped)
              throw new OperationCanceledException(DeviceName + " unplugged while pairing");
            // The lambda writes its out value into the captured validated, which is what ends the
            // loop.
            if (Refused(remote, step, Call(() => client.CheckRemoteLinkRequestValidation(out validated, serialNumber, validationCode))))
              return;
          }
          remote.DisplayMessageOnScreen(TRemoteMessage.PairingSuccessful, null);
          Raise(step, ProcessStep.Ending);
        }

        // One buffer serves all three downloads; each call overwrites it before it is used.
        byte[] data = null;
        if (firmwareUpdate)
        {
          Raise(step = Processes.UpdateFirmware, ProcessStep.Starting);
          if (Refused(remote, step, Call(() => client.GetRemoteFirmware(out data, serialNumber))))
            return;
          remote.UpdateFirmware(data);
          Raise(step, ProcessStep.Ending);
        }

        if (deviceLibUpdate)
        {
          Raise(step = Processes.UpdateDeviceLib, ProcessStep.Starting);
          if (Refused(remote, step, Call(() => client.GetRemoteDeviceLib(out data, serialNumber))))
            return;
          remote.UpdateDeviceLib(data);
          Raise(step, ProcessStep.Ending);
        }

        Raise(step = Processes.UpdateRemoteLib, ProcessStep.Starting);
        if (Refused(remote, step, Call(() => client.GetRemoteLib(out data, serialNumber))))
          return;
        remote.UpdateRemoteLib(data);
        Raise(step, ProcessStep.Ending);

        Raise(step = Processes.SaveLiveRecords, ProcessStep.Starting);
        LiveRecordsLib liveRecords = remote.UploadsLiveRecords();
        // Joins the payloads end to end in upload order. For example, three records from 72-byte
        // frames give 3 × 65 = 195 bytes.
        byte[] liveRecordsData = liveRecords.LiveRecordsList.SelectMany(r => r.Data).ToArray();
        if (Refused(remote, step, Call(() => client.SetRemoteData(serialNumber, liveRecordsData))))
          return;
        Raise(step, ProcessStep.Ending);

        // Erased only once the server holds them.
        Raise(step = Processes.EraseLiveRecords, ProcessStep.Starting);
        // If SetRemoteData refuses or throws, the sync leaves before this line, so the records
        // stay on the remote for the next sync.
        remote.EraseLiveRecords();
        Raise(step, ProcessStep.Ending);

        Raise(step = Processes.UpdateRemoteDateTime, ProcessStep.Starting);
        remote.SetDeviceDateTime();
        Raise(step, ProcessStep.Ending);

        remote.DisplayMessageOnScreen(TRemoteMessage.SyncSuccessful, null);
        // Closes the RemoteSync step opened at the start, not the step held in the local step.
        Raise(Processes.RemoteSync, ProcessStep.Ending);
      }
      catch (Exception ex) when (_onServer && (ex is TimeoutException || (ex is CommunicationException && !(ex is FaultException))))
      {
        // Reached only for a timeout or a communication failure that is not a FaultException while
        // _onServer is true. Call does not clear that flag when the server method throws, so the
        // filter still sees it.
        Show(remote, TRemoteMessage.UnableConnectLanvafenDatabase);
        Raise(OnError, Context(step), ex);
      }
      catch (Exception ex)
      {
        // After an unplug nothing is shown on the screen, since the remote is gone.
        if (_stopped)
          Raise(OnWarning, Context(step), ex);
        else
        {
          Raise(OnError, Context(step), ex);
          Show(remote, TRemoteMessage.SyncFaild);
        }
      }
      finally
      {
        // Abort rather than Close, because Close can throw on a faulted WCF channel.
        if (client != null)
          client.Abort();
        ClosePort();
      }
    }

    /// <summary>
    /// Runs a server method and returns its result, a <see cref="TRemoteMessage"/> code when nonzero.
    /// </summary>
    private int Call(Func<int> serverMethod)
    {
      // Left true when serverMethod throws; the exception filter in Sync depends on that.
      _onServer = true;
      int result = serverMethod();
      _onServer = false;
      return result;
    }

    /// <summary>
    /// A nonzero server result is shown on the remote and ends the sync with a warning.
    /// </summary>
    private bool Refused(TalrolorRS02 remote, Processes step, int result)
    {
      // Zero is success. Any other value is cast to TRemoteMessage both for the remote's screen
      // and for the warning text, which then reads "device: step - name".
      if (result == 0)
        return false;
      remote.DisplayMessageOnScreen((TRemoteMessage)result, null);
      Raise(OnWarning, Context(step) + " - " + (TRemoteMessage)result, null);
      return true;
    }

    /// <summary>
    /// Shows a message on the remote where it still answers.
    /// </summary>
    private void Show(TalrolorRS02 remote, TRemoteMessage message)
    {
      // Called from catch blocks, so any failure is swallowed; the remote may no longer answer.
      try
      {
        if (remote != null && !_stopped)
          remote.DisplayMessageOnScreen(message, null);
      }
      catch { }
    }

    /// <summary>
    /// May run twice, from Stop and from the finally in Sync; a second close or a failing close is
    /// ignored.
    /// </summary>
    private void ClosePort()
    {
      try
      {
        if (_port != null)
          _port.ClosePort();
      }
      catch { }
    }

    private string Context(Processes step)
    {
      // For a device named X failing in UpdateFirmware, this gives "X: UpdateFirmware".
      return DeviceName + ": " + step;
    }

    private void Raise(Processes process, ProcessStep step)
    {
      // Handlers run on the sync thread, not on the thread that called Start.
      OnProcessing?.Invoke(this, new ProcessingEventArgs(process, step));
    }

    private void Raise(ErrorEventHandler handler, string context, Exception ex)
    {
      handler?.Invoke(this, new ErrorEventArgs(context, ex));
    }

    #endregion
  }
}
