/*
 * Plays frame animations from a SimpleAtlas on a line mesh by swapping its horizontal UV rect.
 * PlayAnimation shows the first frame at once and, while the renderer is visible, schedules
 * NextFrame by name with InvokeRepeating at the animation's frame rate. OnBecameInvisible cancels
 * the timer, and OnBecameVisible restarts it when m_isPlaying is set. SetAtlas must be called
 * before PlayAnimation.
 */
using UnityEngine;

[RequireComponent(typeof(LineMeshBase))]
[AddComponentMenu("Graphics/Line Mesh Animator")]
public class LineMeshAnimator : MonoBehaviour
{
	/// <summary>
	/// Must match the NextFrame method name exactly, because Invoke finds the method by this
	/// string.
	/// </summary>
	private const string c_nextFrame = "NextFrame";

	private LineMeshBase m_lineMeshBase;

	private SimpleAtlas m_atlas = null;

	private int m_animationIndex;
	private int m_frameIndex;

	private bool m_isPlaying;

	void Awake()
	{
		m_lineMeshBase = GetComponent<LineMeshBase>();
	}

	void NextFrame()
	{
		var animation = m_atlas.m_animations[m_animationIndex];
		var animationLength = animation.m_endFrame - animation.m_beginFrame;
		// The end frame is excluded. With begin 4 and end 8 the length is 4, so the index cycles
		// through 0 to 3 and shows frames 4 to 7.
		m_frameIndex = (m_frameIndex + 1) % (animationLength);
		m_lineMeshBase.SetUVRectHorizontal(m_atlas.GetFrameUVRect(m_frameIndex + animation.m_beginFrame));
	}

	public void SetAtlas(SimpleAtlas _atlas)
	{
		StopAnimation();

		m_atlas = _atlas;
	}

	public void PlayAnimation(int _animationIndex)
	{
		m_animationIndex = _animationIndex;
		m_frameIndex = 0;

		m_isPlaying = true;

		var animation = m_atlas.m_animations[m_animationIndex];

		m_lineMeshBase.SetUVRectHorizontal(m_atlas.GetFrameUVRect(animation.m_beginFrame));

		CancelInvoke(c_nextFrame);

		if (renderer.isVisible)
		{
			// The first delay and the repeat interval are both one frame; at 12 frames per second
			// that is about 0.083 s.
			float frameLength = 1f / m_atlas.m_animations[m_animationIndex].m_frameRate;
			InvokeRepeating(c_nextFrame, frameLength, frameLength);
		}
	}

	public void StopAnimation()
	{
		// Cancels every pending Invoke on this behaviour, not only NextFrame.
		CancelInvoke();

		m_animationIndex = -1;
		m_frameIndex = -1;
		m_isPlaying = false;
	}

	void OnBecameVisible()
	{
		if (m_isPlaying)
		{
			// Resumes from the current m_frameIndex, because becoming invisible only cancels the
			// timer and keeps the frame index.
			float frameLength = 1f / m_atlas.m_animations[m_animationIndex].m_frameRate;
			InvokeRepeating(c_nextFrame, frameLength, frameLength);
		}
	}

	void OnBecameInvisible()
	{
		CancelInvoke();
	}
}
