/*
 * Drives PerfMeasForm inside the test process: it finds the panels by control name, clicks their
 * buttons by caption and pumps the message loop itself, since no Application.Run is called.
 * Console output is redirected to collect what the worker threads print.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PerformanceTesting;
using Xunit;

namespace Tests
{
  public class PerformanceTestingTests
  {
    static T Panel<T>(Form form, string name) where T : Control
    {
      // Controls[name] returns null when no child has that Name.
      return (T)form.Controls[name];
    }

    static void Click(Control panel, string text)
    {
      // Controls[0] is the group box inside the panel. First throws InvalidOperationException if
      // no button has that caption.
      panel.Controls[0].Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
    }

    static void PumpUntil(Func<bool> done)
    {
      // Fails after 30 s. DoEvents lets timer ticks and queued clicks run between the checks.
      for (DateTime end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(20))
      {
        Assert.True(DateTime.Now < end, "timed out");
        Application.DoEvents();
      }
    }

    [Fact]
    public void SenderAndReceiverCountsRiseAndEachMessageIsTimed()
    {
      TextWriter console = Console.Out;
      StringWriter worker = new StringWriter();
      // The writer is synchronized because several worker threads print at once.
      Console.SetOut(TextWriter.Synchronized(worker));
      PerfMeasForm form = new PerfMeasForm();
      form.RegisterSockComm(new TimedSockComm(true));
      form.Show();
      try
      {
        ConnectPanel connection = Panel<ConnectPanel>(form, "connectPanel1");
        ConnectPanel listener = Panel<ConnectPanel>(form, "connectPanel2");
        MeasurePanel.MeasurePanel outgoing = Panel<MeasurePanel.MeasurePanel>(form, "measurePanel1");
        MeasurePanel.MeasurePanel incoming = Panel<MeasurePanel.MeasurePanel>(form, "measurePanel2");

        Click(listener, "Listen");
        // Connect is clicked again on every pass, since the listener may not be accepting yet on
        // the first try.
        PumpUntil(() =>
        {
          Click(connection, "Connect");
          return connection.status == "connected to localhost";
        });
        // Setting the delay to 2 raises dSet, because the value changes from 0.
        outgoing.Controls[0].Controls.OfType<NumericUpDown>().First().Value = 2;
        Click(outgoing, "Start a Sender");
        Click(incoming, "Start a Receiver");
        PumpUntil(() => outgoing.NumberOfMessages > 20 && incoming.NumberOfMessages > 2);
        Click(outgoing, "Stop Senders");
        Click(incoming, "Stop Receivers");

        // At least two messages must carry a positive elapsed time.
        Assert.True(Regex.Matches(worker.ToString(), "<elapsedTime>[1-9]\\d*</elapsedTime>").Count >= 2,
          worker.ToString());
      }
      finally
      {
        form.Close();
        Console.SetOut(console);
      }
    }

    [Fact]
    public void ReceiveRateCountsEveryMessageOfItsWindow()
    {
      PerfMeasForm form = new PerfMeasForm();
      TimedSockComm comm = new TimedSockComm(true);
      form.RegisterSockComm(comm);
      form.Show();
      try
      {
        comm.recvDelay = 1000;  // a rate for each message
        // The private handler is called by reflection as if the comm had delivered a message.
        MethodInfo received = typeof(PerfMeasForm).GetMethod("comm_gEvent",
          BindingFlags.NonPublic | BindingFlags.Instance);
        // Four calls 250 ms apart come to about four messages a second, and the range allows for
        // sleep jitter.
        for (int i = 0; i < 4; ++i)
        {
          Thread.Sleep(250);
          received.Invoke(form, new object[] { "message" });
        }
        Assert.InRange(Panel<MeasurePanel.MeasurePanel>(form, "measurePanel2").MessageRate, 2.5, 4.5);
      }
      finally
      {
        form.Close();
      }
    }
  }
}
