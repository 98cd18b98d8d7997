// The host's part: builds the boot scene (a camera, the object carrying Bridge.Main) and runs a
// frame every 16 ms, until stopped or for the seconds given as the argument.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

// The engine's folders (Assets/Resources, Assets/StreamingAssets, Persistent) lie beside the program.
System.IO.Directory.SetCurrentDirectory(AppContext.BaseDirectory);
new GameObject("Camera").AddComponent<Camera>();
new GameObject("Main").AddComponent<Bridge.Main>();

var seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
var clock = Stopwatch.StartNew();
double last = 0;
int frames = 0;
Console.WriteLine("started: SDK " + Module.SDK.Type + ", writeable path " + Module.GameExt.WriteablePath);
while (last < seconds)
{
  Thread.Sleep(16);
  var now = clock.Elapsed.TotalSeconds;
  Engine.Frame((float)(now - last));
  last = now;
  ++frames;
}
Console.WriteLine("stopped after " + frames + " frames");
