/*
 * Runs work on the loop's idle callback using pooled handler objects. Add queues a Work once and
 * returns its HandlerAction to the pool after it runs. Wait hands out a reusable Asyncable that
 * completes on the next idle callback; its waiters are recycled through the freewaiter stack.
 */
namespace Module
{
  using System.Collections.Generic;
  using TinyMUD;

  [Export]
  public sealed class Idle
  {
    public static void Add(Work work)
    {
      var handler = Pool.Resetable<HandlerAction>.Acquire();
      handler.work = work;
      Loop.Idle(handler.action);
    }

    public static Asyncable Wait()
    {
      HandlerWait handle;

      if (freewaiter.Count != 0)
      {
        handle = freewaiter.Pop();
      }
      else
      {
        handle = new HandlerWait();

        // The Asyncable is built once per HandlerWait and returned again each time that waiter is
        // popped. Each execution stores its continuation in next and queues the idle action.
        var async = new Asyncable(Async.Create(async_binder =>
        {
          handle.next = async_binder;
          Loop.Idle(handle.action);
        }));

        handle.async = async;
      }

      return handle.async;
    }

    readonly static Stack<HandlerWait> freewaiter = new Stack<HandlerWait>();

    class HandlerAction : Pool.Resetable<HandlerAction>
    {
      public readonly System.Action action;
      public Work work;

      public HandlerAction()
      {
        action = () =>
        {
          work();
          Release();
        };
      }

      protected override bool Reset()
      {
        work = null;
        return true;
      }
    }

    class HandlerWait
    {
      public Asyncable async;
      public System.Action next;
      public readonly System.Action action;
      public HandlerWait()
      {
        // The continuation runs before next is cleared and the waiter is pushed back, so the
        // waiter can be reused only after it has fired.
        action = () =>
        {
          next();
          next = null;
          freewaiter.Push(this);
        };
      }
    }
  }
}
