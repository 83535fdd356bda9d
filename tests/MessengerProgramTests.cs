/*
 * Runs the Messenger programs of parts 002, 003 and 006 as child processes through Programs and
 * checks what they print. The logger demo must match exactly, the message and address book demo
 * must contain set fragments within named sections, and the socket messenger's received messages
 * must arrive in order. Carriage returns are stripped where output spans lines, so "\n" in the
 * expectations matches either line ending.
 */
using System;
using Xunit;

namespace Tests
{
  public class MessengerProgramTests
  {
    [Fact]
    public void TestCloggerWritesThroughClogger()
    {
      // This is an exact match, including the leading newline and the blank line at the end.
      Assert.Equal("\nhello world\n  formatted string\n\n",
        Programs.Run("002_Messenger/TestClogger.exe", ""));
    }

    /// <summary>
    /// Returns the output from heading up to next, or to the end when next is null. For "A x B y",
    /// heading "A" and next "B", it returns "A x ". A missing heading gives start -1, and Substring
    /// throws.
    /// </summary>
    static string Section(string output, string heading, string next)
    {
      int start = output.IndexOf(heading);
      int end = next == null ? output.Length : output.IndexOf(next);
      return output.Substring(start, end - start);
    }

    [Fact]
    public void MessageMakesAndParsesAndFillsTheAddressBook()
    {
      string output = Programs.Run("003_Messenger/Message.exe", "").Replace("\r", "");

      Assert.Contains("<msg des=\"127.0.0.1:2049\" src=\"127.0.0.1:2048\"><text>more structure</text>"
        + "<number>3.1415927</number></msg>", output);
      Assert.Contains("Message Destination:\n  127.0.0.1\n  2049\n  Message Source:\n  127.0.0.1\n  2048",
        output);
      Assert.Contains("Message Body:\n  <text>more structure</text><number>3.1415927</number>\n"
        + "  more structure\n  3.1415927", output);

      // Each check looks inside its own section, so a line printed in another phase cannot satisfy
      // it.
      string loaded = Section(output, "Loading AddressBook", "Removing Elements");
      Assert.Contains("127.0.0.1            : ip = 127.0.0.1             , port = 2048", loaded);
      Assert.Contains("Lusitania            : ip =", loaded);
      Assert.Contains("port = 2050", loaded);
      string removed = Section(output, "Removing Elements", "Clearing AddressBook");
      Assert.Contains("127.0.0.1            : ip = 127.0.0.1", removed);
      Assert.DoesNotContain("Lusitania", removed);
      // After clearing, no entry line is left.
      Assert.DoesNotContain("ip =", Section(output, "Clearing AddressBook", null));
    }

    [Fact]
    public void SocketMessengerSendsItsMessagesAndQuitToThePeer()
    {
      // The program listens on 2052 and sends three messages to 2052, so it talks to itself.
      using (Programs peer = new Programs("006_Messenger/Test_SocketMessenger.exe", "2052 127.0.0.1 2052 3"))
      {
        string output = peer.WaitFor(": quit").Replace("\r", "");
        int one = output.IndexOf("ClientHandler #1 : client process #");
        // Requiring an index above 0 means the handler line is not the first thing printed.
        Assert.True(one > 0, output);
        Assert.True(output.IndexOf(": message # 1") < output.IndexOf(": message # 2"), output);
        Assert.True(output.IndexOf(": message # 2") < output.IndexOf(": message # 3"), output);
        Assert.True(output.IndexOf(": message # 3") < output.IndexOf("ClientHandler #1 : quit"), output);
        // Exactly three messages were sent, as given on the command line.
        Assert.DoesNotContain("message # 4", output);
      }
    }

    [Fact]
    public void SocketMessengerWithFewerThanFourArgumentsPrintsTheUsage()
    {
      // Three arguments, one short, must print the usage and stop before the program reports its
      // listening port.
      string output = Programs.Run("006_Messenger/Test_SocketMessenger.exe", "2052 127.0.0.1 2053");
      Assert.Contains("listenting-port destination-ipAddress destination-port number-of-messages", output);
      Assert.DoesNotContain("listening port:", output);
    }
  }
}
