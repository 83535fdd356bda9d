//////////////////////////////////////////////////////////////////////
// Clogger.cs - placeholder logger                                  //
//////////////////////////////////////////////////////////////////////
/*
 * Module Operations:
 * ------------------
 * This module provides a static string form of Write with
 * 0, 1 and 2 arguments and WriteLine with 0 and 1 argument.
 * All of them currently discard their output.
 */

using System.Diagnostics;  // for TraceListeners

namespace Messenger
{
	/// <summary>
	/// Every member is static and has an empty body. The Clogger.Write calls in Msg users, SockComm
	/// and ClientHandler therefore produce no output, and filling in one body turns on logging at
	/// every call site of that overload.
	/// </summary>
	class Clogger
	{
    /// <summary>
    /// Callers pass composite formats such as "{0}" and "{1}" together with string arguments.
    /// </summary>
    public static void Write(string format, string arg1, string arg2)
    {
    }
    public static void Write(string format, string arg)
    {
    }
    public static void Write(string arg)
    {
    }
    public static void WriteLine(string format, string arg)
    {
    }
    public static void WriteLine(string arg)
    {
    }
    public static void WriteLine()
    {
    }
  };
}
