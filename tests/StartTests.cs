/*
 * Checks the boot object that runs the loop every frame, scene startup keeping only some objects,
 * and the SDK's test mode for login and payment.
 */
using System.Linq;
using Module;
using UnityEngine;
using Xunit;

public class StartTests
{
  [Fact]
  public void TheBootRunsTheLoopEveryFrame()
  {
    Frames.Boot();
    var main = Object.FindObjectsOfType<Bridge.Main>().Single();
    bool idle = false, timer = false;
    Idle.Add(() => idle = true);
    Timer.Create(() => timer = true).Start();
    Frames.Until(() => idle && timer);
    // WriteablePath is the persistent data path with a trailing slash.
    Assert.Equal(Application.persistentDataPath + "/", GameExt.WriteablePath);
    Assert.Same(main, Object.FindObjectsOfType<Bridge.Main>().Single());
  }

  [Fact]
  public void StartupLoadsTheSceneKeepingWhatTestKept()
  {
    Frames.Run();
    var early = new GameObject("Early");
    var ball = Entity<EntityTests.Ball>.Create("scene", Vector3.zero, Quaternion.identity);
    ball.Destroy();
    new GameObject("Test").AddComponent<Test>();
    Frames.Run();
    var late = new GameObject("Late");

    // Startup keeps Early and drops Late, empties the Ball pool along with its parked ball, and
    // leaves one Main and one Test.
    GameExt.Startup("Level");
    Assert.True(Frames.Live(early));
    Assert.False(Frames.Live(late));
    Assert.Empty(Entity<EntityTests.Ball>.dict);
    Assert.False(Frames.Live(ball.gameObject));
    Assert.Single(Object.FindObjectsOfType<Bridge.Main>());
    Assert.Single(Object.FindObjectsOfType<Test>());
    Frames.Run(2);
  }
}

public class SDKTests
{
  [Fact]
  public void InitLoginAndPay()
  {
    Frames.Run();
    Assert.False(SDK.Installed);
    Assert.Equal("test", SDK.Type);

    Preferences.Set("udid", null);
    string token = null;
    // Without a udid the token is "code=" followed by 32 lowercase hex digits; with a udid,
    // "&udid=" and its value are appended to a new code.
    SDK.Login(t => token = t);
    Frames.Until(() => token != null);
    Assert.Matches("^code=[0-9a-f]{32}$", token);

    Preferences.Set("udid", "device");
    SDK.Login().Execute();
    Frames.Until(() => SDK.Token != null && SDK.Token.EndsWith("&udid=device"));
    Assert.NotEqual(token, SDK.Token.Substring(0, token.Length));
    Preferences.Set("udid", null);

    bool paid = false;
    SDK.Pay("gem", 6, "order-1").ExecuteStep(e => paid = true);
    Assert.False(paid);
    Frames.Run();
    // Payment completes on the next frame, setting IsPay and giving PayOrder "success".
    Assert.True(paid && SDK.IsPay);
    Assert.Equal("success", SDK.PayOrder);
  }
}
