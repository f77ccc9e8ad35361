// Stand-in for DPInst.exe, Windows' driver installer, a host program that is not here (not part of
// the product). It installs nothing: it prints its arguments, one a line, and the .inf files in the
// folder given after /PATH.
using System;
using System.IO;

namespace DPInst
{
  class Program
  {
    static void Main(string[] args)
    {
      foreach (string argument in args)
        Console.WriteLine("argument: " + argument);
      int path = Array.FindIndex(args, a => a.Equals("/PATH", StringComparison.OrdinalIgnoreCase));
      if (path >= 0 && path + 1 < args.Length)
        foreach (string inf in Directory.GetFiles(args[path + 1], "*.inf"))
          Console.WriteLine("driver: " + Path.GetFileName(inf));
    }
  }
}
