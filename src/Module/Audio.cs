/*
 * Plays looping background music on one hidden, persistent AudioSource and one-shot effects on
 * pooled sources kept under a hidden, persistent "Sounds" object. Each PlaySound overload takes a
 * source from freelist, or builds one routed to the "Sounds" mixer, and records it in playlist. A
 * callback registered with TinyMUD.Loop.RunAlways in the static constructor moves sources that
 * have stopped playing back to freelist. enabledMusic mutes only the music source, which is not
 * routed to the mixer. enabledEffect switches FairyGUI stage sound and the mixer volume.
 * Restarting or stopping music cancels any pending Loader held in musicloader.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Module
{
	[Export]
	public static class Audio
	{
		// --------------- Audio Source ---------------

		static AudioSource musicsource;
		/// <summary>
		/// Holds the music setting even before PlayMusic creates the source, which copies it when
		/// it creates the source.
		/// </summary>
		static bool musicmute;

		public static bool enabledMusic {
			get {
				// The source, once PlayMusic creates it, is muted only through the setter.
				return !musicmute;
			}
			set {
				musicmute = !value;
				if(musicsource != null)
					musicsource.mute = musicmute;
			}
		}

		/// <summary>
		/// Starts true, but only the setter touches FairyGUI and the mixer, so nothing is applied
		/// until it is first assigned.
		/// </summary>
		static bool _enabledEffect = true;
		public static bool enabledEffect {
			get {
				return _enabledEffect;
			}
			set {
				if(value)
					FairyGUI.Stage.inst.EnableSound();
				else
					FairyGUI.Stage.inst.DisableSound();
				
				_enabledEffect = value;

				if(Mixer == null) {
					Mixer = Resources.Load<UnityEngine.Audio.AudioMixer>("Sounds");
				}

				// Sets the exposed mixer parameter "Volumn" to 0 dB when enabled and -80 dB when
				// disabled, which also silences effects already playing through the mixer.
				Mixer.SetFloat("Volumn", value ? 0 : -80);
			}
		}

		/// <summary>
		/// Idle sources ready for reuse; playlist holds the sources handed out by PlaySound until
		/// they stop playing.
		/// </summary>
		static readonly Stack<AudioSource> freelist = new Stack<AudioSource>();
		static readonly List<AudioSource> playlist = new List<AudioSource>();

		// -------------------------------------------

		public static void PlayMusic(string name)
		{
			// The music object is built once; later calls reuse it and stop the current track
			// first.
			if(musicsource == null) {
				GameObject music = new GameObject("Music");
				Object.DontDestroyOnLoad(music);
				music.hideFlags |= HideFlags.HideInHierarchy;
				musicsource = music.AddComponent<AudioSource>();
				musicsource.spatialBlend = 0;
				musicsource.spatialize = false;
				musicsource.mute = musicmute;
			} else {
				musicsource.Stop();
			}

			// Removes the pending loader's id so its callback returns early and cannot replace the
			// clip chosen here.
			if(musicloader != null)
				musicloader.Stop();
			
			musicsource.clip = Resource.Load(name) as AudioClip;
			musicsource.loop = true;
			musicsource.Play();
		}

		public static void StopMusic()
		{
			if(musicsource != null)
				musicsource.Stop();
			
			if(musicloader != null) {
				musicloader.Stop();
				musicloader = null;
			}
		}
		
		// ----------------------------------
		
		static GameObject sounds;
		static UnityEngine.Audio.AudioMixer Mixer;

		private static AudioSource GetSoundSource()
		{
			// A reused source keeps the settings of its last use, so every PlaySound overload sets
			// spatialBlend again.
			if(freelist.Count > 0){
				return freelist.Pop();

			} else {
				if(sounds == null) {
					sounds = new GameObject("Sounds");
					Object.DontDestroyOnLoad(sounds);
					sounds.hideFlags |= HideFlags.HideInHierarchy;
				}

				GameObject soundsource = new GameObject("Sound");
				soundsource.transform.parent = sounds.transform;
				AudioSource a = soundsource.AddComponent<AudioSource>();

				if(Mixer == null) {
					Mixer = Resources.Load<UnityEngine.Audio.AudioMixer>("Sounds");
				}
				// Takes the first group matching "Master"; indexing throws if the mixer has no
				// such group.
				a.outputAudioMixerGroup = Mixer.FindMatchingGroups("Master")[0];

				return a;
			}
		}

		// ----------------------------------

		public static void PlaySound(AudioClip clip)
		{
			if(!enabledEffect)
				return;

			AudioSource source = GetSoundSource();
	
			// Without this entry the cleanup loop would never return the source to freelist.
			playlist.Add(source);
			
			source.spatialBlend = 0;
			source.spatialize = false;
			source.PlayOneShot(clip);
		}

		public static void PlaySound(string name)
		{
			if(!enabledEffect)
				return;
			
			AudioClip clip = Resource.Load(name) as AudioClip;
			PlaySound(clip);
		}
		
		[NotExport]
		public static void PlaySound(string name, Vector3 position)
		{
			if(!enabledEffect)
				return;

			AudioSource source = GetSoundSource();
			playlist.Add(source);

			source.transform.position = position;
			source.spatialBlend = 1;
			// A spatialBlend of 1 makes the sound fully 3D, so its volume and panning depend on
			// position relative to the listener.
			source.PlayOneShot(Resource.Load(name) as AudioClip);
		}
		
		public static void PlaySound(string name, float x, float y, float z)
		{
			PlaySound(name, new Vector3(x, y, z));
		}
		
		public static void PlaySound(string name, Entity entity)
		{
			// Samples the entity's world position once, so the sound stays put if the entity
			// moves.
			PlaySound(name, entity.transform.position);
		}

		// ---------------------------------

		static Audio(){
			TinyMUD.Loop.RunAlways("3 Audio", () => {
				for(int i = 0; i < playlist.Count; i++) {
					if(!playlist[i].isPlaying) {
						playlist[i].clip = null;
						freelist.Push(playlist[i]);
						
						// Swap-with-last removal avoids shifting the list, and --i re-checks the
						// moved element: with [A,B,C] and A finished, C moves to index 0, i drops
						// to -1, and the loop checks C next.
						int last = playlist.Count - 1;
						playlist[i] = playlist[last];
						playlist.RemoveAt(last);
						--i;
					}
				}
			});
		}

		// --------------------------------
		
		private static readonly System.Action<AudioClip> musicloaded = (clip) => {
			// A null clip, from a failed load or a non-AudioClip result, leaves the music
			// unchanged; the handler assumes PlayMusic has already created musicsource.
			if(clip != null){
				musicsource.clip = clip;
				musicsource.loop = true;
				musicsource.Play();
			}
		};

		/// <summary>
		/// Pooled handle for one asynchronous music load: Join marks its id as running, and the
		/// loader callback forwards the clip to transmit and releases the handle only if it can
		/// still remove that id. Stop cancels by removing the id first. The id comes from a static
		/// counter and is fixed for each constructed instance.
		/// </summary>
		private class Loader : Pool.Resetable<Loader> {
			private static int total = 0;
			private static readonly HashSet<int> running = new HashSet<int>();
			private readonly int id;
			public System.Action<AudioClip> transmit; 
			public readonly Resource.Callback loader;
			public Loader(){
				id = ++total;
				loader = o => {
					if(!running.Remove(id))
						return;
					transmit(o as AudioClip);
					Release();
				};
			}
			public void Join(){
				running.Add(id);
			}
			public void Stop(){
				running.Remove(id);
				Release();
			}
			protected override bool Reset(){
				transmit = null;
				return true;
			}
		}

		private static Loader musicloader;
	};
}
