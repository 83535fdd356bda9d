/*
 * Prints a blank line, plain text, then a formatted string through Clogger.
 */
using System;

namespace Messenger {
  class TestClogger {
    [STAThread]
    static void Main(string[] args) {
      Clogger.WriteLine();
      Clogger.Write("hello world");
      Clogger.Write("\n  {0}\n\n", "formatted string");
    }
  }
}
