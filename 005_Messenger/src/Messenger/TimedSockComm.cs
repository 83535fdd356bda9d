using System.Net.Sockets;
using System.Threading;

using BlockingQ;


namespace Messenger
{
  public class TimedSockComm : SockComm
  {
    public TimedSockComm(bool IsShared) : base(IsShared)
    {
    }

    // override function used by all senders

    public override void SendProc()
    {
      IsSending = true;

    //  we need a common epoch for all senders


      Msg message = new Msg(des_, src_);
      TimeHandler time = new TimeHandler();
      string sendstr = time.TimeStamp();
      message.AddElement("timeStamp",sendstr);
      message.AddElement("command", "display");
      string szMsgSend = message.MakeMsg();

      while (IsSending)
      {
        this.PostMessage(szMsgSend);
        //  fire projected event from Comm base class //
        fire_pEvent(szMsgSend);
        if(sendDelay > 0)
        System.Threading.Thread.Sleep(sendDelay);
      }
      senderStatus("stopped sending");
    }

    // override function used by all receivers

    public override void RecvProc()
    {
      IsReceiving = true;
      while (IsReceiving)
      {
        string szMsgRecd = this.GetMessage();

        //  fire getMessage event from Comm base class  //
        fire_gEvent(szMsgRecd);
        if(recvDelay > 0)
        System.Threading.Thread.Sleep(recvDelay);
      }
    }
  }
}
