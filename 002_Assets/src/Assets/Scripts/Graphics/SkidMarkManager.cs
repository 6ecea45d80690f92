using UnityEngine;

[AddComponentMenu("Graphics/Skid Mark Manager")]
public class SkidMarkManager : MonoBehaviour {
	private static readonly string c_skidMarkManagerName = "__SkidMarkManager";
	private static readonly string c_skidMarkManagerFind = "/" + c_skidMarkManagerName;
	
	private const int c_maxSkidMarks = 8;
	private const int c_pointCount = 32;
	private SkidMark[] m_freeSkidMarks;
	private int m_numFreeSkidMarks;
	
	private Material m_material;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		m_material = (Material)Resources.Load("Materials/SkidMark");
		
		m_freeSkidMarks = new SkidMark[c_maxSkidMarks];
		m_numFreeSkidMarks = c_maxSkidMarks;
		for (int i = 0; i != c_maxSkidMarks; ++i) {
			// Instantiate
			GameObject go = new GameObject("SkidMark");
			SkidMark skidMark = go.AddComponent<SkidMark>();
			skidMark.Initialise(c_pointCount);
			// Every mark shares the one loaded material.
			skidMark.renderer.sharedMaterial = m_material;
			
			go.transform.parent = this.transform;
			m_freeSkidMarks[i] = skidMark;
		}
	}
	
	/// <summary>
	/// Gets the free skid mark.
	/// </summary>
	/// <returns>The free skid mark.</returns>
	public SkidMark GetFreeSkidMark() {
		// Returns null when all 8 are in use; callers must handle it.
		if (m_numFreeSkidMarks > 0) {
			--m_numFreeSkidMarks;
			SkidMark skidMark = m_freeSkidMarks[m_numFreeSkidMarks];
			m_freeSkidMarks[m_numFreeSkidMarks] = null;
			return skidMark;
		}
		
		return null;
	}
	
	/// <summary>
	/// Get this instance.
	/// </summary>
	/// <returns>The get.</returns>
	public static SkidMarkManager Get() {
		// The leading slash limits the search to root objects, matching the name created below.
		GameObject go = GameObject.Find(c_skidMarkManagerFind);
		if (go == null) {
			go = new GameObject(c_skidMarkManagerName);
			go.AddComponent<SkidMarkManager>();
		}
		return go.GetComponent<SkidMarkManager>();
	}
	
	/// <summary>
	/// Raises the skid mark faded out event.
	/// </summary>
	/// <param name="_skidMark">_skid mark.</param>
	public void SkidMark_FadedOut(SkidMark _skidMark) {
		// A mark must come back only once per handout, or the stack overflows its 8 slots.
		m_freeSkidMarks[m_numFreeSkidMarks++] = _skidMark;
	}
}
