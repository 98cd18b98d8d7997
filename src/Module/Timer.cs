/*
 * Timers backed by pooled TimerClock objects. A Timer acquires a clock on Start and releases it on
 * Stop, or after a timeout that leaves the clock stopped. Time is held in seconds and passed to
 * the clock in rounded milliseconds, with NaN (Once) passed as -1. Sleep hands out reusable
 * Asyncables backed by Clock<BindSleep>, returned to freewaiter after each one fires.
 */
namespace Module
{
  using System.Collections.Generic;
  using TinyMUD;

  [Export]
  public sealed class Timer
  {
    /// <summary>
    /// NaN never equals itself, so code tests for this value with double.IsNaN rather than ==.
    /// </summary>
    public const double Once = double.NaN;

    private static Timer expired;
    private Work work;
    private WorkAsync workasync;
    private TimerClock clock;
    private double time;
    public object Value;

    private Timer()
    {
      this.work = null;
      this.workasync = null;
      this.clock = null;
      this.time = Timer.Once;
    }

    public static Timer Expired { get { return expired; } }

    public static Asyncable Sleep(double time)
    {
      Clock<BindSleep> clock;

      if (freewaiter.Count != 0)
      {
        clock = freewaiter.Pop();
      }
      else
      {
        clock = new Clock<BindSleep>(t =>
        {
          t.Stop();
          t.Value.action();
          t.Value.action = null;
          freewaiter.Push(t);
        });

        var async = new Asyncable(Async.Create(action =>
        {
          clock.Value.action = action;
          clock.Start();
        }));

        clock.Value.async = async;
      }

      // Each call sets its own duration, rounded to the nearest millisecond: 1.5 s gives 1500 and
      // 0.0004 s gives 0.
      clock.Time = (int)(time * 1000.0 + 0.5);

      return clock.Value.async;
    }

    public static Timer Create(Work work)
    {
      return new Timer { work = work };
    }
    public static Timer Create(double time, Work work)
    {
      return new Timer { work = work, time = time };
    }
    public static Timer CreateAsync(WorkAsync workasync)
    {
      return new Timer { workasync = workasync };
    }
    public static Timer CreateAsync(double time, WorkAsync workasync)
    {
      return new Timer { workasync = workasync, time = time };
    }

    public double Time
    {
      get { return this.time; }
      set
      {
        this.time = value;

        if (this.clock != null)
          this.SyncClockTime();
      }
    }

    public bool IsRunning { get { return this.clock != null && this.clock.IsRunning; } }

    public void Start()
    {
      // With Time NaN or negative the first timeout is requested after 0 ms; otherwise after Time
      // seconds.
      this.Start(double.IsNaN(this.time) || this.time < 0 ? 0 : this.time);
    }
    public void Start(double time)
    {
      if (this.clock == null)
      {
        this.clock = Pool.Acquire<TimerClock>();
        this.clock.timer = this;
        this.SyncClockTime();
      }

      // The delay given here goes to Clock.Start separately from the clock.Time value that
      // SyncClockTime sets from the Time property.
      this.clock.Start((int)System.Math.Round(time * 1000));
    }

    public void Stop()
    {
      if (this.clock != null)
      {
        this.clock.Stop();
        Pool.Release(this.clock);
        this.clock = null;
      }
    }

    private void Timeout()
    {
      // While the callbacks run, Timer.Expired returns this timer; it is reset to null afterwards.
      expired = this;

      if (work != null)
      {
        work();
      }

      if (workasync != null)
      {
        workasync().Execute();
      }

      expired = null;

      // A clock left stopped is returned to the pool, while one restarted by the callbacks is
      // kept. If a callback calls Stop, clock is already null and this check is skipped.
      if (this.clock != null && !this.clock.IsRunning)
      {
        Pool.Release(clock);
        this.clock = null;
      }
    }

    private void SyncClockTime()
    {
      this.clock.Time = double.IsNaN(this.time) ? -1 : (int)System.Math.Round(this.time * 1000);
    }

    class TimerClock : Clock, Pool.Resetable
    {
      public Timer timer;

      public TimerClock()
      {
      }

      protected override void Timeout()
      {
        this.timer.Timeout();
      }

      public bool Reset()
      {
        this.timer = null;
        return true;
      }
    }

    struct BindSleep
    {
      public Asyncable async;
      public System.Action action;
    }

    readonly static Stack<Clock<BindSleep>> freewaiter = new Stack<Clock<BindSleep>>();
  }
}
