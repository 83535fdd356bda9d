/////////////////////////////////////////////////////////////////////
// HiResTimer.cs - high resolution timer in microseconds           //
/////////////////////////////////////////////////////////////////////
/*
 * Start begins timing anew, Stop ends it and returns the microseconds
 * between the two; ElapsedMicroseconds holds that value until the
 * next Stop.
 */
using System.Diagnostics;

namespace HRTimer
{
  public class HiResTimer
  {
    private Stopwatch sw = new Stopwatch();
    private ulong microsecs_ = 0;

    public void Start() { sw.Restart(); }

    public ulong Stop()
    {
      sw.Stop();
      return microsecs_ = (ulong)(sw.ElapsedTicks * (1.0e6 / Stopwatch.Frequency));
    }
    public ulong ElapsedMicroseconds
    {
      get { return microsecs_; }
    }
  }
}
