/*
 * Wraps PlayerPrefs string storage: Get returns null for a missing key and Set deletes the key on
 * a null value. Each change requests a save, and the mustsave flag coalesces these into one
 * PlayerPrefs.Save on the next idle callback.
 */
namespace Module
{
  using UnityEngine;
  using TinyMUD;

  [Export]
  public static class Preferences
  {
    private static bool mustsave = false;

    public static bool Has(string key)
    {
      return PlayerPrefs.HasKey(key);
    }
    public static string Get(string key)
    {
      if (!PlayerPrefs.HasKey(key))
        return null;

      return PlayerPrefs.GetString(key, string.Empty);
    }

    public static void Set(string key, string value)
    {
      if (value == null)
        PlayerPrefs.DeleteKey(key);
      else
        PlayerPrefs.SetString(key, value);

      RequestSave();
    }

    public static void Clear()
    {
      PlayerPrefs.DeleteAll();
      RequestSave();
    }

    static void RequestSave()
    {
      // Several changes made before the idle callback queue only one Save; Save clears the flag,
      // so a later change schedules another.
      if (!mustsave)
      {
        mustsave = true;
        Loop.Idle(save);
      }
    }

    static void Save()
    {
      mustsave = false;
      PlayerPrefs.Save();
    }

    static readonly System.Action save = Save;
  }
}
