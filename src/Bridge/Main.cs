namespace Bridge
{
  using Module;
  using UnityEngine;
  using UnityEngine.SceneManagement;

  /// <summary>
  /// The boot component: the engine creates it from the first scene, keeps it across scene loads
  /// and updates it every frame.
  /// </summary>
  public class Main : MonoBehaviour
  {
    void Awake()
    {
      DontDestroyOnLoad(gameObject);
      SDK.Init();
      File.InitList();
    }

    void Update()
    {
      TinyMUD.Loop.Update();
      Viewpoint.Refresh();
      Viewpoint.Update();
    }

    public static void Startup(string name)
    {
      SceneManager.LoadScene(name);
    }
  }
}
