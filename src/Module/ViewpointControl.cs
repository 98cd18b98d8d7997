/*
 * Defines the Control base class and the shared chain. Each Control stores its list node through
 * an explicit ILink implementation, so only code inside Viewpoint can reach it.
 */
namespace Module
{
  using System.Collections.Generic;

  partial class Viewpoint
  {
    // 当前的摄像机执行链
    private static readonly LinkedList<Control> controls = new LinkedList<Control>();

    // 控制点
    [Export]
    public abstract class Control : ILink
    {
      public virtual void Load() { }
      public abstract void Update();
      public virtual void Unload() { }

      LinkedListNode<Control> ILink.Node { get; set; }
    }

    // 控制点在执行链中的节点
    private interface ILink
    {
      LinkedListNode<Control> Node { get; set; }
    }
  }
}
