/*
 * ScriptableObject asset holding a version number and four byte arrays.
 */
namespace Module
{
  using UnityEngine;

  public class Version : ScriptableObject
  {
    public uint version;
    public byte[] bundlelist;
    public byte[] filelist;
    public byte[] uilist;
    public byte[] runtime;
  }
}
