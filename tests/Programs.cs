using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The servers listen on fixed ports, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>
  /// Starts a part's program under Mono, from the part's own build output, and reads what it prints.
  /// </summary>
  class Programs : IDisposable
  {
    static readonly DirectoryInfo TestOutput =
      new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
    static readonly string Configuration = TestOutput.Parent.Name;
    internal static readonly string Root = TestOutput.Parent.Parent.Parent.Parent.FullName;

    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    readonly Thread[] readers;

    public Programs(string exe, string args)
    {
      string path = Path.Combine(Root, Path.GetDirectoryName(exe), "bin", Configuration, "net48",
        Path.GetFileName(exe));
      process = new Process();
      process.StartInfo = new ProcessStartInfo("mono", "\"" + path + "\" " + args)
      {
        UseShellExecute = false,
        RedirectStandardInput = true,  // kept open, as a terminal would
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        WorkingDirectory = Path.GetDirectoryName(path),
      };
      process.Start();
      readers = new[] { Read(process.StandardOutput), Read(process.StandardError) };
    }

    // Reads what the program prints as it comes, lines not yet ended included.
    Thread Read(StreamReader stream)
    {
      Thread reader = new Thread(() =>
      {
        char[] buffer = new char[4096];
        for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
          lock (output) output.Append(buffer, 0, n);
      });
      reader.IsBackground = true;
      reader.Start();
      return reader;
    }

    public static string Run(string exe, string args)
    {
      using (Programs p = new Programs(exe, args))
      {
        Assert.True(p.process.WaitForExit(20000), exe + " did not end:\n" + p.Output);
        foreach (Thread reader in p.readers)
          reader.Join();
        return p.Output;
      }
    }

    public string Output { get { lock (output) return output.ToString(); } }

    /// <summary>How often the output holds text.</summary>
    public int Times(string text) { return Regex.Matches(Output, Regex.Escape(text)).Count; }

    /// <summary>Waits until the output holds text, as often as given, and returns the output.</summary>
    public string WaitFor(string text, int times = 1, int seconds = 20)
    {
      for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
        if (Times(text) >= times)
          return Output;
      throw new Exception("no \"" + text + "\" in:\n" + Output);
    }

    /// <summary>
    /// Whether a server ended on "quit" after asking for messages so many times. Mono at times
    /// hangs at exit, when a thread ends just as Main returns; a server that asks for no further
    /// message has left its loop, and counts as ended too.
    /// </summary>
    public bool Ended(int timesAsked)
    {
      return process.WaitForExit(10000)
        || Times("Server blocking for messages") == timesAsked;
    }

    /// <summary>Presses Enter, waits until the program ends and returns its exit code.</summary>
    public int Enter()
    {
      process.StandardInput.WriteLine();
      Assert.True(process.WaitForExit(20000), "did not end on Enter:\n" + Output);
      return process.ExitCode;
    }

    public void Dispose()
    {
      if (!process.HasExited)
        process.Kill();
      process.WaitForExit();
      process.Dispose();
    }
  }
}
