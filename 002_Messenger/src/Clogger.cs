/*
 * Static wrappers that pass every message straight to the console, keeping the standard
 * format-string rule that {0} and {1} are filled by the extra arguments.
 */
using System;

namespace Messenger {
  class Clogger {
    public static void Write(string format, string arg1, string arg2) 
      => Console.Write(format, arg1, arg2);
    public static void Write(string format, string arg) 
      => Console.Write(format, arg);
    /// <summary>
    /// No formatting happens here, so braces in the text print literally.
    /// </summary>
    public static void Write(string arg) => Console.Write(arg);
    public static void WriteLine(string format, string arg)
      => Console.WriteLine(format, arg);
    public static void WriteLine(string arg) => Console.WriteLine(arg);
    public static void WriteLine() => Console.WriteLine();
  }
}
