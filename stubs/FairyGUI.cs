// Stand-in for FairyGUI, the UI library: only the stage's sound switch.
namespace FairyGUI
{
  public class Stage
  {
    public static Stage inst { get; } = new Stage();

    public bool soundEnabled { get; private set; } = true;

    public void EnableSound() { soundEnabled = true; }
    public void DisableSound() { soundEnabled = false; }
  }
}
