// Stand-in for the Unity engine's Transform, Vector3, Quaternion, Mathf, Camera and LayerMask.
// Placement is kept for real as translation and euler angles: a parent moves and turns its
// children, but neither its rotation nor its scale is applied to their positions.
namespace UnityEngine
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class Transform : Component
  {
    internal readonly List<Transform> children = new List<Transform>();
    Transform _parent;
    Vector3 _localEulerAngles;

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 localEulerAngles
    {
      get { return Angles(_localEulerAngles); }
      set { _localEulerAngles = value; }
    }

    /// <summary>
    /// Setting the parent keeps the world placement, as the engine does.
    /// </summary>
    public Transform parent
    {
      get { return _parent; }
      set
      {
        var position = this.position;
        var angles = eulerAngles;
        _parent?.children.Remove(this);
        _parent = value;
        _parent?.children.Add(this);
        this.position = position;
        eulerAngles = angles;
      }
    }

    public Vector3 position
    {
      get { return _parent == null ? localPosition : _parent.position + localPosition; }
      set { localPosition = _parent == null ? value : value - _parent.position; }
    }

    public Vector3 eulerAngles
    {
      get { return Angles(_parent == null ? _localEulerAngles : _parent.eulerAngles + _localEulerAngles); }
      set { _localEulerAngles = _parent == null ? value : value - _parent.eulerAngles; }
    }

    public Quaternion rotation
    {
      get { return new Quaternion { eulerAngles = eulerAngles }; }
      set { eulerAngles = value.eulerAngles; }
    }

    public int childCount { get { return children.Count; } }

    public Transform GetChild(int index) { return children[index]; }

    /// <summary>
    /// A child by name, or by a path of names joined with '/'; null when there is none.
    /// </summary>
    public Transform Find(string path)
    {
      Transform found = this;
      foreach (var name in path.Split('/'))
      {
        found = found.children.FirstOrDefault(child => child.gameObject.name == name);
        if (found == null)
          break;
      }
      return found;
    }

    /// <summary>
    /// Turns the forward axis (+z) toward point: yaw about y, then pitch about x (down is positive).
    /// </summary>
    public void LookAt(Vector3 point, Vector3 worldUp)
    {
      var d = point - position;
      var pitch = -Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z));
      var yaw = Math.Atan2(d.x, d.z);
      eulerAngles = new Vector3((float)(pitch * 180 / Math.PI), (float)(yaw * 180 / Math.PI), 0);
    }

    static Vector3 Angles(Vector3 v)
    {
      Func<float, float> wrap = a => (a % 360 + 360) % 360;
      return new Vector3(wrap(v.x), wrap(v.y), wrap(v.z));
    }
  }

  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public static Vector3 up { get { return new Vector3(0, 1, 0); } }

    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
  }

  /// <summary>
  /// Carries the euler angles that it stands for.
  /// </summary>
  public struct Quaternion
  {
    public Vector3 eulerAngles;

    public static Quaternion identity { get { return new Quaternion(); } }

    public static Quaternion Euler(float x, float y, float z)
    {
      return new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }
  }

  public static class Mathf
  {
    public const float Deg2Rad = (float)(Math.PI / 180);

    public static float Abs(float f) { return Math.Abs(f); }
    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Cos(float f) { return (float)Math.Cos(f); }
    public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0, 1); }
  }

  public sealed class Camera : Component
  {
    public int cullingMask { get; set; } = -1;

    /// <summary>
    /// The first live camera of an active object.
    /// </summary>
    public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(); } }
  }

  /// <summary>
  /// The engine's built-in layer names; any other name takes the next free user layer (from 8).
  /// </summary>
  public struct LayerMask
  {
    static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

    public static int NameToLayer(string layerName)
    {
      var layer = names.IndexOf(layerName);
      if (layer < 0)
      {
        layer = names.Count;
        names.Add(layerName);
      }
      return layer;
    }

    public static int GetMask(params string[] layerNames)
    {
      return layerNames.Aggregate(0, (mask, name) => mask | 1 << NameToLayer(name));
    }
  }
}
