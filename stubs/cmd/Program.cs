// Stand-in for Windows' cmd.exe, for `cmd.exe /c FILE.bat` only: Mono cannot start a .bat file,
// which Windows runs through cmd.exe. Each line of the batch (read as Shift_JIS, as MGOPN writes
// it) is one program call: the first quoted word is started with the rest as its arguments.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Cmd
{
  static class Program
  {
    static int Main(string[] args)
    {
      if (args.Length != 2 || !args[0].Equals("/c", StringComparison.OrdinalIgnoreCase))
      {
        Console.WriteLine("usage: cmd.exe /c FILE.bat");
        return 1;
      }
      int exitCode = 0;
      foreach (string raw in File.ReadAllLines(args[1], Encoding.GetEncoding("shift_jis")))
      {
        string line = raw.Trim().TrimStart('@').Replace("%%", "%");
        if (line == "")
        {
          continue;
        }
        if (Path.DirectorySeparatorChar != '\\')
        {
          line = line.Replace('\\', '/');
        }
        int end = line.StartsWith("\"") ? line.IndexOf('"', 1) : -1;
        if (end < 0)
        {
          Console.WriteLine("cmd: not a quoted program call: " + line);
          return 1;
        }
        Process p = new Process();
        p.StartInfo.FileName = line.Substring(1, end - 1);
        p.StartInfo.Arguments = line.Substring(end + 1).Trim();
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardOutput = true;
        p.Start();
        Console.Write(p.StandardOutput.ReadToEnd());
        p.WaitForExit();
        exitCode = p.ExitCode;
      }
      return exitCode;
    }
  }
}
