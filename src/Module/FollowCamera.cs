/*
 * Moves the Viewpoint transform to orbit a followed target. The target, orbit angle, zoom and
 * height are static and shared by every instance, while each instance eases its own focus point
 * toward the target's location. Each Update takes the location and then eases the focus. Next it
 * eases distance toward distance_target, slowing to a stop over DIST_TIME. Last it places the
 * camera on a sphere around the focus, with a pitch set by zoom, and aims it there.
 */
using UnityEngine;

namespace Module
{
	[Export(Export = Export.Static)]
	public class FollowCamera: Viewpoint.Control
	{
		[Export]
		public interface Followable
		{
			bool Location(ref float x, ref float y, ref float z);
			float height {get;}
		}

		private static Followable follow = null;

		public static Followable Target {
			get {
				return follow;
			}
			set {
				follow = value;
				// Height is cached here; later changes to the target's height need UpdateHeight.
				UpdateHeight();
			}
		}

		private static float rotate = 0;

		private const float MAX_DIST = 18;
		private const float MIN_DIST = 4;
		private const float DIST_TIME = 0.5f;
		
		private const float MIN_Angle = 45;
		private const float MAX_Angle = 60;

		private static float height = 0;

		private static float distance = MAX_DIST;
		private static float distance_target = distance;
		private static float distance_speed = 0;
		private static float distance_time = 0;

		public static void UpdateHeight()
		{
			if(follow != null)
				height = follow.height;
		}
		
		// The angle is [0, 360)
		public static void Rotate(float angle)
		{
			// Wraps into [0, 360): 350 plus 20 gives 10, and 0 minus 30 gives 330.
			rotate += angle;

			while(true) {
				if(rotate < 0) {
					rotate += 360;
					continue;
				}

				if(rotate >= 360) {
					rotate -= 360;
					continue;
				}

				 break;
			}
		}

		public static void PullInOut(float d)
		{
			distance_target = Mathf.Clamp(distance_target + d, MIN_DIST, MAX_DIST);
			// A deceleration rate, so speed a*t, falling to 0 over DIST_TIME, covers the gap: a
			// gap of 4 gives 4*2/0.25 = 32.
			distance_speed = Mathf.Abs(distance_target - distance) * 2 / (DIST_TIME * DIST_TIME);
			distance_time = DIST_TIME;
		}

		private Vector3 target; // focus
		private bool inited = false;
		private float speed = 0;
		
		public override void Update()
		{
			if(follow != null) {
				Vector3 target_new = new Vector3();
				if(follow.Location(ref target_new.x, ref target_new.y, ref target_new.z)){
					// Aims 1 + height above the reported location.
					target_new.y += 1 + height;
					
					// The first valid location snaps focus and distance instead of easing.
					if(!inited) {
						inited = true;
						target = target_new;
						distance = distance_target;
					}
					
					float delta = Time.SmoothDelta;

					// 0 at MIN_DIST and 1 at MAX_DIST; a distance of 11 gives 0.5.
					float dp = (distance - MIN_DIST) / (MAX_DIST - MIN_DIST);
					
					// ------------ target position (x, z) ------------
					
					Vector3 trace = target_new - target;
					float tracelen = trace.magnitude;
					if(tracelen > 0) {
						// M and S shrink as the camera zooms in; at dp 0 the divisions give
						// infinity and st clamps to 1, so the focus jumps.
						float M = .15f * dp;
						
						float S = DIST_TIME * dp;
						
						// Accelerates, capped at gap/S, while the current speed over S would not
						// cover the gap; otherwise caps speed at gap/M.
						if(speed * S < tracelen) {
							speed = System.Math.Min(speed + tracelen / (M*M) * delta, tracelen / S);
						} else {
							speed = System.Math.Min(speed, tracelen / M);
						}
						
						float st = speed * delta / tracelen;
						
						// Jumps straight to the target when the gap exceeds 10 or the step would
						// overshoot.
						if(tracelen > 10 || st > 1) {
							st = 1; // abs
						}
						
						target += trace * st;
					}
					
					// ------------- distance smoothed -----------------

					if(distance_time > 0) {
	
						float ds;
						if(distance_time > delta) {
							// Integral of a*τ over the last delta of the remaining time t:
							// a*delta*(t - delta/2).
							ds = distance_speed * (distance_time - delta / 2) * delta;
						} else {
							ds = distance_speed / 2 * distance_time;
						}
	
						distance_time -= delta;
	
						if(distance < distance_target) {
							distance += ds;
							if(distance > distance_target)
								distance = distance_target;
						} else if(distance > distance_target) {
							distance -= ds;
							if(distance < distance_target)
								distance = distance_target;
						}
					}
					
					// -------------- camera position ---------------
						
					float angle = Mathf.Lerp(MIN_Angle, MAX_Angle, 1 - dp) * Mathf.Deg2Rad;
	
					// Unit offset from focus to camera, tilted from vertical by 45° at MAX_DIST
					// and 60° at MIN_DIST; rotate 0 puts the camera on the -z side.
					trace.y = Mathf.Cos(angle);
					trace.x = -Mathf.Sin(angle) * Mathf.Sin(rotate * Mathf.Deg2Rad);
					trace.z = -Mathf.Sin(angle) * Mathf.Cos(rotate * Mathf.Deg2Rad);
	
					Vector3 view = target;
					view += trace * distance;
					
					Viewpoint.transform.position = view;
					// Aims at the focus with world up, keeping the horizon level.
					Viewpoint.transform.LookAt(target, Vector3.up);
				}
			}
		}
	}
}
