/////////////////////////////////////////////////////////////////////////
// Remoting.cs - Basic object hosting                                  //
// ver 1.0                                                             //
/////////////////////////////////////////////////////////////////////////
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Collections;

namespace PCServer
{
	///////////////////////////////////////////////////
    // blocking queue

    public class BlockingQueue
    {
      public BlockingQueue() { }
      /// <summary>
      /// Adding an item signals the event so a consumer blocked in deQ wakes; the lock keeps the
      /// add and the signal together.
      /// </summary>
      public void enQ(string msg)
      {
        lock(blockingQ)
        {
          blockingQ.Enqueue(msg);
          ev.Set();
        }
      }
      /// <summary>
      /// Blocks until a non-empty string can be taken; the loop retries because another consumer
      /// may take the item between wake-up and the second lock, and enqueued empty strings are
      /// removed and dropped, not returned.
      /// </summary>
      public string deQ()
      {
        string item = "";
        do
        {
          bool mustWait;
          lock(blockingQ)
          {
            // The event is reset only while the queue is seen empty under the lock, so the next
            // enQ's Set releases the wait.
            if(blockingQ.Count == 0)
            {
              ev.Reset();
              mustWait = true;
            }
            else
              mustWait = false;
          }
          if(mustWait)
            ev.WaitOne();
          lock(blockingQ)
          {
            if(blockingQ.Count != 0)
              item = (string)blockingQ.Dequeue();
          }
        } while(item == "");
        return item;
      }
      public int size() { return blockingQ.Count; }
      public void clear() { lock(blockingQ) blockingQ.Clear();}
      /// <summary>
      /// Both fields are static, so every BlockingQueue instance, and so every QueueObject, shares
      /// one queue and one event.
      /// </summary>
      static Queue blockingQ = new Queue();
      static private ManualResetEvent ev = new ManualResetEvent(false);
    }

    ///////////////////////////////////////////////////
    // HashTable class instead of blocking queue

    public class PCHashTable
    {
      /// <summary>
      /// Static, so all PCHashTable instances share the same entries; the wrapper is also locked
      /// directly so the check-then-read in poll is atomic.
      /// </summary>
      static Hashtable m_HashTable = Hashtable.Synchronized(new Hashtable());
      ManualResetEvent m_event;

      public PCHashTable()
      {
        m_event = new ManualResetEvent(false);
      }
      public void insert(string strKey, string strValue)
      {
        lock(m_HashTable)
        {
          m_HashTable[strKey] = strValue;
          m_event.Set();
        }
      }

      /// <summary>
      /// Does not block: it returns and removes the key's value, or returns "" if the key is
      /// absent, so each value is read at most once.
      /// </summary>
      public string poll(string strKey)
      {
        string ReturnValue = "";

        lock(m_HashTable)
        {
          if((m_HashTable.Count!=0) && (m_HashTable.ContainsKey(strKey))) 
          {
            ReturnValue = m_HashTable[strKey].ToString();
            RemoveFromHT(strKey);
          }
        }

        return ReturnValue;
      }

      public int size()
      {
        lock(m_HashTable)
        {
          return m_HashTable.Count;
        }
      }

      public void clear()
      {
        try
        {
          lock(m_HashTable) {
            m_HashTable.Clear(); 
          } // end of lock
        }
        catch {} // end of try
      }
      /// <summary>
      /// Called from poll while the same lock is held; C# locks can be re-entered by the same
      /// thread.
      /// </summary>
      private void RemoveFromHT(string strKey)
      {
        lock(m_HashTable) 
        {
          m_HashTable.Remove(strKey); 
        }
      }
    }

    /// <summary>
    /// Passed to remote callers by reference, so their calls run on this server-side object.
    /// </summary>
    public class HashtableObject : MarshalByRefObject  //Performs message passing with help from Hashtable
    {
      PCHashTable ht = new PCHashTable();
      public int size()
      {
        return ht.size();
      }
      public string GetMessage(string ID)
      {
        return ht.poll(ID);
      }
      public void PostMessage(string message)
      {
        // Every post uses the key "client", so an unread message is replaced by the next one, and
        // GetMessage("client") fetches it.
        ht.insert("client", message);
      }
    }

    public class QueueObject : MarshalByRefObject
    {
        private BlockingQueue bq = null;

     public QueueObject()
     {		      
        bq = new BlockingQueue();
        Console.WriteLine("QueueObject Hashcode" + bq.GetHashCode().ToString());
     }

  	 public bool IsEmpty()
     {
        if(bq.size() == 0)
          return true;
		else 
		  return false;
     }
	 public int size()
     {	
	    return bq.size();
     }
  	 public void PostMessage(string message) 
     {
        bq.enQ(message);
     }
  	 /// <summary>
  	 /// Blocks the caller until a message is posted.
  	 /// </summary>
  	 public string GetMessage()
     {
        return bq.deQ();
     }
    }
}
