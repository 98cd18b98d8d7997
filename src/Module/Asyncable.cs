namespace Module
{
  using System;
  using TinyMUD;

  /// <summary>
  /// 可用于C#异步块执行.
  /// <code>
  /// var async = Asyncable.Create(action =>
  /// {
  ///   Work work = () => action();
  ///   XXX.DoAsync1(params1..., work);
  ///   XXX.DoAsync2(params2..., work);
  /// });
  /// 
  /// C#:   await async;
  /// Bind: async:execute(action);
  /// </code>
  /// </summary-type>
  public sealed class Asyncable : Async
  {
    public delegate void Callback(Work work);
    /// <summary>
    /// Wraps another Async and forwards execution to it unchanged.
    /// </summary>
    private readonly Async async;

    public Asyncable(Async async)
    {
      this.async = async;
    }

    public static Asyncable Create(Callback callback)
    {
      return new Asyncable(Async.Create(action =>
      {
        // Adapts the continuation to a Work delegate for the callback.
        callback(() => action());
      }));
    }

    public override void ExecuteStep(Action<Exception> cont)
    {
      async.ExecuteStep(cont);
    }
  }
}
