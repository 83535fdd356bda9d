/////////////////////////////////////////////////////////////////////
// Messenger.cs - send and recv strings                            //
/////////////////////////////////////////////////////////////////////
/*
 * Package Operations:
 * -------------------
 * This package defines a Msg class that builds and parses Xml message
 * strings, and a TimeHandler class that keeps time for SockComm objects.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Net;
using System.Security;
using System.Collections;
using BlockingQ;

namespace Messenger
{
  ///////////////////////////////////////////////////////////////////
  // Messenger class accepts a string, locates it in a
  // dictionary with a tag key, converts to a Xml string,
  // adds a header - with targets - returns the result.
  // Accepts Xml strings, parses it, then returns the body

  public class Msg
  {
    /// <summary>
    /// Maps each element tag to its raw content. The key "text" is special: MakeMsg writes it as
    /// bare content directly under the msg element, with no wrapping element.
    /// </summary>
    private Hashtable MsgParts = null;
    /// <summary>
    /// Targets are kept in "ip:port" form. MakeMsg writes them as attributes only when they are
    /// non-empty.
    /// </summary>
    private string src_ = "";
    private string des_ = "";
    public Msg() { MsgParts = new Hashtable(); }

    public Msg(string des, string src)
    {
      MsgParts = new Hashtable();
      des_ = des;
      src_ = src;
    }
    public void AddTargets(string des, string src)
    {
      des_ = des;
      src_ = src;
    }
    ///////////////////////////////////////////////////////////
    // Body is a generic element

    public void AddElement(string tag, string body)
    {
      // Assigning by tag replaces any earlier value, so each tag occurs at most once in a message.
      MsgParts[tag] = body;
    }
    public void AddText(string text)
    {
      MsgParts["text"] = text;
    }
    //----< convenience method converts URL to IP address >--------

    public static string GetIpFromName(string machine)
    {
      try
      {
        // Returns the first resolved address. If resolution throws, the exception's message text
        // is returned instead, so callers can receive a string that is not an address.
        IPHostEntry ipHE = Dns.Resolve(machine);
        return ipHE.AddressList[0].ToString();
      }
      catch (System.Exception ex)
      {
        return ex.Message;
      }
    }
    //----< format ip address and port number >--------------------

    public static string MakeTarget(string ip, int port)
    {
      return ip + ":" + port.ToString();
    }
    //----< convenience method strips Ipaddress from target string >

    public static string GetIpFromTarget(string target)
    {
      if (target == "")
        return "";
      int index = target.IndexOf(":");
      if (index < 0 || !(index < target.Length))
        throw new Exception("invalid target format");
      target = target.Remove(index, (target.Length - index));
      return target;
    }
    //----< convenience method strips port from target string >----

    public static int GetPortFromTarget(string target)
    {
      if (target == "")
        return 0;

      int index = target.IndexOf(":");
      if (index < 0 || !(index < target.Length))
        throw new Exception("invalid target format");
      target = target.Remove(0, index + 1);
      return int.Parse(target);
    }
    //----< create Xml message string >-----------------------------

    public string MakeMsg()
    {
      // Builds <msg des=".." src=".."> with one child element per part. The content is written
      // with WriteRaw, so it goes out unescaped and must already be valid XML text. The order of
      // parts follows Hashtable enumeration, which is not insertion order. Example: des "a:1", no
      // src, text "hi" gives <msg des="a:1">hi</msg>.
      StringBuilder sb = new StringBuilder();
      StringWriter sw = new StringWriter(sb);
      XmlTextWriter writer = new XmlTextWriter(sw);

      writer.WriteStartElement("msg");
      if (des_.Length > 0)
        writer.WriteAttributeString("des", des_);
      if (src_.Length > 0)
        writer.WriteAttributeString("src", src_);
      foreach (string key in MsgParts.Keys)
      {
        if (key != "text")
          writer.WriteStartElement(key);
        writer.WriteRaw((string)(MsgParts[key]));
        if (key != "text") writer.WriteEndElement();
      }
      writer.WriteEndElement();
      sw.Close();
      writer.Close();
      return sb.ToString();
    }
    //----< create Xml message string >-----

    public string MakeMsg(string des, string src, string body)
    {
      // A separate Msg is built here, so this instance's parts and targets are left unchanged. The
      // parameter order is destination first, then source.
      Msg msg = new Msg(des, src);
      msg.AddText(body);
      return msg.MakeMsg();
    }
    //----< association Hashtable from Xml string >------------------
    /*
     * - Puts all sibling elements of msg element into a hash
     *   element only if tags are different.
     */
    public void Parse(string msg)
    {
      // A missing src or des attribute leaves the matching field "". Parsed parts are added to the
      // existing MsgParts without clearing it, so a reused Msg keeps tags from earlier messages
      // unless they are overwritten.
      StringReader sr = new StringReader(msg);
      XmlTextReader reader = new XmlTextReader(sr);
      // With no resolver, references to external DTDs or entities in incoming text are not
      // fetched.
      reader.XmlResolver = null;
      reader.MoveToContent();
      string RootTag = reader.LocalName;
      src_ = reader.GetAttribute("src") ?? "";
      des_ = reader.GetAttribute("des") ?? "";
      try
      {
        // Each Read moves to the next node, and ReadString consumes an element's text and moves
        // past it; the text is kept escaped, as MakeMsg writes parts raw. The loop stops on the
        // closing root tag, whose LocalName equals RootTag. A bare text node has an empty LocalName
        // and is stored under "text".
        while (reader.Read())
        {
          reader.MoveToElement();
          string Tag = reader.LocalName;
          if (Tag == RootTag) break;
          string Content;
          if (Tag == "markup")  // component markup in morph msg
          {
            // ReadOuterXml keeps the markup element whole, child tags included, and leaves the
            // reader on the following node. That node is handled here directly, without another
            // Read, so it is not skipped.
            Content = reader.ReadOuterXml();
            MsgParts[Tag] = Content;
            reader.MoveToElement();
            Tag = reader.LocalName;
            if (Tag == RootTag) break;
            Content = SecurityElement.Escape(reader.ReadString());
            MsgParts[Tag] = Content;
          }
          else
          {
            Content = SecurityElement.Escape(reader.ReadString());
            if (Tag == "") Tag = "text"; // text element
            MsgParts[Tag] = Content;
          }
        }
      }
      catch (XmlException)
      {
        // A reader failure is rethrown as a plain Exception that carries the whole message text.
        // The original exception's type and details are not kept; a thread abort passes through.
        throw new Exception("invalid message: " + msg);
      }
      finally
      {
        reader.Close();
        sr.Close();
      }
    } // Parse
    //----< Show lined-up message >---------------------------------

    public void ShowFormatted()
    {
      // Unlike MakeMsg, both attributes are always written, even when empty, and the "text" part
      // is wrapped in its own <text> element. The indented result goes to the console.
      StringBuilder sb = new StringBuilder();
      StringWriter sw = new StringWriter(sb);
      XmlTextWriter writer = new XmlTextWriter(sw);
      writer.Formatting = Formatting.Indented;

      writer.WriteStartElement("msg");
      writer.WriteAttributeString("des", des_);
      writer.WriteAttributeString("src", src_);
      foreach (string key in MsgParts.Keys)
      {
        writer.WriteStartElement(key);
        writer.WriteRaw((string)(MsgParts[key]));
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
      sw.Close();
      writer.Close();
      Console.Write("\n{0}", sb.ToString());
    }
    //----< display formatted key/value pairs >--------------------

    public static void ShowKeyValue(int fieldwidth, string key, string value)
    {
      // With fieldwidth 10 the format becomes "\n  {0,10} {1}", so the key is right-aligned in ten
      // columns before the value.
      string format = "\n  {0," + fieldwidth.ToString() + "} {1}";
      Console.Write(format, key, value);
    }
    //----< display key/value pairs in Hashtable >------------------

    public void ShowMsgParts(int fieldwidth)
    {
      // Each non-empty target is shown as separate IP and port rows, split by GetIpFromTarget and
      // GetPortFromTarget.
      if (des_.Length > 0)
      {
        ShowKeyValue(fieldwidth, "desIp", GetIpFromTarget(des_));
        ShowKeyValue(fieldwidth, "desPort", GetPortFromTarget(des_).ToString());
      }
      if (src_.Length > 0)
      {
        ShowKeyValue(fieldwidth, "srcIp", GetIpFromTarget(src_));
        ShowKeyValue(fieldwidth, "srcPort", GetPortFromTarget(src_).ToString());
      }
      foreach (string key in MsgParts.Keys)
        ShowKeyValue(fieldwidth, key, ((string)MsgParts[key]));
      Console.Write("\r\n");
    }
    //----< display string of MakeMsg functions return value >-------

    public void ShowMsgStr()
    {
      Console.Write("\n  {0}", MakeMsg());
    }
    //----< display entire Msg string >-----------------------------

    public override string ToString()
    {
      // Returns the same XML string as MakeMsg. Worker uses this to print the parsed message with
      // its elapsedTime filled in.
      return MakeMsg();
    }
    //----< Extracts body from MakeMsg string >---------------------

    public string GetBody()
    {
      // The message is serialized and then read back with ReadInnerXml, so the result is
      // everything inside msg, child tags included, without the msg wrapper. With only text "hi"
      // the result is "hi".
      string str = MakeMsg();
      StringReader sr = new StringReader(str);
      XmlTextReader reader = new XmlTextReader(sr);
      reader.MoveToContent();
      string ret = reader.ReadInnerXml();
      sr.Close();
      reader.Close();
      return ret;
    }
    //----< returns source and destination Ip address >-------------

    public string GetDesIp()
    {
      return GetIpFromTarget(des_);
    }
    public int GetDesPort()
    {
      return GetPortFromTarget(des_);
    }
    public string GetSrcIp()
    {
      return GetIpFromTarget(src_);
    }
    public int GetSrcPort()
    {
      return GetPortFromTarget(src_);
    }
    public string GetElement(string tag)  // retrieve content from Hashtable
    {
      // Returns null when the tag is absent, because the Hashtable indexer yields null for a
      // missing key. The string indexer below behaves the same way.
      return (string)MsgParts[tag];
    }
    public string this[string key]  // array access shortcut
    {
      get
      {
        return (string)MsgParts[key];
      }
      set
      {
        MsgParts[key] = value;
      }
    }
  }

  //////////////////////////////////////////////////////////////////
  // TimeHandler class helps derived SockComm objects keep time

  public class TimeHandler
  {
    private HRTimer.HiResTimer hrt = null;  // object to keep elapsed time
    private ulong microsecs_ = 0;     // elapsed time in microseconds
    /// <summary>
    /// Captured once at construction. Time, Date and the MSec through Year accessors all report
    /// that moment, while TimeStamp reads the clock on every call.
    /// </summary>
    private DateTime sysTime_ = DateTime.Now;  // current time per system

    public TimeHandler() { hrt = new HRTimer.HiResTimer(); }

    //----< Time functions >---------------------------------------

    public void Start() { hrt.Start(); }

    public ulong Stop()  // sets and returns elapsed microseconds
    {
      hrt.Stop();
      // The elapsed time is stored so ElapedMicroSecs can return it later; that method returns 0
      // until Stop has been called once.
      return microsecs_ = hrt.ElapsedMicroseconds;
    }
    public ulong ElapedMicroSecs() { return microsecs_; }

    public string TimeStamp() { return System.DateTime.Now.ToString(); }

    //----< date/time element key functions >----------------------

    public int MSec() { return sysTime_.Millisecond; }

    public int Sec() { return sysTime_.Second; }

    public int Min() { return sysTime_.Minute; }

    public int Hour() { return sysTime_.Hour; }

    public int Day() { return sysTime_.Day; }

    public int Month() { return sysTime_.Month; }

    public int Year() { return sysTime_.Year; }

    public string Time()  // returns hh:mm:ss:MS
    {
      // No zero padding is applied, so 9:05:03.007 becomes "9:5:3:7". Date likewise leaves month
      // and day unpadded.
      return Hour().ToString() + ":" + Min().ToString() + ":" + Sec().ToString() + ":" + MSec().ToString();
    }

    public string Date() // returns yyyy:mm:dd
    {
      return Year().ToString() + ":" + Month().ToString() + ":" + Day().ToString();
    }
  }

}
