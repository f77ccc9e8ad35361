using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The service tests share the sync server's port, and every test starts programs of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaRel.Tests
{
  /// <summary>
  /// A program started for a test, its output collected line by line; killed when disposed.
  /// </summary>
  class RunningProgram : IDisposable
  {
    readonly Process _process;
    readonly List<string> _lines = new List<string>();

    public RunningProgram(string fileName, string arguments, string workingDirectory = null)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
      {
        UseShellExecute = false,
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        WorkingDirectory = workingDirectory ?? Rig.BinDir
      };
      _process = new Process { StartInfo = startInfo };
      // Both streams share one list under a lock because the handlers run on other threads; a null
      // line marks a stream's end and is skipped.
      _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
      _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
      _process.Start();
      _process.BeginOutputReadLine();
      _process.BeginErrorReadLine();
    }

    public static RunningProgram Mono(string exe, string arguments, string workingDirectory = null)
    {
      return new RunningProgram("mono", "--debug \"" + Path.Combine(Rig.BinDir, exe) + "\" " + arguments, workingDirectory);
    }

    /// <summary>
    /// Joined with "\n", which expected texts spanning several lines rely on.
    /// </summary>
    public string Output { get { lock (_lines) return string.Join("\n", _lines); } }

    public void Send(string line)
    {
      _process.StandardInput.WriteLine(line);
      // Flushing hands the line over at once instead of when the buffer fills.
      _process.StandardInput.Flush();
    }

    /// <summary>
    /// The first output line that contains text; fails the test when none comes in time.
    /// </summary>
    public string WaitFor(string text, int seconds = 30)
    {
      // Polls the collected lines every 100 ms through Rig.WaitFor; a miss throws TimeoutException
      // naming the awaited text and the output.
      return Rig.WaitFor(() => { lock (_lines) return _lines.FirstOrDefault(l => l.Contains(text)); }, seconds, text + " in:\n" + Output);
    }

    public void Terminate()
    {
      // SIGTERM through kill lets the program run its own shutdown, unlike Kill in Dispose; the
      // service test relies on this to see the lock file removed.
      Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
      _process.WaitForExit(20000);
    }

    public void Dispose()
    {
      if (!_process.HasExited)
        _process.Kill();
      _process.WaitForExit(5000);
    }
  }

  /// <summary>
  /// A socat pty pair (the program's end A, the remote's end B) and the RS02 remote stand-in on B.
  /// </summary>
  class Rig : IDisposable
  {
    /// <summary>
    /// The test assembly's folder, where the started programs are found and the default working
    /// directory.
    /// </summary>
    public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// A new folder per rig, so pty links and files of different rigs never collide.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "bridarel-" + Guid.NewGuid().ToString("N"));
    public readonly RunningProgram Line;
    public readonly RunningProgram Remote;

    public Rig(string serialNumber, params string[] liveRecords)
    {
      Directory.CreateDirectory(Dir);
      try
      {
        Line = new RunningProgram("socat", "pty,raw,echo=0,link=" + PortA + " pty,raw,echo=0,link=" + Path.Combine(Dir, "B"));
        WaitFor(() => File.Exists(PortA) && File.Exists(Path.Combine(Dir, "B")) ? PortA : null, 10, "socat links");
        Remote = RunningProgram.Mono("RS02Remote.exe", string.Join(" ", new[] { Path.Combine(Dir, "B"), serialNumber }.Concat(liveRecords.Select(r => "\"" + r + "\""))));
        Remote.WaitFor("ready");
      }
      catch
      {
        // A throwing constructor leaves the caller nothing to dispose, so whatever started is
        // stopped here; Dispose's null checks skip programs not yet started.
        Dispose();
        throw;
      }
    }

    public string PortA { get { return Path.Combine(Dir, "A"); } }

    /// <summary>
    /// Returns the first non-null probe result, probing every 100 ms; null means not yet, hence the
    /// class constraint, and when the seconds run out it throws TimeoutException naming what.
    /// </summary>
    public static T WaitFor<T>(Func<T> probe, int seconds, string what) where T : class
    {
      for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
      {
        T found = probe();
        if (found != null)
          return found;
      }
      throw new TimeoutException("Waited for " + what);
    }

    public virtual void Dispose()
    {
      Remote?.Dispose();
      Line?.Dispose();
      Directory.Delete(Dir, true);
    }
  }
}
