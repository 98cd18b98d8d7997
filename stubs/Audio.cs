// Stand-in for the Unity engine's audio and particles: AudioClip, AudioSource, AudioListener,
// AudioMixer, ParticleSystem. Nothing is heard or drawn: a source plays for its clip's length and
// a particle system for its seconds, in the engine's Time.
namespace UnityEngine
{
  using System;
  using System.Text;

  public sealed class AudioClip : Object
  {
    public float length { get; private set; }

    /// <summary>
    /// The length is the data chunk's size over the format chunk's bytes per second.
    /// </summary>
    internal static AudioClip FromWav(byte[] wav)
    {
      int bytesPerSecond = 0;
      for (int pos = 12; pos + 8 <= wav.Length;)
      {
        var id = Encoding.ASCII.GetString(wav, pos, 4);
        var size = BitConverter.ToInt32(wav, pos + 4);
        if (id == "fmt ")
          bytesPerSecond = BitConverter.ToInt32(wav, pos + 16);
        else if (id == "data")
          return new AudioClip { length = (float)size / bytesPerSecond };
        pos += 8 + size + (size & 1);
      }
      return new AudioClip();
    }
  }

  public sealed class AudioSource : Component
  {
    bool playing;
    float end;

    public AudioClip clip { get; set; }
    public bool loop { get; set; }
    public bool mute { get; set; }
    public float spatialBlend { get; set; }
    public bool spatialize { get; set; }
    public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

    public bool isPlaying { get { return playing && (loop && clip != null || Time.time < end); } }

    public void Play()
    {
      playing = clip != null;
      end = Time.time + (clip == null ? 0 : clip.length);
    }

    public void PlayOneShot(AudioClip clip)
    {
      if (clip == null)
        return;
      end = Math.Max(playing ? end : 0, Time.time + clip.length);
      playing = true;
    }

    public void Stop() { playing = false; }
  }

  public sealed class AudioListener : Component { }

  /// <summary>
  /// Plays on awake, and plays for its seconds.
  /// </summary>
  public sealed class ParticleSystem : Component
  {
    internal float duration;
    bool playing;
    float start;

    public bool isPlaying { get { return playing && Time.time < start + duration; } }

    public void Play()
    {
      playing = true;
      start = Time.time;
    }

    public void Stop() { playing = false; }

    internal override void OnAdded() { Play(); }
  }
}

namespace UnityEngine.Audio
{
  using System.Collections.Generic;
  using System.Linq;

  public sealed class AudioMixer : Object
  {
    readonly Dictionary<string, float> exposed;

    internal AudioMixer(string[] exposedNames)
    {
      exposed = exposedNames.Where(n => n.Trim() != "").ToDictionary(n => n.Trim(), n => 0f);
    }

    readonly AudioMixerGroup master = new AudioMixerGroup { name = "Master" };

    /// <summary>
    /// The stand-in's mixer holds its master group alone.
    /// </summary>
    public AudioMixerGroup[] FindMatchingGroups(string subPath)
    {
      return master.name.StartsWith(subPath) ? new[] { master } : new AudioMixerGroup[0];
    }

    /// <summary>
    /// False, and nothing set, when the mixer exposes no parameter of that name.
    /// </summary>
    public bool SetFloat(string name, float value)
    {
      if (!exposed.ContainsKey(name))
        return false;
      exposed[name] = value;
      return true;
    }

    public bool GetFloat(string name, out float value) { return exposed.TryGetValue(name, out value); }
  }

  public sealed class AudioMixerGroup : Object { }
}
