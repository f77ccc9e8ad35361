using System;
using System.Text;
using System.Diagnostics;

namespace BridaRel.SyncService
{
  /// <summary>
  /// Class of TraceManager
  /// Used to manage application tracing
  /// </summary>
  public class TraceManager
  {
      #region Propriétés

      /// <summary>
      /// TraceSource initialization
      /// </summary>
    private static TraceSource Trace = new TraceSource("TraceService");

    #endregion

    #region Méthodes statiques

    /// <summary>
    /// Method used to write trace record
    /// </summary>
    /// <param name="eventType">Type of trace wanted</param>
    /// <param name="message">Message directly written in txt log file</param>
    /// <param name="e">Exception to log</param>
    private static void TraceException(TraceEventType eventType, string message, Exception e)
    {
      // Empty strings rather than nulls keep the format call uniform, so a null exception still
      // yields a record with blank type, messages and stack trace.
      string exceptionType = string.Empty;
      string exceptionInnerMessages = string.Empty;
      string exceptionStackTrace = string.Empty;

      if (e != null)
      {
        exceptionType = e.GetType().ToString();
        // StackTrace is null for an exception that was never thrown; the format call then writes
        // it as empty.
        exceptionStackTrace = e.StackTrace;

        StringBuilder sbInnerMessages = new StringBuilder();
        // Walks the whole InnerException chain, outermost first, one message per line, so wrapped
        // causes are not lost behind a generic outer message.
        for (Exception eInner = e; eInner != null; eInner = eInner.InnerException)
        {
          sbInnerMessages.AppendLine(eInner.Message);
        }

        exceptionInnerMessages = sbInnerMessages.ToString();
      }

      // The ExceptionLog resource must hold placeholders {0} to {3} in the order message, type,
      // inner messages, stack trace; fewer placeholders drop fields and a higher index makes the
      // call throw a FormatException.
      Trace.TraceEvent(eventType, 0, Properties.Resources.ExceptionLog, message, exceptionType, exceptionInnerMessages, exceptionStackTrace);
    }

    /// <summary>
    /// Used to log ELLELIX Information Traces
    /// </summary>
    /// <param name="message">Message directly written in txt log file</param>
    public static void TraceInformation(string message)
    {
      // Goes through the shared "TraceService" source, so output depends on the listeners and
      // switch level configured for that name. TraceEvent rather than TraceSource.TraceInformation,
      // which Mono's System.dll ships empty.
      Trace.TraceEvent(TraceEventType.Information, 0, message);
    }

    /// <summary>
    /// Used to log ELLELIX Information Traces
    /// </summary>
    /// <param name="format">Message directly written in txt log file</param>
    /// <param name="args">Message replace element</param>
    public static void TraceInformation(string format, params object[] args)
    {
      Trace.TraceEvent(TraceEventType.Information, 0, format, args);
    }

    /// <summary>
    /// Used to log ELLELIX Verbose Traces
    /// </summary>
    /// <param name="message">Message directly written in txt log file</param>
    public static void TraceVerbose(string message)
    {
      // Event id 0 is used for every record, so records can only be told apart by type and text.
      Trace.TraceEvent(TraceEventType.Verbose, 0, message);
    }

    /// <summary>
    /// Used to log ELLELIX Verbose Traces
    /// </summary>
    /// <param name="format">Message directly written in txt log file</param>
    /// <param name="args">Message replace element</param>
    public static void TraceVerbose(string format, params object[] args)
    {
      // Braces in format must match args; a literal brace in the text must be doubled or the call
      // throws a FormatException.
      Trace.TraceEvent(TraceEventType.Verbose, 0, format, args);
    }

    /// <summary>
    /// Used to log ELLELIX Warning Traces
    /// </summary>
    /// <param name="message">Message directly written in txt log file</param>
    public static void TraceWarning(string message)
    {
      Trace.TraceEvent(TraceEventType.Warning, 0, message);
    }

    /// <summary>
    /// Used to log ELLELIX Warning Traces
    /// </summary>
    /// <param name="format">Message directly written in txt log file</param>
    /// <param name="args">Message replace element</param>
    public static void TraceWarning(string format, params object[] args)
    {
      Trace.TraceEvent(TraceEventType.Warning, 0, format, args);
    }

    /// <summary>
    /// Used to log ELLELIX Warning Traces with Exception
    /// </summary>
    /// <param name="message">Message directly written in txt log file</param>
    /// <param name="e">Exception to log</param>
    public static void TraceWarning(string message, Exception e)
    {
      // A null exception is accepted and logs only the message with empty exception fields.
      TraceException(TraceEventType.Warning, message, e);
    }

    /// <summary>
    /// Used to log ELLELIX Error Traces with Exception
    /// </summary>
    /// <param name="message">Message directly written in txt log file</param>
    /// <param name="e">Exception to log</param>
    public static void TraceError(string message, Exception e)
    {
      TraceException(TraceEventType.Error, message, e);
    }

    #endregion
  }
}
