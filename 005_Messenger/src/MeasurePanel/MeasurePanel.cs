///////////////////////////////////////////////////////////////////////////
//  MeasurePanel.cs - start and stop buttons, message count and rate,    //
//                    and a delay in milliseconds                        //
///////////////////////////////////////////////////////////////////////////
/*
 * The buttons raise sRequest and tRequest, a change of the delay raises
 * dSet.  NumberOfMessages and MessageRate may be set from any thread: the
 * panel keeps the values and shows them on its own UI thread.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MeasurePanel
{
  /// <summary>
  /// A user control whose single child is a group box, so the box's own children are
  /// Controls[0].Controls.
  /// </summary>
  public class MeasurePanel : UserControl
  {
    public delegate void StartRequest();
    public delegate void ToggleRequest();
    public delegate void DelaySet(ulong delay);
    /// <summary>
    /// Each event is raised only when it has a subscriber. A click with no handler does nothing.
    /// </summary>
    public event StartRequest sRequest;
    public event ToggleRequest tRequest;
    public event DelaySet dSet;

    private GroupBox group = new GroupBox();
    private Button startButton = new Button();
    private Button toggleButton = new Button();
    private Label countLabel = new Label();
    private Label rateLabel = new Label();
    private NumericUpDown delayBox = new NumericUpDown();
    private Timer refresh = new Timer();
    /// <summary>
    /// The field is written through NumberOfMessages from any thread and read only by the refresh
    /// timer.
    /// </summary>
    private volatile int count_ = 0;
    private double rate_ = 0;

    public MeasurePanel()
    {
      // the top of the panel lies under the connect panel above it
      group.Location = new Point(0, 28);
      group.Size = new Size(424, 276);
      // With all four anchors, the group stretches with the panel when the form is resized.
      group.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      startButton.Location = new Point(16, 28);
      startButton.Width = 140;
      startButton.Click += (sender, e) => { if (sRequest != null) sRequest(); };
      group.Controls.Add(startButton);
      toggleButton.Location = new Point(176, 28);
      toggleButton.Width = 140;
      toggleButton.Click += (sender, e) => { if (tRequest != null) tRequest(); };
      group.Controls.Add(toggleButton);
      group.Controls.Add(new Label() { Text = "Messages", Location = new Point(16, 72), AutoSize = true });
      countLabel.Location = new Point(176, 72);
      group.Controls.Add(countLabel);
      group.Controls.Add(new Label() { Text = "Messages / second", Location = new Point(16, 104), AutoSize = true });
      rateLabel.Location = new Point(176, 104);
      group.Controls.Add(rateLabel);
      group.Controls.Add(new Label() { Text = "Delay (ms)", Location = new Point(16, 136), AutoSize = true });
      delayBox.Location = new Point(176, 132);
      // Minimum stays at its default of 0, so the delay runs from 0 to 10000 ms in whole numbers.
      delayBox.Maximum = 10000;
      // ValueChanged fires on every change, whether typed by the user or set in code. Setting the
      // current value again raises nothing.
      delayBox.ValueChanged += (sender, e) => { if (dSet != null) dSet((ulong)delayBox.Value); };
      group.Controls.Add(delayBox);
      Controls.Add(group);
      // A setter only stores its value. The labels catch up on the next tick, up to 100 ms later,
      // and always on the UI thread.
      refresh.Interval = 100;
      refresh.Tick += (sender, e) =>
      {
        countLabel.Text = count_.ToString();
        // The rate is shown with one decimal: 3.46 shows as "3.5".
        rateLabel.Text = rate_.ToString("F1");
      };
      refresh.Start();
    }
    /// <summary>
    /// Disposing the timer stops the ticks, so none fire after the labels are gone.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        refresh.Dispose();
      base.Dispose(disposing);
    }
    /// <summary>
    /// This is the group box's caption.
    /// </summary>
    public string Label
    {
      get { return group.Text; }
      set { group.Text = value; }
    }
    public string ButtonText
    {
      get { return startButton.Text; }
      set { startButton.Text = value; }
    }
    public string ToggleText
    {
      get { return toggleButton.Text; }
      set { toggleButton.Text = value; }
    }
    /// <summary>
    /// The getter returns the stored count, not the label text, so it is current even before the
    /// next tick.
    /// </summary>
    public int NumberOfMessages
    {
      get { return count_; }
      set { count_ = value; }
    }
    public double MessageRate
    {
      get { return rate_; }
      set { rate_ = value; }
    }
  }
}
