/*
 * Checks the shared helpers: tolerant comparisons, stream copying, unpadded Base64, UTF-8 text,
 * depth-first child search, transform shortcuts and dotted type names.
 */
using System;
using System.IO;
using System.Linq;
using Module;
using UnityEngine;
using Xunit;

public class AlmostTests
{
  [Fact]
  public void ToleranceRules()
  {
    // Floats treat 1e-8 as zero and doubles treat half of Almost.DBL_EPSILON as zero, yet 1 and
    // 1.001 differ.
    Assert.True(0f.Equal(1e-8f));
    Assert.True(1f.NotEqual(1.001f));
    Assert.True(0.0.Equal(Almost.DBL_EPSILON / 2));
    Assert.True(0.0.NotEqual(1e-10));

    // A strict comparison must be the exact negation of the opposite loose one, even inside the
    // tolerance.
    foreach (var (a, b) in new[] { (1.0, 2.0), (2.0, 1.0), (0.0, 1e-8) })
    {
      Assert.Equal(((float)a).LessThan((float)b), !((float)a).MoreEqual((float)b));
      Assert.Equal(((float)a).MoreThan((float)b), !((float)a).LessEqual((float)b));
      Assert.Equal(a.LessThan(b), !a.MoreEqual(b));
      Assert.Equal(a.MoreThan(b), !a.LessEqual(b));
    }
    // A gap of 1e-8 is no difference for floats but is one for doubles.
    Assert.False(0f.LessThan(1e-8f));
    Assert.True(0.0.LessThan(1e-8));

    float nan = float.NaN;
    double dnan = double.NaN;
    Assert.False(nan.Equal(1) || nan.NotEqual(1) || nan.LessThan(1) || nan.LessEqual(1) || nan.MoreThan(1) || nan.MoreEqual(1));
    Assert.False(1f.Equal(nan) || 1f.NotEqual(nan) || 1f.LessThan(nan) || 1f.LessEqual(nan) || 1f.MoreThan(nan) || 1f.MoreEqual(nan));
    Assert.False(dnan.Equal(1) || dnan.NotEqual(1) || dnan.LessThan(1) || dnan.LessEqual(1) || dnan.MoreThan(1) || dnan.MoreEqual(1));
  }
}

public class ExtensionsTests
{
  [Fact]
  public void StreamsBase64AndUtf8()
  {
    var input = new MemoryStream(Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray());
    var output = new MemoryStream();
    Assert.Equal(70000, input.Read(output));
    Assert.Equal(input.ToArray(), output.ToArray());

    // Write copies from input's current position, so only its last 10 bytes are appended.
    input.Position = 69990;
    output.Write(input);
    Assert.Equal(70010, output.Length);

    // Lengths 1, 2 and 3 cover every remainder modulo 3, and none of them may carry "=" padding.
    foreach (var length in new[] { 1, 2, 3 })
    {
      var bytes = new byte[] { 0xfb, 0xff, 0x10 }.Take(length).ToArray();
      var text = bytes.ToBase64();
      Assert.DoesNotContain("=", text);
      Assert.Equal(bytes, text.FromBase64());
    }
    // Offset 1 with count 1 encodes only 0xff, which is "/w" unpadded.
    Assert.Equal("/w", new byte[] { 1, 0xff, 2 }.ToBase64(1, 1));

    Assert.Equal("中文 text", "中文 text".ToBytes().FromBytes());
    // Each Chinese character takes 3 bytes and the space, a and b take 1 each, 9 in all, so
    // ToBytes adds no byte-order mark.
    Assert.Equal(8, "中文 ab".ToBytes().Length - 1);
  }

  [Fact]
  public void FindAllIsDepthFirst()
  {
    var root = new GameObject("root").transform;
    // root/a/b/x is found before the shallower root/c/x because the whole subtree under a is
    // searched first.
    var deep = Child(Child(Child(root, "a"), "b"), "x");
    Child(Child(root, "c"), "x");

    Assert.Same(deep, root.FindAll("x"));
    Assert.Null(root.FindAll("none"));
  }

  [Fact]
  public void TransformHelpers()
  {
    var parent = new GameObject("parent");
    parent.Position(1, 2, 3);
    var child = Child(parent.transform, "child");

    // With the parent at (1, 2, 3), world (4, 6, 8) is local (3, 4, 5), and local (1, 1, 1) is
    // world (2, 3, 4).
    child.Position(4, 6, 8);
    child.LocalPosition(out var x, out var y, out var z);
    Assert.Equal((3f, 4f, 5f), (x, y, z));
    child.gameObject.LocalPosition(1, 1, 1);
    child.gameObject.Position(out x, out y, out z);
    Assert.Equal((2f, 3f, 4f), (x, y, z));

    parent.EulerAngles(0, 90, 0);
    child.LocalEulerAngles(10, 0, 0);
    child.EulerAngles(out x, out y, out z);
    Assert.Equal((10f, 90f, 0f), (x, y, z));
    // Under the parent's 90° yaw, world (0, 0, -30) is local (0, -90, -30), which reads back in
    // [0, 360) as (0, 270, 330).
    child.gameObject.EulerAngles(0, 0, -30);
    child.gameObject.LocalEulerAngles(out x, out y, out z);
    Assert.Equal((0f, 270f, 330f), (x, y, z));

    child.Scale(2);
    Assert.Equal(2f, child.gameObject.Scale());
    child.localScale = new Vector3(1, 2, 3);
    Assert.Equal(2f, child.Scale());
  }

  [Fact]
  public void NameOfJoinsNestedTypesWithDots()
  {
    Assert.Equal("Module.Viewpoint.Control", typeof(Viewpoint.Control).NameOf());
    Assert.Equal("Gender", typeof(Gender).NameOf());
    Assert.Equal("text", "text".i18n());
  }

  static Transform Child(Transform parent, string name)
  {
    var child = new GameObject(name).transform;
    child.parent = parent;
    return child;
  }
}
