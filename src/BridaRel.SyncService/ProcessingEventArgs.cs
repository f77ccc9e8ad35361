using System;

namespace BridaRel.SyncService
{
  /// <summary>
  /// Defines for processing steps.
  /// </summary>
  public enum ProcessStep
  {
    Starting,
    Ending
  }

  /// <summary>
  /// Defines processes that currently running.
  /// </summary>
  public enum Processes
  {
    /// <summary>
    /// Listeners may switch on these values, so reordering or inserting members changes their
    /// numeric values for any code that stores or compares them as numbers.
    /// </summary>
    RemoteSync,
    InitRemoteSync,
    GetIdentity, 
    GetDeviceVersions, 
    UpdateFirmware,
    UpdateDeviceLib,
    UpdateRemoteLib,
    SaveLiveRecords,
    EraseLiveRecords,
    UpdateRemoteDateTime,
    PairingProcess
  }

  /// <summary>
  /// Class ProcessingEventArgs
  /// </summary>
  public class ProcessingEventArgs : EventArgs
  {
    #region Construtors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessingEventArgs"/> class.
    /// </summary>
    public ProcessingEventArgs()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessingEventArgs"/> class.
    /// </summary>
    /// <param name="CurrentProcessing">The current process.</param>
    /// <param name="Step">The processing step.</param>
    public ProcessingEventArgs(Processes CurrentProcessing, ProcessStep Step)
    {
      // The default constructor leaves both properties at their first members, RemoteSync and
      // Starting, which look like a real notification.
      this.CurrentProcessing = CurrentProcessing;
      this.Step = Step;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the current process.
    /// </summary>
    /// <value>The current process.</value>
    public Processes CurrentProcessing { get; private set; }

    /// <summary>
    /// Gets the processing step.
    /// </summary>
    /// <value>The step.</value>
    public ProcessStep Step { get; private set; }
    #endregion
  }

  // A delegate type for hooking up processing notifications.
  public delegate void ProcessingEventHandler(object sender, ProcessingEventArgs e);
}
