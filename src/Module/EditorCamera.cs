using UnityEngine;

namespace Module {
	/// <summary>
	/// Marker only; the attribute lets it run in edit mode.
	/// </summary>
	[ExecuteInEditMode]
	public class EditorCamera : MonoBehaviour {
		// do nothing, used for view scene in editor.
	}
}
