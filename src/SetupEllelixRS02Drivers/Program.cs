/*
 * Runs the DPInst.exe in the driver folder beside this executable, hidden, pointing its path
 * argument at that same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SetupEllelixRS02Drivers {
    class Program {
        static void Main(string[] args) {
            string curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Chosen by OS bitness rather than process bitness, so a 32-bit build on 64-bit
            // Windows still uses Drivers_x64.
            string driverDir = "Drivers_" + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
            ProcessStartInfo processStartInfo = new ProcessStartInfo(System.IO.Path.Combine(curDir, driverDir, "DPInst.exe"),
                "/SW /SA /PATH \"" + System.IO.Path.Combine(curDir, driverDir) + "\"");
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Main returns without waiting, so the installer's exit code is never read.
            Process.Start(processStartInfo);
        }
    }
}
