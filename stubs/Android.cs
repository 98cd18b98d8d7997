// Stand-in for the Unity engine's bridge to Java (AndroidJavaClass, AndroidJavaProxy), with the
// platform sign-in SDK behind it: "init" answers that the sign-in app is not installed; "login"
// answers the proxy's "result", from another thread as the platform does, with a fresh one-time code.
namespace UnityEngine
{
  using System;
  using System.Threading.Tasks;

  public class AndroidJavaClass
  {
    public AndroidJavaClass(string className) { }

    public T CallStatic<T>(string methodName, params object[] args)
    {
      if (methodName != "init")
        throw new NotSupportedException(methodName);
      return (T)(object)false;
    }

    public void CallStatic(string methodName, params object[] args)
    {
      if (methodName != "login")
        throw new NotSupportedException(methodName);
      var listener = (AndroidJavaProxy)args[0];
      var code = Guid.NewGuid().ToString("N");
      Task.Run(() => listener.Invoke("result", new object[] { code }));
    }
  }

  /// <summary>
  /// A C# object standing for a Java interface: calls reach its methods by name.
  /// </summary>
  public class AndroidJavaProxy
  {
    public AndroidJavaProxy(string javaInterface) { }

    internal void Invoke(string methodName, object[] args) { GetType().GetMethod(methodName).Invoke(this, args); }
  }
}
