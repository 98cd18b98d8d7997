/*
 * Checks pooled entities. Ball always allows reuse, which shows that pooling is keyed by path. The
 * effect and player tests add the parking of playing particles, the main player's audio listener
 * and the toggling of children on prefabs described through Frames.Resource.
 */
using System.Linq;
using Module;
using UnityEngine;
using Xunit;

public class EntityTests
{
  /// <summary>
  /// An entity of the game's scripts that can always be reused.
  /// </summary>
  public class Ball : Entity<Ball>
  {
    /// <summary>
    /// Counts loads of either form, so reuse shows up as no new load.
    /// </summary>
    public int loads;
    protected override void Load(string path) { ++loads; }
    protected override void Load(string path, Work complete) { ++loads; complete(); }
    protected override bool Reset() { return true; }
  }

  [Fact]
  public void CreateReusesThePooledObjectOfThePathOnly()
  {
    Frames.Run();
    var ball = Entity<Ball>.Create("red", new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
    Assert.Equal(2f, ball.transform.position.y);
    // Destroy parks the ball: the object stays but is deactivated.
    ball.Destroy();
    Assert.False(ball.gameObject.activeInHierarchy);

    // A pooled "red" ball is never handed out for "blue".
    Assert.NotSame(ball, Entity<Ball>.Create("blue", Vector3.zero, Quaternion.identity));
    bool completed = false;
    // Reusing "red" does not load again; it reactivates and moves the ball, and runs complete only
    // on the next frame.
    var again = Entity<Ball>.Create("red", new Vector3(4, 5, 6), Quaternion.identity, () => completed = true);
    Assert.Same(ball, again);
    Assert.Equal(1, again.loads);
    Assert.True(again.gameObject.activeInHierarchy);
    Assert.Equal(5f, again.transform.position.y);
    Assert.False(completed);
    Frames.Run();
    Assert.True(completed);
  }

  [Fact]
  public void PlacementAndSelf()
  {
    var ball = Entity<Ball>.Create("green", Vector3.zero, Quaternion.identity);
    ball.Position(1, 2, 3);
    ball.Position(out var x, out var y, out var z);
    Assert.Equal((1f, 2f, 3f), (x, y, z));
    ball.EulerAngles(10, 20, -30);
    ball.EulerAngles(out x, out y, out z);
    Assert.Equal((10f, 20f, 330f), (x, y, z));
    ball.Scale = 2;
    Assert.Equal(2f, ball.Scale);
    ball.transform.localScale = new Vector3(1, 2, 3);
    Assert.Equal(2f, ball.Scale);
    // Entity.Self on the GameObject leads back from the object to its entity.
    Assert.Same(ball, ball.gameObject.GetComponent<Entity.Self>().Entity);
  }
}

public class EffectTests
{
  static EffectTests()
  {
    // Describes a Glow object with a particle system and a Core child under it, which the FindAll
    // and IsPlaying checks rely on.
    Frames.Resource("Effects/spark.prefab", "Glow ParticleSystem 1", "Glow/Core");
  }

  [Fact]
  public void PlayAndStop()
  {
    Frames.Run();
    var effect = Effect.Play("Effects/spark");
    Assert.True(effect.IsPlaying());
    Assert.NotNull(effect.transform.FindAll("Core"));
    effect.Stop();
    Assert.False(effect.IsPlaying());
    // An unknown prefab still gives an effect, just one that is not playing.
    Assert.False(Effect.Play("Effects/none").IsPlaying());
  }

  [Fact]
  public void ADestroyedEffectIsParkedUntilItStops()
  {
    Frames.Run();
    var playing = Entity<Effect>.Create("Effects/spark", Vector3.zero, Quaternion.identity);
    var stopped = Entity<Effect>.Create("Effects/spark", Vector3.zero, Quaternion.identity);
    stopped.Stop();
    // A destroyed effect that is still playing stays live until it stops, while a stopped one goes
    // at once.
    playing.Destroy();
    stopped.Destroy();
    Assert.False(Frames.Live(stopped.gameObject));
    Assert.True(Frames.Live(playing.gameObject));

    // Once the parked effect is dropped, the next Create gives a new effect rather than that one.
    Frames.Run(1, 7);
    Assert.False(Frames.Live(playing.gameObject));
    Assert.NotSame(playing, Entity<Effect>.Create("Effects/spark", Vector3.zero, Quaternion.identity));
  }

  [Fact]
  public void CreateRunsCompleteForAFreshEffect()
  {
    Frames.Run();
    bool completed = false;
    var effect = Entity<Effect>.Create("Effects/spark", Vector3.zero, Quaternion.identity, () => completed = true);
    Assert.True(effect.IsPlaying());
    // Even a fresh effect runs complete on a later frame, not inside Create.
    Frames.Run();
    Assert.True(completed);
  }
}

public class PlayerTests
{
  static PlayerTests()
  {
    Frames.Resource("Actors/hero.prefab", "Body", "Aura ParticleSystem 2", "Hat");
    // Every define maps to the hero prefab.
    Player.GetDefine = resid => "Actors/hero";
  }

  [Fact]
  public void LoadMainMovesTheListener()
  {
    Frames.Run();
    var first = Player.LoadMain(1, 10);
    Assert.Same(first, Player.Main);
    Assert.Equal("MainPlayer", first.gameObject.name);
    Assert.NotNull(first.gameObject.GetComponent<AudioListener>());

    // Loading another main player drops the first one, and only one AudioListener remains, on the
    // new player.
    var second = Player.LoadMain(2, 10);
    Assert.False(Frames.Live(first.gameObject));
    Assert.Same(second.gameObject, UnityEngine.Object.FindObjectsOfType<AudioListener>().Single().gameObject);
    Assert.NotNull(second.transform.FindAll("Hat"));
  }

  [Fact]
  public void CreateActiveEffectAndPool()
  {
    Frames.Run();
    var player = Player.Create(3, 7);
    // The name carries the second argument, which is also the Define.
    Assert.Equal("Player - 7", player.gameObject.name);
    Assert.Equal(7, player.Define);
    Assert.Equal(LayerMask.NameToLayer("Player"), player.gameObject.layer);
    Assert.True(player.gameObject.activeInHierarchy);

    var hat = player.transform.FindAll("Hat").gameObject;
    player.Active("Hat", false);
    Assert.False(hat.activeSelf);
    var aura = player.transform.FindAll("Aura").gameObject;
    player.Active("Aura", false);
    aura.GetComponent<ParticleSystem>().Stop();
    // PlayEffect reactivates a hidden child and restarts its particles.
    player.PlayEffect("Aura");
    Assert.True(aura.activeSelf);
    Assert.True(aura.GetComponent<ParticleSystem>().isPlaying);

    player.Destroy();
    Assert.False(player.gameObject.activeInHierarchy);
    // Destroy drops the old Hat child while the player object itself is pooled; the reused player
    // shows an active Hat again.
    Assert.False(Frames.Live(hat));

    var again = Player.Create(4, 8);
    Assert.Same(player, again);
    Assert.Equal("Player - 8", again.gameObject.name);
    Assert.True(again.gameObject.activeInHierarchy);
    Assert.True(again.transform.FindAll("Hat").gameObject.activeSelf);
  }
}
