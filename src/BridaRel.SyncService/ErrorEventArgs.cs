using System;

namespace BridaRel.SyncService
{
  /// <summary>
  /// Class ErrorEventArgs
  /// </summary>
  public class ErrorEventArgs : EventArgs
  {
    #region Construtors

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorEventArgs"/> class.
    /// </summary>
    public ErrorEventArgs()
    {}

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorEventArgs"/> class.
    /// </summary>
    /// <param name="Context">Context of the error.</param>
    /// <param name="Ex">Exception raised.</param>
    public ErrorEventArgs(string Context, Exception Ex)
    {
      // Neither argument is checked, so handlers must allow a null Context or Ex, as the
      // parameterless constructor also leaves both null.
      this.Context = Context;
      this.Ex = Ex;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the context of the current error.
    /// </summary>
    /// <value>The context.</value>
    public string Context { get; private set; }

    /// <summary>
    /// Gets the Exception that raised this error.
    /// </summary>
    /// <value>The Exception.</value>
    public Exception Ex { get; private set; }
    #endregion
  }

  /// <summary>
  /// Represents the method that will handle an event.
  /// </summary>
  public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
