namespace Module
{
  using UnityEngine.SceneManagement;

  public static class Game
  {
    /// <summary>
    /// Raised when the engine has loaded a scene.
    /// </summary>
    public static event System.Action OnSceneLoad;

    static Game()
    {
      SceneManager.sceneLoaded += (scene, mode) =>
      {
        if (OnSceneLoad != null)
          OnSceneLoad();
      };
    }
  }
}
