/*
 * An Entity whose visuals come from a Motion loaded from a path under its own transform. Play
 * builds and starts one directly, while the inherited Create path only loads it. Release parks a
 * still-playing effect in effects. A loop callback rechecks the parked effects once at least 6 has
 * passed on Time.Local, and releases the finished ones.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Module
{
	[Export(Export = Export.Sealed)]
	public class Effect: Entity<Effect>
	{
		Motion motion;

		protected override void Load(string path) {
			motion = Motion.Load(path, transform);
		}

		protected override void Load(string path, Work complete) {
			motion = Motion.Load(path, transform);

			if(complete != null) {
				WorkAction work = WorkAction.Acquire();
				work.work = complete;
				// Queues complete on TinyMUD.Loop.Idle through a pooled WorkAction, which returns
				// itself to the pool after running.
				TinyMUD.Loop.Idle(work.action);
			}
		}

		protected override void Release() {
			if(IsPlaying())
				effects.Add(this);
			else
				ReleaseImpl();
		}

		/// <summary>
		/// Returning false makes Entity&lt;T&gt;.Release destroy the GameObject, so effects never
		/// enter the per-path cache.
		/// </summary>
		protected override bool Reset() {
			return false;
		}

		private void ReleaseImpl() {
			base.Release();
		}

		private static List<Effect> effects = new List<Effect>();
		private static List<Effect> effectstmp = new List<Effect>();
		
		static Effect(){ // maybe release later
			double lasttime = Time.Local;
			TinyMUD.Loop.RunAlways("2 Effect", () => {
				double now = Time.Local;
				if(now - lasttime < 6)
					return;

				lasttime = now;
				// Swapping the lists lets survivors be appended to a fresh effects list while the
				// old one is scanned, with no new allocation.
				List<Effect> tmp = effectstmp;
				effectstmp = effects;
				effects = tmp;
				
				for(int i = 0; i < effectstmp.Count; ++i) {
					Effect e = effectstmp[i];
					if(e.IsPlaying())
						effects.Add(e);
					else
						e.ReleaseImpl();
				}

				effectstmp.Clear();
			});
		}

		public static Effect Play(string name) {
			// Bypasses the cache and leaves path unset; if the Motion fails to load, the effect
			// reports IsPlaying false.
			Effect effect = new Effect();
			Motion motion = Motion.Load(name, effect.transform);
			if(motion != null) {
				motion.Start(effect.gameObject);
				effect.motion = motion;
			}
			return effect;
		}

		public bool IsPlaying() {
			return motion != null && motion.IsPlaying();
		}

		public void Stop() {
			if(motion != null)
				motion.Stop();
		}
	}
}
