/*
 * Checks that both BlockingQueue types block on an empty deQ, and that PCHashTable's poll gives a
 * message only once and insert overwrites it.
 */
using System;
using System.Threading;
using Xunit;

namespace Tests
{
  public class QueueTests
  {
    static void AssertDeQBlocksUntilEnQ(Func<string> deQ, Action<string> enQ)
    {
      string taken = null;
      Thread reader = new Thread(() => taken = deQ());
      reader.Start();
      // The reader must still be blocked after 300 ms.
      Assert.False(reader.Join(300));
      enQ("first");
      // After enQ, the reader must return within 5 s with the item just queued.
      Assert.True(reader.Join(5000));
      Assert.Equal("first", taken);
    }

    [Fact]
    public void DeQBlocksUntilAnEnQ()
    {
      BlockingQ.BlockingQueue messengerQ = new BlockingQ.BlockingQueue();
      AssertDeQBlocksUntilEnQ(messengerQ.deQ, messengerQ.enQ);
      PCServer.BlockingQueue serverQ = new PCServer.BlockingQueue();
      AssertDeQBlocksUntilEnQ(serverQ.deQ, serverQ.enQ);
    }

    [Fact]
    public void PollTakesAMessageOnce()
    {
      PCServer.PCHashTable table = new PCServer.PCHashTable();
      table.insert("poll-once", "reply");
      Assert.Equal("reply", table.poll("poll-once"));
      // The second poll finds the entry gone and gives "".
      Assert.Equal("", table.poll("poll-once"));
    }

    [Fact]
    public void InsertReplacesAMessageNotPolledYet()
    {
      PCServer.PCHashTable table = new PCServer.PCHashTable();
      table.insert("unread", "first");
      table.insert("unread", "second");
      // A second insert replaces the unread first message.
      Assert.Equal("second", table.poll("unread"));
    }
  }
}
