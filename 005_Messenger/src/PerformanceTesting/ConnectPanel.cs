///////////////////////////////////////////////////////////////////////////
//  ConnectPanel.cs - address, port, a button and a status line          //
///////////////////////////////////////////////////////////////////////////
/*
 * The button raises cRequest.  status may be set from any thread: the
 * panel keeps the value and shows it on its own UI thread.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PerformanceTesting
{
  /// <summary>
  /// The group box docks to fill the panel and holds every input.
  /// </summary>
  public class ConnectPanel : UserControl
  {
    public delegate void ConnectRequest();
    public event ConnectRequest cRequest;

    private GroupBox group = new GroupBox();
    private TextBox ipBox = new TextBox();
    private TextBox portBox = new TextBox();
    private Button button = new Button();
    private Label statusLabel = new Label();
    private Timer refresh = new Timer();
    /// <summary>
    /// status_ is volatile because other threads set it through status while the timer reads it.
    /// </summary>
    private volatile string status_ = "";

    public ConnectPanel()
    {
      group.Dock = DockStyle.Fill;
      group.Controls.Add(new Label() { Text = "Address", Location = new Point(16, 28), AutoSize = true });
      ipBox.Location = new Point(96, 24);
      ipBox.Width = 200;
      group.Controls.Add(ipBox);
      group.Controls.Add(new Label() { Text = "Port", Location = new Point(16, 60), AutoSize = true });
      portBox.Location = new Point(96, 56);
      portBox.Width = 80;
      group.Controls.Add(portBox);
      button.Location = new Point(16, 88);
      button.Width = 120;
      // The event is raised only when it has a subscriber.
      button.Click += (sender, e) => { if (cRequest != null) cRequest(); };
      group.Controls.Add(button);
      statusLabel.Location = new Point(16, 124);
      statusLabel.Size = new Size(380, 20);
      group.Controls.Add(statusLabel);
      Controls.Add(group);
      refresh.Interval = 100;
      // A new status shows within one 100 ms tick. Setting status never touches the label
      // directly.
      refresh.Tick += (sender, e) => statusLabel.Text = status_;
      refresh.Start();
    }
    /// <summary>
    /// The timer is disposed with the panel so that it stops writing to a disposed label.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        refresh.Dispose();
      base.Dispose(disposing);
    }
    public string Label
    {
      get { return group.Text; }
      set { group.Text = value; }
    }
    public string IpAddress
    {
      get { return ipBox.Text; }
      set { ipBox.Text = value; }
    }
    /// <summary>
    /// The getter parses on every read. It throws FormatException on "" or "80a", and
    /// OverflowException above int.MaxValue. The setter writes the number as decimal text.
    /// </summary>
    public int Port
    {
      get { return int.Parse(portBox.Text); }
      set { portBox.Text = value.ToString(); }
    }
    public string ButtonText
    {
      get { return button.Text; }
      set { button.Text = value; }
    }
    /// <summary>
    /// Reads give back the stored value at once, not the label text.
    /// </summary>
    public string status
    {
      get { return status_; }
      set { status_ = value; }
    }
    /// <summary>
    /// This enables or disables only the button; the address and port boxes stay editable.
    /// </summary>
    public bool enabled
    {
      get { return button.Enabled; }
      set { button.Enabled = value; }
    }
  }
}
