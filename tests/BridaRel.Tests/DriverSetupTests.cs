/*
 * Checks that the driver setup program, run under mono from a temporary folder holding both driver
 * folders, picks the folder matching the operating system's bitness and starts that folder's
 * installer with fixed switches.
 */
using System;
using System.IO;
using Xunit;

namespace BridaRel.Tests
{
  public class DriverSetupTests
  {
    [Fact]
    public void RunsTheDriverInstallerOfTheOsBitnessOnItsOwnFolder()
    {
      string dir = Path.Combine(Path.GetTempPath(), "bridarel-" + Guid.NewGuid().ToString("N"));
      try
      {
        // Each folder gets its own installer copy and an empty .inf named after the folder, so
        // only the reported driver name tells which folder ran.
        foreach (string drivers in new[] { "Drivers_x64", "Drivers_x86" })
        {
          Directory.CreateDirectory(Path.Combine(dir, drivers));
          File.Copy(Path.Combine(Rig.BinDir, "DPInst.exe"), Path.Combine(dir, drivers, "DPInst.exe"));
          File.WriteAllText(Path.Combine(dir, drivers, drivers + ".inf"), "");
        }
        File.Copy(Path.Combine(Rig.BinDir, "SetupEllelixRS02Drivers.exe"), Path.Combine(dir, "SetupEllelixRS02Drivers.exe"));
        string expected = "Drivers_" + (Environment.Is64BitOperatingSystem ? "x64" : "x86");

        using (RunningProgram setup = new RunningProgram("mono", Path.Combine(dir, "SetupEllelixRS02Drivers.exe")))
        {
          setup.WaitFor("driver: " + expected + ".inf");
          // Output lines are joined with "\n", so each argument appears on its own line.
          Assert.Contains("argument: /SW\nargument: /SA\nargument: /PATH\nargument: " + Path.Combine(dir, expected) + "\n", setup.Output);
        }
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }
  }
}
