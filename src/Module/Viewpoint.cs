/*
 * Keeps a stack of camera Control objects on top of Unity's main camera. Push appends a control to
 * the shared controls list and calls Load; Remove and Pop detach a control and call Unload;
 * Replace swaps one control in at the same position. Each Control records its own list node
 * through ILink, so membership tests and removal need no search. Refresh caches a changed main
 * camera, hides the UI layer from it and reloads every control. Update runs only the top control.
 */
namespace Module
{
  using System.Collections.Generic;
  using UnityEngine;

  /// <summary>
  /// 观察点模块.
  /// </summary-type>
  [Export]
  public static partial class Viewpoint
  {
    // 默认的控制点类型名
    public const string DefaultControl = "FollowCamera";

    // [key:控制点类型名, value:生产者]
    private static readonly Dictionary<string, ControlCreator> controltypes = new Dictionary<string, ControlCreator>
    {
      { DefaultControl, () => new FollowCamera() },
    };
    // 当前的相机
    private static Camera _camera;
    // 当前的相机变换
    private static Transform _transform;
    // UI所在的渲染层掩码
    private static int _layerUI;

    public static Camera camera
    {
      get { return _camera; }
    }
    public static Transform transform
    {
      get { return _transform; }
    }

    // 注册新的摄像机类型
    public static void Register(string type, ControlCreator creator)
    {
      controltypes[type] = creator;
    }

    // 创建新的摄像机
    public static Control Create(string type)
    {
      // A null or unregistered type name falls back to the default entry, which Register can also
      // overwrite since the indexer replaces existing keys.
      if (type == null || !controltypes.ContainsKey(type))
        type = DefaultControl;

      return controltypes[type]();
    }

    // 压入摄像机, 这样可以用Pop恢复之前的摄像机.
    public static void Push(Control control)
    {
      var link = (ILink)control;

      // Pushing a control that is already in the chain moves it to the top: it is unloaded and
      // removed, then appended and loaded again.
      if (link.Node != null)
        Remove(control);

      link.Node = controls.AddLast(control);
      control.Load();
    }

    // 弹出摄像机, 如果栈为空则啥也不做.
    public static void Pop()
    {
      var node = controls.Last;
      if (node != null)
        Remove(node.Value);
    }

    // 将和另一个摄像机做交换.
    public static bool Replace(
      this Control control,
      Control replace)
    {
      // Fails when control is not in the chain or replace already is. Otherwise replace takes the
      // same node, keeping the chain's order, and control is unloaded before replace is loaded.
      if (control == replace)
        return true;

      var curr = (ILink)control;
      var next = (ILink)replace;

      if (curr.Node == null)
        return false;
      if (next.Node != null)
        return false;

      curr.Node.Value = replace;
      next.Node = curr.Node;
      curr.Node = null;
      control.Unload();
      replace.Load();

      return true;
    }

    // 移除摄像机, 如果未压入则没有效果.
    public static bool Remove(Control control)
    {
      var link = (ILink)control;

      if (link.Node == null)
        return false;

      controls.Remove(link.Node);
      link.Node = null;
      control.Unload();

      return true;
    }


    ///
    /// NotExport
    ///

    // 检查主相机是否发生变化, 如果发生变化就重载所有的Control
    [NotExport]
    public static void Refresh()
    {
      var main = Camera.main;

      if (_camera != main)
      {
        _camera = Camera.main;
        _transform = _camera == null ? null : _camera.transform;

        if (_camera != null)
        {
          // The mask is cached after the first lookup, with 0 meaning not yet computed; if GetMask
          // returns 0, it is looked up again on the next camera change.
          if (_layerUI == 0)
            _layerUI = LayerMask.GetMask("UI");

          // Clears the UI layer bits from the camera's culling mask, so this camera does not
          // render UI.
          _camera.cullingMask &= ~_layerUI;
        }

        foreach (var i in controls)
          i.Load();
      }
    }

    // 更新
    public static void Update()
    {
      // Nothing updates without a camera, and only the last pushed control is updated.
      if (_camera != null)
      {
        var top = controls.Last;

        if (top != null)
          top.Value.Update();
      }
    }

    // 控制点的生产者
    public delegate Control ControlCreator();
  }
}
