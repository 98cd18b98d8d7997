using System;
using System.Collections.Generic;
using System.Linq;
using Module;
using UnityEngine;
using Xunit;

public class ViewpointTests
{
  /// <summary>
  /// Records each lifecycle call in order, so a test can compare the whole sequence a control
  /// received.
  /// </summary>
  class Spy : Viewpoint.Control
  {
    public readonly List<string> log = new List<string>();
    public override void Load() { log.Add("load"); }
    public override void Update() { log.Add("update"); }
    public override void Unload() { log.Add("unload"); }
  }

  /// <summary>
  /// Destroys every existing camera at once, so the returned one is the only camera in the scene.
  /// </summary>
  static Camera NewMainCamera()
  {
    foreach (var camera in UnityEngine.Object.FindObjectsOfType<Camera>())
      UnityEngine.Object.DestroyImmediate(camera.gameObject);
    return new GameObject("Camera").AddComponent<Camera>();
  }

  [Fact]
  public void RegisterAndCreate()
  {
    Viewpoint.Register("Spy", () => new Spy());
    Assert.IsType<Spy>(Viewpoint.Create("Spy"));
    // Both an unregistered name and null are expected to fall back to a FollowCamera.
    Assert.IsType<FollowCamera>(Viewpoint.Create("None"));
    Assert.IsType<FollowCamera>(Viewpoint.Create(null));
  }

  [Fact]
  public void TheChainAndItsTop()
  {
    NewMainCamera();
    Frames.Run();
    Spy a = new Spy(), b = new Spy(), c = new Spy();
    try
    {
      Viewpoint.Push(a);
      Viewpoint.Push(b);
      // Only the top of the chain is updated: two frames give b two updates, while a, now
      // underneath, keeps just its load.
      Frames.Run(2);
      Assert.Equal(new[] { "load" }, a.log);
      Assert.Equal(new[] { "load", "update", "update" }, b.log);

      // Pushing a control that is already in the chain unloads it and loads it again on top.
      Viewpoint.Push(a);
      Assert.Equal(new[] { "load", "unload", "load" }, a.log);
      // Replace is expected to fail when the replacement is already in the chain (b) or the caller
      // is not in it (c), and to succeed when a control replaces itself.
      Assert.False(a.Replace(b));
      Assert.False(c.Replace(a));
      Assert.True(a.Replace(a));
      Assert.True(a.Replace(c));
      Assert.Equal("unload", a.log.Last());
      Assert.False(Viewpoint.Remove(a));

      Frames.Run();
      Assert.Equal(new[] { "load", "update" }, c.log);
      Viewpoint.Pop();
      Assert.Equal("unload", c.log.Last());
      // After the pop, b is the top again and is updated without being loaded again.
      Frames.Run();
      Assert.Equal("update", b.log.Last());

      b.log.Clear();
      var camera = NewMainCamera();
      Viewpoint.Push(c);
      Frames.Run();
      Assert.Same(camera, Viewpoint.camera);
      Assert.Same(camera.transform, Viewpoint.transform);
      Assert.Equal(0, camera.cullingMask & LayerMask.GetMask("UI"));
      Assert.NotEqual(0, camera.cullingMask & LayerMask.GetMask("Default"));
      Assert.Equal(new[] { "load" }, b.log);
      // Each log gains one extra load, with no unload before it, once the frame finds the new
      // camera.
      Assert.Equal(new[] { "load", "update", "unload", "load", "load", "update" }, c.log);
    }
    finally
    {
      // Cleanup keeps the chain from leaking into other tests; a has already left it.
      Viewpoint.Remove(b);
      Viewpoint.Remove(c);
    }
  }
}

public class FollowCameraTests
{
  class Target : FollowCamera.Followable
  {
    public Vector3 at = new Vector3(10, 0, 20);
    public bool Location(ref float x, ref float y, ref float z)
    {
      x = at.x;
      y = at.y;
      z = at.z;
      return true;
    }
    public float height { get { return 1; } }
  }

  [Fact]
  public void PlacesTheCameraBehindItsTarget()
  {
    var target = new Target();
    FollowCamera.Target = target;
    var control = Viewpoint.Create(Viewpoint.DefaultControl);
    Viewpoint.Push(control);
    try
    {
      Frames.Run(60);
      // The expected focus sits 2 above the target.
      var focus = target.at + new Vector3(0, 2, 0);
      Func<float> distance = () => (Viewpoint.transform.position - focus).magnitude;
      var position = Viewpoint.transform.position;
      // After settling, the camera should be 18 from the focus, straight behind the target along
      // negative z, and pitched downward.
      Assert.Equal(18, distance(), 3);
      Assert.Equal(10, position.x, 3);
      Assert.True(position.z < 20 && position.y > 2);
      Assert.Equal(0, Viewpoint.transform.eulerAngles.y, 3);
      Assert.InRange(Viewpoint.transform.eulerAngles.x, 1, 89);

      FollowCamera.Rotate(90);
      // The two turns add up to -630, which is 90 modulo 360, so the camera should swing to the
      // smaller-x side at the target's z. The later 270 brings the total back to 0.
      FollowCamera.Rotate(-720);
      Frames.Run();
      Assert.True(Viewpoint.transform.position.x < 9);
      Assert.Equal(20, Viewpoint.transform.position.z, 3);
      FollowCamera.Rotate(270);

      FollowCamera.PullInOut(-100);
      // Pulling in moves the camera gradually: midway after 10 frames, and clamped at 4 by 30
      // frames.
      Frames.Run(10);
      Assert.InRange(distance(), 4.5f, 17.5f);
      Frames.Run(20);
      Assert.Equal(4, distance(), 3);
      FollowCamera.PullInOut(100);
      Frames.Run(30);
      Assert.Equal(18, distance(), 3);

      target.at = new Vector3(10, 0, 21);
      Frames.Run(3);
      // After the target moves 1 in z, the camera should trail it by no more than that step.
      Assert.InRange(Viewpoint.transform.position.z, position.z, position.z + 1);
    }
    finally
    {
      Viewpoint.Remove(control);
      FollowCamera.Target = null;
    }
  }
}
