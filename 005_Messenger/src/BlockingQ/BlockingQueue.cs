/////////////////////////////////////////////////////////////////////
// BlockingQueue.cs  - Queue that blocks on empty during deQ       //
/////////////////////////////////////////////////////////////////////
/*
 * Package Operations:
 * -------------------
 * This package defines a single BlockingQueue class.
 *
 * enQ simply locks out other threads, does a normal Queue.Enqueue and
 * signals the manual reset event, so any waiting thread may continue.
 *
 * deQ checks the Queue count property.  If Count indicates empty, then
 * it unlocks other threads, resets the event, and waits for signal.
 * When it gets a signal, it starts over again.  If the Count indicates
 * items to dequeue, then deQ returns the head item.
 *
 * clear removes all items.  It won't indicate an empty queue to any
 * thread blocked on that condition.
 */
using System.Collections;
using System.Threading;

namespace BlockingQ
{
  /// <summary>
  /// A thread-safe FIFO of strings in which deQ blocks the caller until an item is available. A
  /// lock on the inner Queue guards each enqueue and dequeue, and a manual reset event wakes any
  /// waiting readers.
  /// </summary>
  public class BlockingQueue
  {
    Queue blockingQ;
    ManualResetEvent ev;
    public BlockingQueue()
    {
      blockingQ = new Queue();
      ev = new ManualResetEvent(false);
    }
    public void enQ(string msg)
    {
      lock(blockingQ)
      {
        blockingQ.Enqueue(msg);
        // Set is called inside the same lock that deQ uses for its emptiness check. An enqueue
        // therefore lands either before that check, so the count is nonzero, or after the Reset,
        // so the event is set again. Either way the wakeup cannot be lost.
        ev.Set();   // enable waiter's ev.WaitOne to return
      }
    }
    /// <summary>
    /// The method loops until it takes a non-empty string. An empty string removed from the queue
    /// counts as nothing taken, so the caller keeps waiting.
    /// </summary>
    public string deQ()
    {
      bool WaitForReset;
      string temp = "";
      do{
        lock(blockingQ)
        {
          if (blockingQ.Count == 0)  // empty queue
          {
            ev.Reset();
            WaitForReset = true;
          }
          else
            WaitForReset = false;
        }
        if(WaitForReset)
          ev.WaitOne();

        // The queue is checked again under the lock because another deQ caller woken by the same
        // Set may already have taken the item. In that case temp stays "" and the loop waits
        // again.
        lock(blockingQ)
        {
          if (blockingQ.Count != 0)
            temp = (string)blockingQ.Dequeue();
        }

      }while(temp == "");
      return temp;
    }
    public int size() { return blockingQ.Count; }
    public void clear() { lock(blockingQ) blockingQ.Clear(); }
  }
}
